/*
 * Writes fixed text to a file whose path is resolved through the task context, creating the parent
 * directory first; the content is written as given, without placeholder resolution.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;

namespace Obdenix.HUB.Setup.Tasks
{
    public class WriteTextFileTask : ISetupTask
    {
        public string Path { get; set; } = string.Empty;
        public string Content { get; set; } = string.Empty;

        public WriteTextFileTask()
        {
        }

        public WriteTextFileTask(string path, string content)
        {
            Path = path;
            Content = content;
        }

        public Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
        {
            var resolved = context.Resolve(Path);
            var directory = System.IO.Path.GetDirectoryName(resolved);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // A null Content writes an empty file; any existing file at the path is overwritten.
            File.WriteAllText(resolved, Content ?? string.Empty);
            return Task.CompletedTask;
        }
    }
}
