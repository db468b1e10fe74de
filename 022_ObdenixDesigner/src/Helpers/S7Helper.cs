/*
 * Handles S7 address offsets written as 'byte.bit' and held as a Double whose tenths digit is the
 * bit number. It parses and validates offsets, gives each variable type a size in the same
 * encoding, and uses both to compute the offset after a variable. It also maps TIA type names to
 * VarType.
 */
using Obdenix.S7;
using System;

namespace Obdenix.Designer.Helpers
{
    internal static class S7Helper
    {
        public static Double ParseOffset(String offsetString)
        {
            String[] bmk = offsetString.Split('.');
            // Double.Parse throws on unreadable text; '4.3' gives 4 plus 3/10.
            Double actualOffset = Double.Parse(bmk[0]);
            if (bmk.Length == 2)
                actualOffset += (Double.Parse(bmk[1])) / 10.0;
            return actualOffset;
        }
        public static Boolean ValidateTiaOffset(String offsetString)
        {
            String[] bmk = offsetString.Split('.');
            if (!Int32.TryParse(bmk[0], out _))
                return false;
            // A bit part is required. Bits run from 0 to 7.
            if (bmk.Length < 2 || !Int32.TryParse(bmk[1], out Int32 bit) || bit > 7)
                return false;
            return true;
        }
        public static Double GetVartypeOffsetSize(VarType vartype)
        {
            switch (vartype)
            {
                case VarType.Bit:
                    return 0.1;
                case VarType.String:
                    return 3;
                default:
                    return S7Consts.GetVarTypeLength(vartype);
            }
        }
        public static String CalculateNextOffset(String offset, VarType varType)
        {
            Double calculatedOffset = S7Helper.ParseOffset(offset) + S7Helper.GetVartypeOffsetSize(varType);
            // The tenths digit is the bit, and bits 8 and 9 carry into the next byte. '4.7' with
            // Bit gives 4.8, so byte 5 and bit 0, returned as '5'. '4.3' with String gives 7.3,
            // and a non-Bit type with a leftover bit moves up to the whole byte '8'.
            Int32 bit = (Int32)(calculatedOffset * 10) % 10;
            Int32 bmk = (Int32)calculatedOffset + bit / 8;
            bit = bit % 8;
            if (bit == 0)
                return bmk.ToString();
            else if (varType == VarType.Bit)
                return $"{bmk}.{bit}";
            else
                return (bmk + 1).ToString();
        }
        public static Boolean TryGetVarTypeFromTiaName(String name, out VarType varType)
        {
            try
            {
                switch (name)
                {
                    case "Bool":
                        varType = VarType.Bit;
                        break;
                    case "UDInt":
                        varType = VarType.UdInt;
                        break;
                    default:
                        // Names other than the two TIA spellings must match a VarType member name
                        // in exact case. Any parse failure returns false with VarType.Int.
                        varType = (VarType)Enum.Parse(typeof(VarType), name);
                        break;
                }
                return true;
            }
            catch { }
            varType = VarType.Int;
            return false;
        }

    }
}
