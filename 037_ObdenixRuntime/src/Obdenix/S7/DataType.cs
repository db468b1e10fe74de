namespace Obdenix.S7
{
    /// <summary>
    /// Data type of variables are as defined as following.
    /// </summary>
    public enum DataType
    {
        /// <summary>
        /// Memory area codes sent on the wire; the values must stay fixed.
        /// </summary>
        Input = 0x81, // 129
        Output = 0x82, // 130
        Memory = 0x83, // 131
        DataBlock = 0x84, // 132
    }
}
