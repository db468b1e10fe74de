/*
 * Carries an error reported by the controller in a reply's end code. Plc.ParseResponse calls
 * Create with any nonzero code and throws the result, so the message always names the code in hex
 * along with a readable cause.
 */
using System;

namespace Obdenix.Slmp
{
    [Serializable]
    public class SlmpException : Exception
    {
        public SlmpException() { }
        public SlmpException(string message) : base(message) { }

        /// <summary>
        /// Create builds but does not throw. Known codes get a fixed sentence, and the text is then
        /// suffixed with the code and a pointer to the manual. Example: 0xC056 gives "The requested
        /// address is out of range. Error code (hex): C056" followed by a CRLF and the manual line.
        /// </summary>
        public static SlmpException Create(int code)
        { 
            string description;
            // The int parameter is compared with the raw end code, so callers pass the two reply
            // bytes combined low byte first, as ParseResponse does.
            switch (code)
            {
                case 0xC035:
                    description = "The external device could not be found within the time limit.";
                    break;

                case 0xC050:
                    description = "The Server was unable to resolve the request format. The request contained invalid characters.";
                    break;

                case 0xC051:
                    description = "The Request exceeded the limit of bit devices, which can be queried at once.";
                    break;

                case 0xC052:
                    description = "The Request exceeded the limit of word devices, which can be queried at once.";
                    break;

                case 0xC053:
                    description = "The Request exceeded the limit of bit devices, which can be queried within a random read/write at once.";
                    break;

                case 0xC054:
                    description = "The Request exceeded the limit of word devices, which can be queried within a random read/write at once.";
                    break;

                case 0xC056:
                    description = "The requested address is out of range.";
                    break;

                case 0xC058:
                    description = "The request specified an invalid content length.";
                    break;

                case 0xC059:
                    description = "The request specified an invalid command or subcommand.";
                    break;

                case 0xC05B:
                    description = "The specified device is not readable/writeable.";
                    break;

                case 0xC05C:
                    description = "The specified method is not applicable for the device.";
                    break;

                case 0xC05F:
                    description = "The request could not be executed.";
                    break;

                case 0xC060:
                    description = "The request content is invalid.";
                    break;

                case 0xC061:
                    description = "The number of data points provided in the request does not match the specified content length.";
                    break;

                case 0xC06F:
                    description = "The requests encoding does not match the specified data code.";
                    break;

                case 0xC0D8:
                    description = "The number of specified blocks exceeds the range.";
                    break;

                // Two codes share one sentence, so the hex suffix is the only way to tell them
                // apart in the message.
                case 0xC200:
                case 0xC810:
                    description = "The supplied password was not correct.";
                    break;

                case 0xC201:
                    description = "The password authentication is currently locked for the requested device.";
                    break;

                case 0xC204:
                    description = "A routing device requested password authentication.";
                    break;

                // Only this password code states a retry count in its text.
                case 0xC815:
                    description = "The supplied password was not correct. Retry count: 10";
                    break;

                case 0xC816:
                    description = "The password authentication is currently locked.";
                    break;

                // Any code not listed, including zero, falls back to a generic sentence rather
                // than failing.
                default:
                    description = "An error occured on the plc during processing the request.";
                    break;
            }
            // The X format prints uppercase hex without a 0x prefix or padding, and the CRLF
            // splits the message into two lines.
            description = $"{description} Error code (hex): {code:X}\r\nYou can find the details for the error codes in the slmp reference manual of your plc.";
            return new SlmpException(description);
        }
    }
}
