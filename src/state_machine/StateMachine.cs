using System.Linq;
using Godot;

namespace RENTARIA.scripts.state_machine;

/// <summary>
/// Runs one of its child states at a time.
/// </summary>
public partial class StateMachine : Node
{
    private State _currentState;

    /// <summary>
    /// Makes the child state of type T the current one and enters it.
    /// </summary>
    public void ChangeToState<T>() where T : State
    {
        _currentState = GetChildren().OfType<T>().First();
        _currentState.OnEnter();
    }

    public override void _Process(double delta) => _currentState?.Update(delta);

    public override void _PhysicsProcess(double delta) => _currentState?.PhysicsUpdate(delta);
}
