/*
 * While the player is in the air, this state enables jumping, horizontal movement and gravity on
 * Movement, then switches back to GroundState on landing.
 */
using Godot;

namespace RENTARIA.scripts.player.states;

public partial class AirState : PlayerStateBase
{
	public override void OnEnter()
	{
		Player.Movement.CanJump = true;
		Player.Movement.CanMoveHorizontally = true;
		Player.Movement.IsGravityEnabled = true;
	}
	public override void PhysicsUpdate(double delta)
	{
		if (Player.IsOnFloor())
		{
			Player.StateMachine.ChangeToState<GroundState>();
		}
	}
}
