using System.IO;

namespace Wellano.Common
{
    /// <summary>
    /// An exception indicating that a file exists already.
    /// </summary>
    public sealed class FileExistsException : IOException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FileExistsException"/> class.
        /// </summary>
        /// <param name="path">
        /// The path of the file.
        /// </param>
        /// <param name="hResult">
        /// The hResult.
        /// </param>
        public FileExistsException(string path, int hResult) : base(GetMessage(path), hResult)
        {
            // The message has already been built, and a null or empty path throws before this line
            // runs.
            Path = path;
        }

        /// <summary>
        /// Gets the path of the file.
        /// </summary>
        public string Path { get; }

        private static string GetMessage(string path)
        {
            if (!string.IsNullOrEmpty(path))
            {
                return $"The file '{path}' exists.";
            }

            // Called from the base constructor argument, so an empty path fails construction
            // itself.
            throw new ArgumentNullOrEmptyException(nameof(path));
        }
    }
}
