/*
 * Names the 16-bit end codes a controller may return in a reply, with Unknown at zero; the values
 * are the same numbers SlmpException.Create switches on.
 */
namespace Obdenix.Slmp
{
    public enum ErrorCode
    {
        Unknown = 0,
        Timeout = 0xC035,
        InvalidFormat = 0xC050,
        BitDeviceOp = 0xC051,
        WordDeviceOp = 0xC052,
        BitDeviceRandomOp = 0xC053,
        WordDeviceRandomOp = 0xC054,
        InvalidAddress = 0xC056,
        InvalidLength = 0xC058,
        InvalidCommand = 0xC059,
        OperationError = 0xC05B,
        InvalidRequestMethod = 0xC05C,
        InvalidRequest = 0xC05F,
        InvalidRequestContent = 0xC060,
        LengthMismatch = 0xC061,
        Encoding = 0xC06F,
        BlockLength = 0xC0D8,
        Password = 0xC200,
        Unauthorized = 0xC201,
        DevUnauthorized = 0xC204,
        /// <summary>
        /// 0xC810 receives the same message as 0xC200 in SlmpException.Create.
        /// </summary>
        PasswordRetry9 = 0xC810,
        PasswordRetry10 = 0xC815,
        PasswordLocked = 0xC816
    }
}
