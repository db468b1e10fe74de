using System.Xml.Linq;
using Obdenix.Common.DataReload;
using Xunit;

namespace Obdenix.Runtime.Tests;

/// <summary>
/// A list whose refresh the Designer sets to Interval reloads on its ReloadInterval after its first
/// load, as a Cyclic one does.
/// </summary>
public class RefreshTests
{
    /// <summary>The host's file manager: here it reads the path as given.</summary>
    private sealed class PathFileManager : IFileManager
    {
        public Task<byte[]> LoadBytesFromFileAsync(string source, string id) => File.ReadAllBytesAsync(source);
        public Task<byte[]> ReadFileAsync(string path) => File.ReadAllBytesAsync(path);
        public void CreateFile(string path, string content) => File.WriteAllText(path, content);
        public void CreateFileFromBytes(string path, byte[] content) => File.WriteAllBytes(path, content);
        public Task<string> SaveFileToLocalCacheAsync(string fileName, byte[] content) => throw new NotSupportedException();
        public string ConvertToLocalPath(string path) => path;
    }

    [Fact]
    public async Task Interval_list_reloads_on_its_interval()
    {
        var app = RuntimeApplication.Current;
        app.ProjectID ??= "tests";
        app.Data ??= new Data();
        app.ResourceManager ??= new ResourceManager();
        app.FileManager = new PathFileManager();
        var path = Path.Combine(Path.GetTempPath(), "runtime-tests-" + Guid.NewGuid().ToString("N") + ".csv");
        File.WriteAllText(path, "name\nbolt\n");
        var element = CsvListElement.FromXml(XElement.Parse($"""
            <CsvList Name="Parts" FileSource="File" Source="{path}">
              <Columns><Column Name="Name" ElementName="name" DataType="String" /></Columns>
              <Delimiter>;</Delimiter>
              <FirstRowContainsColumns>True</FirstRowContainsColumns>
              <ReloadState>{ReloadState.Interval}</ReloadState>
              <ReloadInterval>0.2</ReloadInterval>
            </CsvList>
            """))!;

        await element.Setup();
        Assert.Single(await element.WaitForInitialLoadAndGetItemsAsync(5000));

        File.WriteAllText(path, "name\nbolt\nnut\n");
        for (var i = 0; i < 50 && element.Items.Count < 2; i++)
        {
            await Task.Delay(100);
        }

        Assert.Equal(2, element.Items.Count);
        await element.CleanupAsync();
    }
}
