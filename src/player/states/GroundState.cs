using Godot;
using RENTARIA.scripts.state_machine;

namespace RENTARIA.scripts.player.states;

/// <summary>
/// A generic state for when the player is grounded.
/// Enabled movement, jumping and checks to see if we should switch to AirState.
/// </summary>
public partial class GroundState : PlayerStateBase
{
    public override void OnEnter()
    {
        Player.Movement.CanJump = true;
        Player.Movement.CanMoveHorizontally = true;
        // Gravity stays off on the ground; AirState takes over once the floor is lost.
        Player.Movement.IsGravityEnabled = false;
    }

    public override void PhysicsUpdate(double delta)
    {
        // Checked in the physics step because IsOnFloor reflects the last physics move.
        if (!Player.IsOnFloor())
            Player.StateMachine.ChangeToState<AirState>();
    }
}
