/*
 * Carries the outcome of a backup: success with the backup path, or failure with an error message,
 * built through two factory methods.
 */
namespace Obdenix.HUB.Setup.Models;

public sealed class BackupResult
{
    public bool Success { get; private init; }
    public string? BackupPath { get; private init; }
    public string? Error { get; private init; }

    public static BackupResult Ok(string path) => new() { Success = true, BackupPath = path };
    public static BackupResult Fail(string error) => new() { Success = false, Error = error };
}
