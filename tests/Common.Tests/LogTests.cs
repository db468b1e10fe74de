using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Obdenix.Common.Logging;
using Xunit;

namespace Common.Tests
{
    public class LogTests
    {
        [Fact]
        public async Task WrittenEntriesAreReadBackNewestFirstWithErrorDetails()
        {
            var directory = Path.Combine(Path.GetTempPath(), "obdenix-log-" + Guid.NewGuid());
            Log.Init(directory, logEntriesCacheDelay: 1);
            await Log.Info("first line");
            var error = new LogEntry(LogLevel.Error, "it failed")
            {
                ErrorDetails = new LogErrorDetails { Name = "Flow 1", Message = "bad value" }
            };
            await Log.WriteEntryAsync(error);

            var entries = await WaitForEntriesAsync(2);

            Assert.Equal(new[] { LogLevel.Error, LogLevel.Info }, entries.Select(e => e.Level));
            Assert.Equal("it failed", entries[0].Message);
            Assert.Equal("Flow 1", entries[0].ErrorDetails.Name);
            Assert.Equal("bad value", entries[0].ErrorDetails.Message);
            Assert.Equal("first line", entries[1].Message);
            Assert.Null(entries[1].ErrorDetails);

            Directory.Delete(directory, true);
        }

        [Fact]
        public async Task YesterdayIsReadFromEveryFileThatAlsoHoldsNewerEntries()
        {
            var directory = Path.Combine(Path.GetTempPath(), "obdenix-log-" + Guid.NewGuid());
            Log.Init(directory);
            foreach (var name in new[] { "a", "b" })
            {
                var yesterday = new LogEntry { Created = DateTime.Today.AddDays(-1).AddHours(12), Level = LogLevel.Info, Message = name };
                var today = new LogEntry { Created = DateTime.Today.AddHours(1), Level = LogLevel.Info, Message = "today" };
                File.WriteAllText(Path.Combine(directory, name + ".log"), yesterday + Environment.NewLine + today + Environment.NewLine);
            }

            var entries = await Log.GetLogEntriesAsync(LogPeriod.Yesterday);

            Assert.Equal(new[] { "a", "b" }, entries.Select(e => e.Message).OrderBy(m => m));

            Directory.Delete(directory, true);
        }

        private static async Task<System.Collections.Generic.List<LogEntry>> WaitForEntriesAsync(int count)
        {
            for (var i = 0; ; i++)
            {
                var entries = await Log.GetLogEntriesAsync();
                if (entries.Count >= count || i == 100)
                {
                    return entries;
                }

                await Task.Delay(50);
            }
        }
    }
}
