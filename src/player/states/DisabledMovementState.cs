using Godot;

namespace RENTARIA.scripts.player.states;

/// <summary>
/// State to disable movement until the level is reset.
/// </summary>
public partial class DisabledMovementState : PlayerStateBase
{
    /// <summary>
    /// Turns off jumping, horizontal movement and gravity and stops the body, so the player stays
    /// frozen in place until a reset.
    /// </summary>
    public override void OnEnter()
    {
        Player.Movement.CanJump = false;
        Player.Movement.CanMoveHorizontally = false;
        Player.Movement.IsGravityEnabled = false;
        Player.Velocity = Vector2.Zero;
    }

    public override void Update(double delta)
    {
        // Reset only leaves this state through GroundState; nothing else here re-enables movement.
        if (Input.IsActionJustPressed("ResetLevel"))
            Player.StateMachine.ChangeToState<GroundState>();
    }
}
