using System;
using System.IO;
using System.Threading;

namespace Wellano.Common
{
    /// <summary>
    /// File helpers that retry for a short time when another process holds the file.
    /// </summary>
    internal static class IoHelper
    {
        private const int MaxTries = 10;
        private const int SleepTimeout = 50;

        /// <summary>
        /// Tries up to 10 times, 50 ms apart; after the last failure the method returns without
        /// throwing.
        /// </summary>
        public static void DeleteFileRetry(string fileName)
        {
            for (var i = 0; i < MaxTries; ++i)
            {
                try
                {
                    File.Delete(fileName);
                }
                catch (Exception e) when ((e is IOException && !(e is DirectoryNotFoundException)) || e is UnauthorizedAccessException)
                {
                    Thread.Sleep(SleepTimeout);
                    continue;
                }

                break;
            }
        }

        /// <summary>
        /// Checks if the error is <see cref="IoError"/>.
        /// </summary>
        /// <param name="hResult">
        /// The result.
        /// </param>
        /// <param name="error">
        /// The error.
        /// </param>
        /// <returns>
        /// <see langword="true"/> if the error is <paramref name="error"/>, <see langword="false"/> if not.
        /// </returns>
        /// <remarks>
        /// Checks the 16 lowest (!) bits of the <see cref="Exception.HResult"/>.
        /// </remarks>
        public static bool IsErrorCode(int hResult, ushort error)
        {
            // Compares only the low 16 bits, where Win32 error codes sit inside an HRESULT such as
            // 0x80070020.
            return error == (ushort)hResult;
        }

        /// <summary>
        /// Reads HResult through serialization data.
        /// </summary>
        public static int GetHResult(IOException ioException)
        {
            if (ioException == null)
            {
                // Fails before serialization work is started.
                throw new ArgumentNullException(nameof(ioException));
            }

            var serializationInfo = new System.Runtime.Serialization.SerializationInfo(typeof(IOException), new System.Runtime.Serialization.FormatterConverter());
            ioException.GetObjectData(serializationInfo, default);

            return serializationInfo.GetInt32("HResult");
        }

        /// <summary>
        /// Retries only sharing violations, 9 attempts 50 ms apart; the tenth attempt is outside
        /// the catch, so its failure reaches the caller.
        /// </summary>
        private static FileStream OpenFileRetry(Func<FileStream> open)
        {
            // Starts at 1 because the final call after the loop counts as the tenth try.
            for (var i = 1; i < MaxTries; ++i)
            {
                try
                {
                    return open();
                }
                catch (IOException ioe) when (IsErrorCode(GetHResult(ioe), (ushort)IoError.SharingViolation))
                {
                }

                Thread.Sleep(SleepTimeout);
            }

            return open();
        }
                
        /// <summary>
        /// Initializes a new instance of the <see cref="FileStream"/> class by opening the specified (existing) file with the specified access and sharing option.
        /// </summary>
        /// <param name="path">
        /// The file to open.
        /// </param>
        /// <param name="fileShare">
        /// A constant that determines the level of access that other <see cref="FileStream"/> objects have to the same file.
        /// </param>
        /// <returns>
        /// The new file stream.
        /// </returns>
        public static FileStream OpenFileRetryRead(string path, FileShare fileShare)
        {
            return OpenFileRetry(() =>
                File.Open(path, FileMode.Open, FileAccess.Read, fileShare));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FileStream"/> class by opening the specified file, or creating it if it does not exist,
        /// for reading and writing without sharing.
        /// </summary>
        /// <param name="path">
        /// The file to open or create.
        /// </param>
        /// <returns>
        /// The new file stream.
        /// </returns>
        public static FileStream OpenOrCreateFileRetryReadWrite(string path)
        {
            // Creates the parent directory first so OpenOrCreate never fails for a missing folder.
            CreateDirectory(path);
            return OpenFileRetry(() =>
                File.Open(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None));
        }

        private static void CreateDirectory(string path)
        {
            // Paths with no directory part, such as a bare file name or a root, are rejected
            // instead of opening in the current directory.
            var dn = Path.GetDirectoryName(path);
            if (string.IsNullOrEmpty(dn))
            {
                throw new ArgumentException(FormattableString.Invariant($"Could not determine directory name of path '{path}'"), nameof(path));
            }

            _ = Directory.CreateDirectory(dn);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FileStream"/> class by opening the specified file for writing with the specified sharing option.<br />
        /// The file is opened with <see cref="FileMode.Append"/>.
        /// </summary>
        /// <param name="path">
        /// The file to open or create.
        /// </param>
        /// <param name="fileShare">
        /// A member of <see cref="FileShare"/> constant that determines the level of access that other <see cref="FileStream"/> objects have to the same file.
        /// </param>
        /// <returns>
        /// The new file stream.
        /// </returns>
        public static FileStream OpenFileRetryAppend(string path, FileShare fileShare)
        {
            CreateDirectory(path);
            return OpenFileRetry(() =>
                File.Open(path, FileMode.Append, FileAccess.Write, fileShare));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FileStream"/> class by opening the specified file with the specified file mode, access and sharing option.
        /// </summary>
        /// <param name="path">
        /// The file to open or create.
        /// </param>
        /// <param name="fileMode">
        /// A member of <see cref="FileMode"/> constant that determines whether to append to or truncate an existing file or to create a new one, if it does not exist
        /// or to throw an <see cref="System.IO.IOException"/>.
        /// </param>
        /// <param name="fileShare">
        /// A member of <see cref="FileShare"/> constant that determines the level of access that other <see cref="FileStream"/> objects have to the same file.
        /// </param>
        /// <returns>
        /// The new file stream.
        /// </returns>
        public static FileStream OpenFileRetryWrite(string path, FileMode fileMode, FileShare fileShare)
        {
            // Only modes that may create a file get their directory created; Open and Truncate
            // still fail if it is missing.
            EnsureDirectoryExistence(path, fileMode);

            try
            {
                return OpenFileRetry(() => File.Open(path, fileMode, FileAccess.Write, fileShare));
            }
            catch (IOException ioe) when (IsErrorCode(GetHResult(ioe), (ushort)IoError.FileExists))
            {
                // Turns the generic IO error into a typed exception carrying the path.
                throw new FileExistsException(path, GetHResult(ioe));
            }
        }

        private static void EnsureDirectoryExistence(string path, FileMode fileMode)
        {
            switch (fileMode)
            {
                case FileMode.Create:
                case FileMode.CreateNew:
                case FileMode.OpenOrCreate:
                case FileMode.Append:
                    {
                        CreateDirectory(path);
                        break;
                    }
            }
        }

        /// <summary>
        /// Win32 error codes compared with the low 16 bits of an HResult.
        /// </summary>
        public enum IoError : ushort
        {
            /// <summary>
            /// Cannot access a file because it is being used by another process.
            /// </summary>
            SharingViolation = 0x20,

            /// <summary>
            /// The file exists already. The default file handling directive in the MS-DOS DEF.INI file was "fail". A hard error occurred.
            /// </summary>
            FileExists = 0x50
        }
    }
}
