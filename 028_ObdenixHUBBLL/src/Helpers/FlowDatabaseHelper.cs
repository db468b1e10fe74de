namespace Obdenix.HUB.BLL.Helpers;

/// <summary>
/// The database files a flow project keeps in its folder: the SQLite database and its shared
/// memory and write-ahead log files.
/// </summary>
public static class FlowDatabaseHelper
{
    public static List<FileInfo> GetDatabaseFiles(string folder, string applicationId) =>
    [
        new FileInfo(Path.Combine(folder, $"{applicationId}.db")),
        new FileInfo(Path.Combine(folder, $"{applicationId}.db-shm")),
        new FileInfo(Path.Combine(folder, $"{applicationId}.db-wal"))
    ];
}
