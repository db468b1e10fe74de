using ZalveLix.Tasks.Tasks.FileOperations;

namespace ZalveLix.Tasks.Builders;

/// <summary>
/// Collects files for one <see cref="CopyFilesTask"/>; <see cref="End"/> adds the task to the
/// setup and returns to it.
/// </summary>
public class CopyFilesTaskBuilder
{
    private readonly SetupBuilder _parent;
    private readonly CopyFilesTask _task;

    public CopyFilesTaskBuilder(SetupBuilder parent, bool overwrite = true)
    {
        _parent = parent;
        _task = new CopyFilesTask { Overwrite = overwrite };
    }

    public CopyFilesTaskBuilder File(string sourceFilename, string targetFilename)
    {
        _task.AddFile(sourceFilename, targetFilename);
        return this;
    }

    public CopyFilesTaskBuilder Files(string sourceDirectory, string targetDirectory, string? include = null, bool recursive = false)
    {
        _task.AddFileCollection(sourceDirectory, targetDirectory, include, recursive);
        return this;
    }

    public SetupBuilder End() => _parent.AddTask(_task);
}
