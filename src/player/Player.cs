/*
 * Player body that exposes its state machine, movement, mask and camera components, which are
 * assigned in the editor. _Ready asserts in debug builds that each one is set, then starts the
 * state machine in GroundState.
 */
using System.Diagnostics;
using Godot;
using RENTARIA.scripts.player.states;
using RENTARIA.scripts.state_machine;

namespace RENTARIA.scripts.player;

public partial class Player : CharacterBody2D
{
	[Export] public StateMachine StateMachine { get; private set; }
	[Export] public Movement Movement { get; private set; }
	[Export] public MaskManagement MaskManagement { get; private set; }
	[Export] public Camera Camera { get; private set; }

	public override void _Ready()
	{
		Debug.Assert(StateMachine != null, "StateMachine node is missing from the player.");
		Debug.Assert(Movement != null, "Movement node is missing from the player.");
		Debug.Assert(MaskManagement != null, "MaskManagement node is missing from the player.");
		Debug.Assert(Camera != null, "Camera node is missing from the player.");

		StateMachine.ChangeToState<GroundState>();
	}
}
