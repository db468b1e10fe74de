using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Obdenix.Runtime;

/// <summary>
/// Provides helper methods for file access.
/// </summary>
internal static class FileHelper
{
    /// <summary>
    /// Try to get a file for a certain URI. Returns null if the file does not exist.
    /// </summary>
    /// <param name="uri">
    /// A URI with the file scheme.
    /// </param>
    /// <returns>
    /// The <see cref="FileInfo"/> object for the given file or null in case the file does not exist.
    /// </returns>
    public static FileInfo TryGetFile(Uri uri)
    {
        uri.ThrowIfNull("uri");
        // Any failure while building the FileInfo, such as an invalid path, is reported as a
        // missing file.
        try
        {
            var file = new FileInfo(uri.LocalPath);
            return file.Exists ? file : null;
        }
        catch
        {
            return null;
        }
    }

    public static readonly Dictionary<string, string> PathMapping = new();



	/// <summary>
	/// Loads a file from a local path.
	/// </summary>
	/// <param name="source">The local path.</param>
	/// <param name="preakboardID">The ID of the current Obdenix.</param>
	/// <returns>A byte array with the content of the local file.</returns>
	public static async Task<byte[]> LoadBytesFromFileAsync(
		string source, 
		string preakboardID)
	{
		source.ThrowIfNullOrWhiteSpace("source");
		preakboardID.ThrowIfNullOrWhiteSpace("preakboardID");
		// The pbmx data-scheme source is mapped into the local folder of the given Obdenix before
		// the existence check.
		var fileName = UriSchemeHelper.ConvertPbmxDataSchemeToLocalFolder(source, preakboardID);
		var file = new FileInfo(fileName);
		if (file.Exists)
		{
			return await LoadBytesFromFileAsync(file)
				.ConfigureAwait(false);
		}
		// A missing file yields null rather than an exception, so callers must check the result.
		return null;
	}

	/// <summary>
	/// Loads a file from a local path.
	/// </summary>
	/// <param name="file">The local path.</param>
	/// <returns>A byte array with the content of the local file.</returns>
	public static async Task<byte[]> LoadBytesFromFileAsync(FileInfo file)
	{
		// FileShare.ReadWrite lets the file be read while another process still has it open for
		// writing.
		Stream fs = new FileStream(file.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

		try
		{
			var result = new byte[fs.Length];
			// A single ReadAsync is issued for the whole length and its returned byte count is not
			// checked.
			await fs.ReadAsync(result, 0, (int)fs.Length, CancellationToken.None).ConfigureAwait(false);
			return result;
		}
		finally
		{
			if (fs is not null)
				await fs.DisposeAsync();
		}
	}




	/// <summary>
	/// Reads a file synchronosly.
	/// </summary>
	/// <param name="path">The path of the file.</param>
	/// <returns>The content of the file.</returns>
	public static byte[] ReadFile(string path)
    {
        byte[] bytes = null;
        using (var fs = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        {
            // Convert.ToInt32 throws OverflowException for files over int.MaxValue bytes, so only
            // files below 2 GB can be read.
            var length = Convert.ToInt32(fs.Length);
            bytes = new byte[length];
            fs.Read(bytes, 0, length);
        }

        return bytes;
    }


    /// <summary>
    /// Reads a file asynchronously.
    /// </summary>
    /// <param name="path">The path of the file.</param>
    /// <returns>The content of the file.</returns>
    public static async Task<byte[]> ReadFileAsync(string path)
    {
        byte[] bytes;
        using (var fs = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        {
            var length = Convert.ToInt32(fs.Length);
            bytes = new byte[length];
            await fs.ReadAsync(bytes, 0, length).ConfigureAwait(false);
        }

        return bytes;
    }



    /// <summary>
    /// Creates a file.
    /// </summary>
    /// <param name="path">The path of the file.</param>
    /// <param name="content">The content of the file</param>
    public static void CreateFile(string path, string content)
    {
        // For a bare file name the directory is empty, so no directory is created.
        var directory = Path.GetDirectoryName(path);

        if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }

        // FileMode.Create truncates an existing file, and FileShare.Read lets others read while it
        // is written.
        using (var fs = File.Open(path, FileMode.Create, FileAccess.Write, FileShare.Read))
        {
            using (var sw = new StreamWriter(fs))
            {
                sw.Write(content);
                sw.Flush();
            }
        }
    }


    /// <summary>
    /// Creates a file.
    /// </summary>
    /// <param name="path">The path of the file.</param>
    /// <param name="content">The content of the file</param>
    public static void CreateFile(string path, byte[] content)
    {
        var directory = Path.GetDirectoryName(path);

        if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }

        using (var fs = File.Open(path, FileMode.Create, FileAccess.Write, FileShare.Read))
        {
            fs.Write(content, 0, content.Length);
            fs.Flush();
        }
    }

    /// <summary>
    /// Stores a file in the local cache of the application.
    /// </summary>
    /// <param name="fileName">The filename.</param>
    /// <param name="content">The content of the file.</param>
    /// <returns>The path of the created file.</returns>
    public static async Task<string> SaveFileToLocalCacheAsync(string fileName, byte[] content)
    {
        // The cache lives at a fixed absolute path rather than one from FolderPaths.
        var directory = new DirectoryInfo("c:\\ProgramData\\Obdenix\\LocalCache");

        if (!directory.Exists)
        {
            directory.Create();
        }

        var file = new FileInfo(Path.Combine(directory.FullName, fileName));
        // An existing file of the same name is deleted first, so the cache always holds the newest
        // content.
        if (file.Exists)
        {
            file.Delete();
        }

		Stream fs = file.Create();

		try
		{
            await fs.WriteAsync(content, 0, content.Length).ConfigureAwait(false);

			return file.FullName;
		}
		finally
		{
			if (fs is not null)
				await fs.DisposeAsync();
		}
	}

    /// <summary>
    /// Saves a file to the resource folder of the current Obdenix.
    /// </summary>
    /// <param name="source">The source file name in the pbmx.</param>
    /// <param name="stream">The data stream.</param>
    /// <returns>A task.</returns>
    public static async Task SaveFileToResourceFolderAsync(string source, Stream stream)
    {
        // Depends on RuntimePage.Current being set, so this can only run while a runtime page is
        // active.
        var obdenixId = RuntimePage.Current.ViewerEngine.ObdenixID;

        var file = new Uri(
            UriSchemeHelper.ConvertPbmxDataSchemeToLocalFolderInUriStyle(UriSchemeHelper.CreatePbmxDataSchemeUri(source).ToString(), obdenixId));
        var fileInfo = new FileInfo(file.LocalPath);

		byte[] bytes = null;
        // The whole input stream is buffered in memory before the target file is opened.
        using (var ms = new MemoryStream())
        {
            stream.CopyTo(ms);
            bytes = ms.ToArray();
        }


		// The resource folder is not created here, so it must already exist.
		Stream fs = fileInfo.Open(FileMode.Create);
        
        try
        {
			await fs.WriteAsync(bytes, 0, bytes.Length);
		}
		finally
		{
			if (fs is not null)
				await fs.DisposeAsync();
		}
	}

    public static string EnsurePngExtension(string filename)
    {
        if (string.IsNullOrWhiteSpace(filename))
        {
            return null;
        }

        // The check ignores case, so "Image.PNG" is left unchanged.
        if (!filename.EndsWith(".png", StringComparison.InvariantCultureIgnoreCase))
        {
            filename += ".png";
        }

        return filename;
    }

    public static string EnsureJpgExtension(string filename)
    {
        if (string.IsNullOrWhiteSpace(filename))
        {
            return null;
        }

        // Both ".jpg" and ".jpeg" count as JPEG endings; anything else gets ".jpg" appended.
        if (!filename.EndsWith(".jpg", StringComparison.InvariantCultureIgnoreCase) &&
            !filename.EndsWith(".jpeg", StringComparison.InvariantCultureIgnoreCase))
        {
            filename += ".jpg";
        }

        return filename;
    }

    public static string AddTimestampToFileName(string fileName)
    {
        // Uses local time, so for example "chart" at 14:05:09 on a given day becomes
        // "chart_yyyyMMdd_140509.png".
        var timestamp = DateTime.Now.ToString("yyyyMMdd_HHmmss");

        if (string.IsNullOrWhiteSpace(fileName))
        {
            // An empty name still yields a usable file name made of an underscore, the timestamp
            // and ".png".
            return "_"+timestamp + ".png";
        }

        fileName = EnsurePngExtension(fileName);

        // The name is split only after the png extension has been ensured, so the timestamp always
        // comes before the extension.
        var nameWithoutExt = Path.GetFileNameWithoutExtension(fileName);
        var extension = Path.GetExtension(fileName);

        return $"{nameWithoutExt}_{timestamp}{extension}";

    }
}
