using ZalveLix.Tasks.Tasks.Archives;

namespace ZalveLix.Tasks.Builders;

/// <summary>
/// Sets up one <see cref="CreateZipTask"/>; <see cref="End"/> adds it to the setup.
/// </summary>
public class CreateZipTaskBuilder
{
    private readonly SetupBuilder _parent;
    private readonly CreateZipTask _task;

    public CreateZipTaskBuilder(SetupBuilder parent, string zipFilePath)
    {
        _parent = parent;
        _task = new CreateZipTask { ZipFilePath = zipFilePath };
    }

    public CreateZipTaskBuilder From(string sourceDirectory)
    {
        _task.SourceDirectory = sourceDirectory;
        return this;
    }

    public CreateZipTaskBuilder IncludeBaseDirectory(bool include = true)
    {
        _task.IncludeBaseDirectory = include;
        return this;
    }

    public SetupBuilder End() => _parent.AddTask(_task);
}
