using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;

namespace ZalveLix.Tasks.Tasks.FileOperations;

/// <summary>
/// Sets a variable to "True" or "False" as a file exists, for a later condition.
/// </summary>
public class FileExistsTask : ISetupTask
{
    public string Path { get; set; } = string.Empty;
    public string VariableName { get; set; } = string.Empty;

    public FileExistsTask() { }

    public FileExistsTask(string path, string variableName)
    {
        Path = path;
        VariableName = variableName;
    }

    public Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        context.SetVariable(VariableName, File.Exists(context.Resolve(Path)).ToString());
        return Task.CompletedTask;
    }
}
