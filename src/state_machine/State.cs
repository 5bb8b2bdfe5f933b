using Godot;

namespace RENTARIA.scripts.state_machine;

/// <summary>
/// A state that a StateMachine runs; each hook does nothing unless the state overrides it.
/// </summary>
public abstract partial class State : Node
{
    /// <summary>
    /// Called once each time the state machine changes to this state.
    /// </summary>
    public virtual void OnEnter()
    {
    }

    public virtual void Update(double delta)
    {
    }

    public virtual void PhysicsUpdate(double delta)
    {
    }
}
