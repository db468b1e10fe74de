/*
 * Reports a missing or invalid runtime feature, as CheckAccess does. GetLocation turns the stack
 * trace into a short location, skipping CheckAccess frames.
 */
using System;
using System.IO;

namespace Obdenix.Runtime
{
    [Serializable]
    public class RuntimeApplicationException : Exception
    {
        public RuntimeApplicationException()
        {
        }

        public RuntimeApplicationException(string message) : base(message)
        {
        }

        public RuntimeApplicationException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// The message is built by applying the args to format through the ReplaceWith extension.
        /// </summary>
        public RuntimeApplicationException(string format, params object[] args)
            : this(format.ReplaceWith(args))
        {
        }

        public RuntimeApplicationException(Exception innerException, string format, params object[] args)
            : this(format.ReplaceWith(args), innerException)
        {
        }

        public string GetLocation()
        {
            var location = string.Empty;

            using (var reader = new StringReader(StackTrace ?? string.Empty))
            {
                string line;

                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Contains("CheckAccess"))
                    {
                        continue;
                    }

                    location = line.Trim();
                   
                    var index = line.IndexOf(" in ");

                    if (index >= 0)
                    {
                        var parts = line.Substring(index).Split(':');
                        if (parts.Length == 3)
                        {
                            location = parts[1]?.Replace("\\Obdenix\\ObdeNix\\Obdenix.Runtime.Data\\", string.Empty) ?? string.Empty;
                            if (location.Length > 0 && parts[2] != null)
                            {
                                location += " (" + parts[2] + ")";
                            }
                        }
                    }
                    break;
                }
            }
            return location;
        }
    }

}
