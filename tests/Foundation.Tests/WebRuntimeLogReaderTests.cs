using Obdenix.HUB.Flows.Helpers;
using Xunit;

namespace Foundation.Tests
{
    public class WebRuntimeLogReaderTests : IDisposable
    {
        private readonly string _runtimes = Directory.CreateTempSubdirectory().FullName;

        public void Dispose() => Directory.Delete(_runtimes, true);

        [Fact]
        public async Task LogFilesAreReadIntoEntriesNewestFirst()
        {
            var folder = WebRuntimeLogReader.GetLogFolder(_runtimes, "instance1");
            Directory.CreateDirectory(folder);
            await File.WriteAllTextAsync(Path.Combine(folder, "a.log"),
                "03/14/2024 09:05:07.12345<!>Info<!>Started<!>03/14/2024 09:06:00.00000<!>Error<!>Read failed<!!>{\"Type\":\"IOException\",\"Name\":\"Read\",\"Position\":\"12\"}<!!>\r\n");
            await File.WriteAllTextAsync(Path.Combine(folder, "b.log"),
                "03/14/2024 09:05:30.00000<!>Warning<!>Value a<!>b kept<!>09:00<!>NoLevel\r\n");

            var result = await WebRuntimeLogReader.ReadAsync(folder, 2);

            Assert.True(result.FolderExists);
            Assert.Equal(3, result.TotalCount);
            Assert.Equal(2, result.Entries.Count);
            Assert.Equal(WebRuntimeLogLevel.Error, result.Entries[0].Level);
            Assert.Equal("Read failed", result.Entries[0].Message);
            Assert.Equal("IOException Read at 12", result.Entries[0].Details);
            Assert.Equal(WebRuntimeLogLevel.Warning, result.Entries[1].Level);
            Assert.Equal("Value a<!>b kept<!>09:00<!>NoLevel", result.Entries[1].Message);
        }

        [Fact]
        public async Task ClearingHidesOlderEntriesAndAMissingFolderReadsEmpty()
        {
            var folder = WebRuntimeLogReader.GetLogFolder(_runtimes, "instance2");
            Directory.CreateDirectory(folder);
            await File.WriteAllTextAsync(Path.Combine(folder, "a.log"), "03/14/2024 09:05:07.12345<!>Info<!>Old");

            Assert.Equal(0, await WebRuntimeLogReader.ClearAsync(folder));
            await File.WriteAllTextAsync(Path.Combine(folder, "b.log"), "03/14/2024 09:05:07.12345<!>Info<!>Also old<!>"
                + DateTime.Now.AddMinutes(1).ToString("MM/dd/yyyy HH:mm:ss.fffff", System.Globalization.CultureInfo.InvariantCulture) + "<!>User<!>New");

            var result = await WebRuntimeLogReader.ReadAsync(folder, null);
            Assert.Equal("New", Assert.Single(result.Entries).Message);

            Assert.False((await WebRuntimeLogReader.ReadAsync(Path.Combine(_runtimes, "none"), null)).FolderExists);
        }
    }
}
