namespace Obdenix.SlmpNet462
{
    /// <summary>
    /// Controller end codes as named values. Unknown (0) is also the value used for success.
    /// </summary>
    public enum ErrorCode : int
    {
        Unknown = 0x00_00_00,
        Timeout = 0x00_C0_35,
        InvalidFormat = 0x00_C0_50,
        BitDeviceOp = 0x00_C0_51,
        WordDeviceOp = 0x00_C0_52,
        BitDeviceRandomOp = 0x00_C0_53,
        WordDeviceRandomOp = 0x00_C0_54,
        InvalidAddress = 0x00_C0_56,
        InvalidLength = 0x00_C0_58,
        InvalidCommand = 0x00_C0_59,
        OperationError = 0x00_C0_5B,
        InvalidRequestMethod = 0x00_C0_5C,
        InvalidRequest = 0x00_C0_5F,
        InvalidRequestContent = 0x00_C0_60,
        LengthMismatch = 0x00_C0_61,
        Encoding = 0x00_C0_6F,
        BlockLength = 0x00_C0_D8,
        Password = 0x00_C2_00,
        Unauthorized = 0x00_C2_01,
        DevUnauthorized = 0x00_C2_04,
        PasswordRetry9 = 0x00_C8_10,
        PasswordRetry10 = 0x00_C8_15,
        PasswordLocked = 0x00_C8_16,
    }
}
