using ZalveLix.Tasks.Tasks.Archives;

namespace ZalveLix.Tasks.Builders;

/// <summary>
/// Sets up one <see cref="ExtractZipTask"/>; <see cref="End"/> adds it to the setup.
/// </summary>
public class ExtractZipTaskBuilder
{
    private readonly SetupBuilder _parent;
    private readonly ExtractZipTask _task;

    public ExtractZipTaskBuilder(SetupBuilder parent, string zipFilePath)
    {
        _parent = parent;
        _task = new ExtractZipTask { ZipFilePath = zipFilePath };
    }

    public ExtractZipTaskBuilder To(string destinationDirectory)
    {
        _task.DestinationDirectory = destinationDirectory;
        return this;
    }

    public ExtractZipTaskBuilder Overwrite(bool overwrite = true)
    {
        _task.Overwrite = overwrite;
        return this;
    }

    public ExtractZipTaskBuilder DeleteAfterExtract(bool delete = true)
    {
        _task.DeleteAfterExtract = delete;
        return this;
    }

    public SetupBuilder End() => _parent.AddTask(_task);
}
