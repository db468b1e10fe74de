using System;

namespace Obdenix.SlmpNet462
{
    [Serializable]
    public class SlmpException : Exception
    {
        public SlmpException()
        {
        }

        public SlmpException(string message) : base(message)
        {
        }

        /// <summary>
        /// Turns a controller end code into an exception. The message always ends with the code in
        /// hexadecimal, for example C051, so codes without their own text stay traceable.
        /// </summary>
        public static SlmpException Create(int code)
        {
            String message;
            switch (code)
            {
                case 0xC0_35:
                    message = "The external device could not be found within the time limit.";
                    break;
                case 0xC0_50:
                    message = "The Server was unable to resolve the request format. The request contained invalid characters.";
                    break;
                case 0xC0_51:
                    message = "The Request exceeded the limit of bit devices, which can be queried at once.";
                    break;
                case 0xC0_52:
                    message = "The Request exceeded the limit of word devices, which can be queried at once.";
                    break;
                case 0xC0_53:
                    message = "The Request exceeded the limit of bit devices, which can be queried within a random read/write at once.";
                    break;
                case 0xC0_54:
                    message = "The Request exceeded the limit of word devices, which can be queried within a random read/write at once.";
                    break;
                case 0xC0_56:
                    message = "The requested address is out of range.";
                    break;
                case 0xC0_58:
                    message = "The request specified an invalid content length.";
                    break;
                case 0xC0_59:
                    message = "The request specified an invalid command or subcommand.";
                    break;
                case 0xC0_5B:
                    message = "The specified device is not readable/writeable.";
                    break;
                case 0xC0_5C:
                    message = "The specified method is not applicable for the device.";
                    break;
                case 0xC0_5F:
                    message = "The request could not be executed.";
                    break;
                case 0xC0_60:
                    message = "The request content is invalid.";
                    break;
                case 0xC0_61:
                    message = "The number of data points provided in the request does not match the specified content length.";
                    break;
                case 0xC0_6F:
                    message = "The requests encoding does not match the specified data code.";
                    break;
                case 0xC0_D8:
                    message = "The number of specified blocks exceeds the range.";
                    break;
                case 0xC2_00:
                // 0xC810 shares its text with 0xC200, while 0xC815 has its own message that gives
                // the retry count.
                case 0xC8_10:
                    message = "The supplied password was not correct.";
                    break;
                case 0xC2_01:
                    message = "The password authentication is currently locked for the requested device.";
                    break;
                case 0xC2_04:
                    message = "A routing device requested password authentication.";
                    break;
                case 0xC8_15:
                    message = "The supplied password was not correct. Retry count: 10";
                    break;
                case 0xC8_16:
                    message = "The password authentication is currently locked.";
                    break;
                // Codes not listed here get a generic message but still carry their hexadecimal
                // value.
                default:
                    message = "An error occured on the plc during processing the request.";
                    break;
            }

            message = $"{message} Error code (hex): {code:X}\r\nYou can find the details for the error codes in the slmp reference manual of your plc.";
            return new SlmpException(message);
        }
    }
}
