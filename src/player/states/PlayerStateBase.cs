using Godot;
using RENTARIA.scripts.state_machine;

namespace RENTARIA.scripts.player.states;

/// <summary>
/// Default state for the player to have.
/// </summary>
public abstract partial class PlayerStateBase : State
{
    /// <summary>
    /// Must be assigned in the scene; every state reaches movement and the state machine through
    /// it.
    /// </summary>
    [Export] protected Player Player { get; set; }
}
