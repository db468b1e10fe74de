using Obdenix.Common;
using Obdenix.Common.Exceptions;
using System;

namespace Obdenix.Designer.Helpers
{
    /// <summary>
    /// Helper class for file identifiers.
    /// </summary>
    internal class FileIdentifierHelper
    {
        /// <summary>
        /// Parses a source and splits the base64 internally stored credentials.
        /// </summary>
        /// <param name="source">The source, which contains the file identifier and base64 credentials.</param>
        public static (string path, string user, string password) ParseSource(string? source)
        {
            // Any failure, including a decryption error, is rethrown as a MessageException that
            // wraps the cause.
            try
            {
                // UNC [\\server\share\file.png]
                // UNC/Credentials [\\server\share\file.png§<encrypted user>§<encrypted password>]
                // HTTP [https://host/path/file.png]
                // No Credentials [file.png]
                string path = string.Empty;
                string user = string.Empty;
                string password = string.Empty;
                // For null or blank input, the path, user and password all come back as empty
                // strings.
                if (source.IsNotNullOrWhiteSpace())
                {
                    // '§' separates the path from the encrypted user and password.
                    var splits = source.Split('§');
                    if (splits.Length >= 1)
                        path = splits[0];
                    // Credentials are read only when both parts are present; a source with just
                    // two parts keeps an empty user and password.
                    if (splits.Length >= 3)
                    {
                        user = CryptoBase.DecryptText(splits[1]);
                        password = CryptoBase.DecryptText(splits[2]);
                    }
                }

                return (path, user, password);
            }
            catch (Exception e)
            {
                throw new MessageException("Unable to parse file identifier.", e);
            }
        }
    }
}
