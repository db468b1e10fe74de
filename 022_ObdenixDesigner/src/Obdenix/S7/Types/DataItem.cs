/*
 * Holds the memory area, variable type, data block, start address, count and value of one PLC
 * variable.
 */
using System;

namespace Obdenix.S7.Types
{
    public class DataItem
    {
        public DataType DataType { get; set; }
        public VarType VarType { get; set; }
        public int DB { get; set; }
        public int StartByteAdr { get; set; }
        public int Count { get; set; }
        public Object Value { get; set; }

        /// <summary>
        /// Defaults describe one byte: VarType Byte with Count 1.
        /// </summary>
        public DataItem()
        {
            VarType = VarType.Byte;
            Count = 1;
        }
    }
}
