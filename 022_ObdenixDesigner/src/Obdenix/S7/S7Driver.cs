/*
 * Defines the S7 enums for error codes, CPU types, variable types, data areas and struct types.
 * Members of CpuType, VarType and DataType carry Display name keys; ErrorCode and StructTypes have
 * none.
 */
namespace Obdenix.S7
{
    /// <summary>
    /// Codes are sparse: NoError is 0, errors start at 1, and gaps lie between 3 and 10, 11 and 20,
    /// and 30 and 50. Casting an int that falls in a gap gives a value with no name.
    /// </summary>
    public enum ErrorCode
    {
        NoError = 0,

        WrongCpuType = 1,
        ConnectionError = 2,
        IpAddressNotAvailable = 3,
        WrongVarFormat = 10,
        WrongNumberReceivedBytes = 11,
        SendData = 20,
        ReadData = 30,
        WriteData = 50,
        InvalidParameters = 51,
        ProtocolError = 52,

        FunctionFailed = 53,

        UnknownError = 54
    }

    /// <summary>
    /// Values step by 10, so S7200 is 0 and S71500 is 40; an unset field reads as S7200.
    /// </summary>
    public enum CpuType 
    {
        [System.ComponentModel.DataAnnotations.Display(Name = "S7CpuType_S7200")]
        S7200 = 0, 
        [System.ComponentModel.DataAnnotations.Display(Name = "S7CpuType_S7300")]
        S7300 = 10, 
        [System.ComponentModel.DataAnnotations.Display(Name = "S7CpuType_S7400")]
        S7400 = 20,
        [System.ComponentModel.DataAnnotations.Display(Name = "S7CpuType_S71200")]
        S71200 = 30, 
        [System.ComponentModel.DataAnnotations.Display(Name = "S7CpuType_S71500")]
        S71500 = 40
    }

    /// <summary>
    /// No explicit values: Bit is 0 and each member counts up by one, to Time at 11, so inserting a
    /// member shifts every later value.
    /// </summary>
    public enum VarType
    {
        [System.ComponentModel.DataAnnotations.Display(Name = "S7VarType_Bit")]
        Bit,
        [System.ComponentModel.DataAnnotations.Display(Name = "S7VarType_Byte")]
        Byte,
        [System.ComponentModel.DataAnnotations.Display(Name = "S7VarType_Char")]
        Char,
        [System.ComponentModel.DataAnnotations.Display(Name = "S7VarType_Word")]
        Word,
        [System.ComponentModel.DataAnnotations.Display(Name = "S7VarType_DWord")]
        DWord,
        [System.ComponentModel.DataAnnotations.Display(Name = "S7VarType_UInt")]
        UInt,
        [System.ComponentModel.DataAnnotations.Display(Name = "S7VarType_Int")]
        Int,
        [System.ComponentModel.DataAnnotations.Display(Name = "S7VarType_UdInt")]
        UdInt,
        [System.ComponentModel.DataAnnotations.Display(Name = "S7VarType_DInt")]
        DInt,
        [System.ComponentModel.DataAnnotations.Display(Name = "S7VarType_Real")]
        Real,
        [System.ComponentModel.DataAnnotations.Display(Name = "S7VarType_String")]
        String,
        [System.ComponentModel.DataAnnotations.Display(Name = "S7VarType_Time")]
        Time,
    }

    /// <summary>
    /// Values run 129 to 132 and none is 0, so default(DataType) matches no member.
    /// </summary>
    public enum DataType
    {
        [System.ComponentModel.DataAnnotations.Display(Name = "S7DataType_Input")]
        Input = 129,
        [System.ComponentModel.DataAnnotations.Display(Name = "S7DataType_Output")]
        Output = 130,
        [System.ComponentModel.DataAnnotations.Display(Name = "S7DataType_Memory")]
        Memory = 131,
        [System.ComponentModel.DataAnnotations.Display(Name = "S7DataType_DataBlock")]
        DataBlock = 132,
    }

    /// <summary>
    /// Timer is 16 and Counter is 6, declared out of numeric order.
    /// </summary>
    public enum StructTypes
    {
        Timer = 16,
        Counter = 6,
    }
}
