using ZalveLix.Tasks.Tasks.ControlFlow;

namespace ZalveLix.Tasks.Builders;

/// <summary>
/// Builds a <see cref="ConditionalTask"/> on a variable: the tasks added in <see cref="Then"/>
/// run when it holds, those in <see cref="Else"/> otherwise. <see cref="EndIf"/> adds it to the
/// setup.
/// </summary>
public class ConditionalBuilder
{
    private readonly SetupBuilder _parent;
    private readonly ConditionalTask _task;

    public ConditionalBuilder(SetupBuilder parent, string variable)
    {
        _parent = parent;
        _task = new ConditionalTask { Variable = variable };
    }

    /// <summary>Holds when the variable equals the value, ignoring case; without this, when it is truthy.</summary>
    public ConditionalBuilder IsEqualTo(string expectedValue)
    {
        _task.ExpectedValue = expectedValue;
        return this;
    }

    public ConditionalBuilder Not()
    {
        _task.Negate = !_task.Negate;
        return this;
    }

    public ConditionalBuilder Then(Action<SetupBuilder> addTasks)
    {
        _task.Tasks.AddRange(Collect(addTasks));
        return this;
    }

    public ConditionalBuilder Else(Action<SetupBuilder> addTasks)
    {
        _task.ElseTasks.AddRange(Collect(addTasks));
        return this;
    }

    public SetupBuilder EndIf() => _parent.AddTask(_task);

    // The branch builder shares the setup's context, so its SetVariable calls reach the setup.
    private IEnumerable<Interfaces.ISetupTask> Collect(Action<SetupBuilder> addTasks)
    {
        var branch = new SetupBuilder(_parent.Context);
        addTasks(branch);
        return branch.Runner.Tasks;
    }
}
