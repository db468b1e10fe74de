namespace ERPConnect
{
    /// <summary>
    /// Data type of an RFC parameter or column. The values are the type codes of SAP's RFC library.
    /// </summary>
    public enum RFCTYPE
    {
        CHAR = 0,
        DATE = 1,
        BCD = 2,
        TIME = 3,
        BYTE = 4,
        ITAB = 5,
        NUM = 6,
        FLOAT = 8,
        INT = 9,
        INT2 = 10,
        INT1 = 11,
        STRUCTURE = 17,
        DECF16 = 23,
        DECF34 = 24,
        STRING = 29,
        XSTRING = 30,
        INT8 = 31,
        UTCLONG = 32,

        RFCTYPE_CHAR = CHAR,
        RFCTYPE_DATE = DATE,
        RFCTYPE_BCD = BCD,
        RFCTYPE_TIME = TIME,
        RFCTYPE_BYTE = BYTE,
        RFCTYPE_NUM = NUM,
        RFCTYPE_FLOAT = FLOAT,
        RFCTYPE_INT = INT,
        RFCTYPE_INT2 = INT2,
        RFCTYPE_INT1 = INT1,
        RFCTYPE_STRING = STRING,
        RFCTYPE_XSTRING = XSTRING,
    }

    /// <summary>
    /// ABAP data type of a column as the extractors describe it.
    /// </summary>
    public enum AbapType
    {
        None = 0,
        CharacterString,
        CharacterStringOfVariableLength,
        CharacterStringClob,
        NumericCharacterString,
        Date,
        Time,
        PackedNumber,
        FloatingPoint,
        OneByteInteger,
        TwoByteInteger,
        FourByteInteger,
        EightByteInteger,
        DecimalFloatingPoint16,
        DecimalFloatingPoint34,
        ByteSequence,
        ByteSequenceOfVariableLength,
        NativeTimeStamp,
        DecimalTimeStampSeconds,
        DecimalTimeStampTicks,
        PostingPeriod,
        GeometryEwkb,
    }

    /// <summary>
    /// The RFC library a connection goes through.
    /// </summary>
    public enum ClientProtocol
    {
        /// <summary>SAP NetWeaver RFC library (sapnwrfc).</summary>
        NWRFC = 0,
        /// <summary>Classic RFC library (librfc32).</summary>
        Classic = 1,
        /// <summary>Older name of <see cref="NWRFC"/>: RFC over TCP/IP.</summary>
        TCPIP = NWRFC,
        /// <summary>Older name of <see cref="NWRFC"/>: RFC over TCP/IP.</summary>
        TCP_IP_RFC = NWRFC,
    }

    /// <summary>
    /// Trace level of the RFC library, from 0 (off) to 4 (full).
    /// </summary>
    public enum TraceLevel
    {
        Off = 0,
        Brief = 1,
        Verbose = 2,
        Detailed = 3,
        Full = 4,
    }

    /// <summary>
    /// Security product of an SNC connection.
    /// </summary>
    public enum SNCMechanism
    {
        NTLM = 0,
        Kerberos5 = 1,
    }

    /// <summary>
    /// SNC quality of protection (SNC_QOP).
    /// </summary>
    public enum SNCQualityOfProtection
    {
        Authentication = 1,
        Integrity = 2,
        Privacy = 3,
        Default = 8,
        Maximum = 9,
    }

    /// <summary>
    /// Kind of external id used for a trusted SNC logon.
    /// </summary>
    public enum ExternalIdType
    {
        Unspecified = 0,
        Email,
        Transient,
        Kerberos,
        WindowsName,
        X509SubjectName,
        SapUserName,
    }

    /// <summary>
    /// Table category of a dictionary object (X030L-TABTYPE).
    /// </summary>
    internal enum SapTableType
    {
        TransparentTable,
        AbapDictionaryTable,
        View,
        TableWithoutDbRepresentationViews,
    }

    /// <summary>
    /// Table form of a dictionary object (X030L-TABFORM).
    /// </summary>
    internal enum SapTableForm
    {
        TableViewStoredTransparentlyInDb,
        ProjectionView,
        TableViewWithoutImplementationInDb,
    }
}
