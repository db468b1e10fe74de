/*
 * Reads one row of a field-description structure (an RFCStructure keyed by TABNAME, OFFSET,
 * DBLENGTH and so on) into an immutable value, then turns that row into an RFCTableColumn.
 * CreateStructure builds the column layout used to read such rows, in four variants chosen by the
 * Unicode flag and the isNewVersion flag. The constructor must get the same isNewVersion as the
 * layout that produced the row, because only the new layouts contain DBLENGTH2. Numeric fields
 * arrive as big-endian byte arrays and are decoded by RfcGetNameTabWrapper.BigEndianToShortOrInt.
 * Equality and hashing cover all ten fields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace ERPConnect;

[SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1401:Fields should be private", Justification = "Value type")]
internal readonly struct X031L : IEquatable<X031L>
{
    /// <summary>
    /// The constructor reads columns by these keys and CreateStructure names its columns with them,
    /// so a key changed in one place must change in the other.
    /// </summary>
    private const string KeyX031LTabname = "TABNAME";
    private const string KeyX031LOffset = "OFFSET";
    private const string KeyX031LDbLength = "DBLENGTH";
    private const string KeyX031LDbLength2 = "DBLENGTH2";
    private const string KeyX031LExLength = "EXLENGTH";
    private const string KeyX031LDecimals = "DECIMALS";
    private const string KeyX031LFieldName = "FIELDNAME";
    private const string KeyX031LRollName = "ROLLNAME";
    private const string KeyX031LExId = "EXID";

    internal readonly string TableName;
    internal readonly int Offset;
    /// <summary>
    /// The two raw lengths stay private; callers see only DbFieldLength, which picks between them.
    /// </summary>
    private readonly int DbLength;
    private readonly int DbLength2;
    internal readonly int FieldOutputLength;
    /// <summary>
    /// Only the first byte of the one-byte DECIMALS field is read, so the value is in the range 0
    /// to 255.
    /// </summary>
    internal readonly ushort Decimals;
    internal readonly string FieldName;
    internal readonly string RollName;
    internal readonly string AbapDataType;
    internal readonly int DbFieldLength;

    /// <summary>
    /// The structure's byte-array fields are cast directly, so a field holding another type throws
    /// InvalidCastException here.
    /// </summary>
    internal X031L(in RFCStructure structure, bool isNewVersion)
    {
        TableName = (string)structure[KeyX031LTabname];
        Offset = RfcGetNameTabWrapper.BigEndianToShortOrInt((byte[])structure[KeyX031LOffset]);
        DbLength = RfcGetNameTabWrapper.BigEndianToShortOrInt((byte[])structure[KeyX031LDbLength]);
        // The old layouts have no DBLENGTH2 column, so it is never looked up for them and stays 0.
        DbLength2 = isNewVersion ? RfcGetNameTabWrapper.BigEndianToShortOrInt((byte[])structure[KeyX031LDbLength2]) : 0;
        FieldOutputLength = RfcGetNameTabWrapper.BigEndianToShortOrInt((byte[])structure[KeyX031LExLength]);
        Decimals = ((byte[])structure[KeyX031LDecimals])[0];
        FieldName = (string)structure[KeyX031LFieldName];
        RollName = (string)structure[KeyX031LRollName];
        AbapDataType = (string)structure[KeyX031LExId];
        // A nonzero DBLENGTH2 wins only in the new layout. For example, DBLENGTH 20 with DBLENGTH2
        // 300 gives 300, while DBLENGTH 20 with DBLENGTH2 0 falls back to 20.
        DbFieldLength = isNewVersion && DbLength2 != 0 ? DbLength2 : DbLength;
    }

    /// <summary>
    /// X031L is a struct, so neither operand can be null and == is simply field-wise Equals.
    /// </summary>
    public static bool operator ==(X031L left, X031L right)
    {
        return left.Equals(right);
    }

    public static bool operator !=(X031L left, X031L right)
    {
        return !(left == right);
    }

    /// <summary>
    /// Character columns go through sapChar, so their byte width doubles under Unicode. The OFFSET
    /// field is 4 bytes in the new layouts and 2 bytes in the old ones.
    /// </summary>
    internal static RFCTableColumnCollection CreateStructure(bool isUnicode, bool isNewVersion)
    {
        RFCTableColumnCollection table;
        if (isUnicode)
        {
            if (isNewVersion)
            {
                table = new RFCTableColumnCollection
                {
                    { KeyX031LTabname, sapChar(30), 0, RFCTYPE.CHAR, 0 },
                    { KeyX031LOffset, 4, 0, RFCTYPE.BYTE, 69 },
                    { KeyX031LDbLength, 2, 0, RFCTYPE.BYTE, 73 },
                    { KeyX031LDbLength2, 4, 0, RFCTYPE.BYTE, 75 },
                    { KeyX031LExLength, 2, 0, RFCTYPE.BYTE, 79 },
                    { KeyX031LDecimals, 1, 0, RFCTYPE.BYTE, 81 },
                    { KeyX031LFieldName, sapChar(30), 0, RFCTYPE.CHAR, 84 },
                    { KeyX031LRollName, sapChar(30), 0, RFCTYPE.CHAR, 144 },
                    { KeyX031LExId, 2, 0, RFCTYPE.CHAR, 214 }
                };
                // RowLength is set by hand rather than derived; here 216 equals EXID's start of
                // 214 plus its length of 2.
                table.RowLength = 216;
            }
            else
            {
                table = new RFCTableColumnCollection
                {
                    { KeyX031LTabname, sapChar(30), 0, RFCTYPE.CHAR, 0 },
                    { KeyX031LOffset, 2, 0, RFCTYPE.BYTE, 69 },
                    { KeyX031LDbLength, 2, 0, RFCTYPE.BYTE, 71 },
                    { KeyX031LExLength, 2, 0, RFCTYPE.BYTE, 73 },
                    { KeyX031LDecimals, 1, 0, RFCTYPE.BYTE, 75 },
                    { KeyX031LFieldName, sapChar(30), 0, RFCTYPE.CHAR, 78 },
                    { KeyX031LRollName, sapChar(30), 0, RFCTYPE.CHAR, 138 },
                    { KeyX031LExId, 2, 0, RFCTYPE.CHAR, 208 }
                };
                // Here 210 equals EXID's start of 208 plus its length of 2.
                table.RowLength = 210;
            }
        }
        else if (isNewVersion)
        {
            // In the non-Unicode layouts EXID is 1 byte wide instead of 2.
            table = new RFCTableColumnCollection
            {
                    { KeyX031LTabname, sapChar(30), 0, RFCTYPE.CHAR, 0 },
                    { KeyX031LOffset, 4, 0, RFCTYPE.BYTE, 39 },
                    { KeyX031LDbLength, 2, 0, RFCTYPE.BYTE, 43 },
                    { KeyX031LDbLength2, 4, 0, RFCTYPE.BYTE, 45 },
                    { KeyX031LExLength, 2, 0, RFCTYPE.BYTE, 49 },
                    { KeyX031LDecimals, 1, 0, RFCTYPE.BYTE, 51 },
                    { KeyX031LFieldName, sapChar(30), 0, RFCTYPE.CHAR, 54 },
                    { KeyX031LRollName, sapChar(30), 0, RFCTYPE.CHAR, 84 },
                    { KeyX031LExId, 1, 0, RFCTYPE.CHAR, 119 }
            };
            // Here 120 equals EXID's start of 119 plus its length of 1.
            table.RowLength = 120;
        }
        else
        {
            table = new RFCTableColumnCollection
            {
                { KeyX031LTabname, sapChar(30), 0, RFCTYPE.CHAR, 0 },
                { KeyX031LOffset, 2, 0, RFCTYPE.BYTE, 39 },
                { KeyX031LDbLength, 2, 0, RFCTYPE.BYTE, 41 },
                { KeyX031LExLength, 2, 0, RFCTYPE.BYTE, 43 },
                { KeyX031LDecimals, 1, 0, RFCTYPE.BYTE, 45 },
                { KeyX031LFieldName, sapChar(30), 0, RFCTYPE.CHAR, 48 },
                { KeyX031LRollName, sapChar(30), 0, RFCTYPE.CHAR, 78 },
                { KeyX031LExId, 1, 0, RFCTYPE.CHAR, 113 }
            };
            // Here 114 equals EXID's start of 113 plus its length of 1.
            table.RowLength = 114;
        }

        return table;

        // This local function captures isUnicode, so sapChar(30) gives 60 under Unicode and 30
        // otherwise.
        int sapChar(int length) => isUnicode ? 2 * length : length;
    }

    public RFCTableColumn CreateTableColumn()
    {
        // The column takes its length from DbFieldLength, not FieldOutputLength, and its type from
        // mapping the EXID code through ExidToRfcType.
        return new RFCTableColumn(FieldName, DbFieldLength, Decimals, RFCTableColumnCollection.ExidToRfcType(AbapDataType), Offset);
    }

    public override string ToString()
    {
        return
            $"\tTableName = '{TableName}'\n\t" +
            $"{nameof(Offset)} = {Offset}\n\t" +
            $"{nameof(DbLength)} = {DbLength}\n\t" +
            $"{nameof(DbLength2)} = {DbLength2}\n\t" +
            $"{nameof(FieldOutputLength)} = {FieldOutputLength}\n\t" +
            $"{nameof(Decimals)} = {Decimals}\n\t" +
            $"FieldName = '{FieldName}'\n\t" +
            $"RollName = '{RollName}'\n\t" +
            $"AbapDataType = '{AbapDataType}'";
    }

    /// <summary>
    /// DbFieldLength is compared as well, even though it is derived from DbLength, DbLength2 and
    /// the version flag.
    /// </summary>
    public bool Equals(X031L other)
    {
        return TableName == other.TableName
            && Offset == other.Offset
            && DbLength == other.DbLength
            && DbLength2 == other.DbLength2
            && FieldOutputLength == other.FieldOutputLength
            && Decimals == other.Decimals
            && FieldName == other.FieldName
            && RollName == other.RollName
            && AbapDataType == other.AbapDataType
            && DbFieldLength == other.DbFieldLength;
    }

    public override bool Equals(object obj)
    {
        return obj is X031L other && Equals(other);
    }

    public override int GetHashCode()
    {
        // The hash is built by multiply-and-add inside unchecked, so overflow wraps around instead
        // of throwing. The default string comparer hashes a null field to 0.
        const int factor = -1521134295;
        EqualityComparer<string> stringComparer = EqualityComparer<string>.Default;

        unchecked
        {
            int hash = stringComparer.GetHashCode(TableName);
            hash = (hash * factor) + Offset.GetHashCode();
            hash = (hash * factor) + DbLength.GetHashCode();
            hash = (hash * factor) + DbLength2.GetHashCode();
            hash = (hash * factor) + FieldOutputLength.GetHashCode();
            hash = (hash * factor) + Decimals.GetHashCode();
            hash = (hash * factor) + stringComparer.GetHashCode(FieldName);
            hash = (hash * factor) + stringComparer.GetHashCode(RollName);
            hash = (hash * factor) + stringComparer.GetHashCode(AbapDataType);
            hash = (hash * factor) + DbFieldLength.GetHashCode();
            return hash;
        }
    }
}
