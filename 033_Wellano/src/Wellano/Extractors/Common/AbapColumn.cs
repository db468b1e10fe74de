/*
 * Describes one column of an ABAP table or structure and converts between the conventions used to
 * type and size it. Static lookup maps translate the column's AbapType to and from one-character
 * type ids, ERPConnect RFC types, DDIC type names and .NET types. They also supply fixed lengths
 * for types whose length is implied. Instances keep nullable backing fields where null means
 * unset, and the setters validate and normalize against the current AbapType, so the type must be
 * set before length and decimal count. Static converters turn a column length into byte, string,
 * DDIC and formatted lengths; JSON reading goes through the setters while writing emits the raw
 * fields.
 */
using System;
using System.Collections.Generic;

using ERPConnect;

using Wellano.Common;
using Wellano.Json;

namespace Wellano.Extractors.Common
{
  internal class AbapColumn : JsonSerializableObject, IDeepCopyable, IHasName
  {
    #region members

    /// <summary>
    /// Backing fields are nullable so that null means "not set"; the properties turn null into
    /// derived defaults, and WriteJsonFields writes these raw values.
    /// </summary>
    private string  name           = null;
    private string  description    = null;
    /// <summary>
    /// A None type is stored as null, so an unset type reads back through AbapType as the enum's
    /// default value.
    /// </summary>
    private AbapType? abapType     = null;
    /// <summary>
    /// Stays null for types listed in ToLengthMap; their length is always read from that map
    /// instead.
    /// </summary>
    private int?    length         = null;
    private int?    decimalCount   = null;
    private bool?   isPrimaryKey   = null;
    private bool?   isSelected     = null;
    #endregion members

    #region maps

    /// <summary>
    /// Lookups by character are case-sensitive, so 'P' and 'p' resolve to different types.
    /// </summary>
    private static readonly Dictionary<char, AbapType> FromAbapTypeIdMap = new Dictionary<char, AbapType>
    {
      {'b', AbapType.OneByteInteger},
      {'C', AbapType.CharacterString},
      {'D', AbapType.Date},
      {'F', AbapType.FloatingPoint},
      {'e', AbapType.DecimalFloatingPoint34},
      {'a', AbapType.DecimalFloatingPoint16},
      {'g', AbapType.CharacterStringOfVariableLength},
      {'I', AbapType.FourByteInteger},
      {'N', AbapType.NumericCharacterString},
      {'P', AbapType.PackedNumber},
      {'s', AbapType.TwoByteInteger},
      {'T', AbapType.Time},
      {'X', AbapType.ByteSequence},
      {'y', AbapType.ByteSequenceOfVariableLength},
      {'8', AbapType.EightByteInteger},
      {'p', AbapType.NativeTimeStamp},
    };

    /// <summary>
    /// Not the exact inverse of FromAbapTypeIdMap: both timestamp types share 'P' with
    /// PackedNumber, PostingPeriod shares 'N' and GeometryEwkb shares 'y', so ToAbapTypeId followed
    /// by FromAbapTypeId turns DecimalTimeStampTicks into PackedNumber.
    /// </summary>
    private static readonly Dictionary<AbapType, char> ToAbapTypeIdMap = new Dictionary<AbapType, char>
    {
      {AbapType.ByteSequence, 'X'},
      {AbapType.ByteSequenceOfVariableLength, 'y'},
      {AbapType.CharacterString, 'C'},
      {AbapType.CharacterStringOfVariableLength, 'g'},
      {AbapType.Date, 'D'},
      {AbapType.FloatingPoint, 'F'},
      {AbapType.FourByteInteger, 'I'},
      {AbapType.NumericCharacterString, 'N'},
      {AbapType.OneByteInteger, 'b'},
      {AbapType.PackedNumber, 'P'},
      {AbapType.Time, 'T'},
      {AbapType.TwoByteInteger, 's'},
      {AbapType.EightByteInteger, '8'},
      {AbapType.DecimalFloatingPoint16, 'a'},
      {AbapType.DecimalFloatingPoint34, 'e'},
      {AbapType.NativeTimeStamp, 'p'},
      {AbapType.DecimalTimeStampSeconds, 'P'},
      {AbapType.DecimalTimeStampTicks, 'P'},
      {AbapType.PostingPeriod, 'N'},
      {AbapType.GeometryEwkb, 'y'},
    };

    private static readonly Dictionary<RFCTYPE, AbapType> FromRfcTypeMap = new Dictionary<RFCTYPE, AbapType>
        {
            {RFCTYPE.BCD, AbapType.PackedNumber},
            {RFCTYPE.BYTE, AbapType.ByteSequence},
            {RFCTYPE.CHAR, AbapType.CharacterString},
            {RFCTYPE.DATE, AbapType.Date},
            {RFCTYPE.FLOAT, AbapType.FloatingPoint},
            {RFCTYPE.INT, AbapType.FourByteInteger},
            {RFCTYPE.INT1, AbapType.OneByteInteger},
            {RFCTYPE.INT2, AbapType.TwoByteInteger},
            {RFCTYPE.NUM, AbapType.NumericCharacterString},
            {RFCTYPE.STRING, AbapType.CharacterStringOfVariableLength},
            {RFCTYPE.TIME, AbapType.Time},
            {RFCTYPE.XSTRING, AbapType.ByteSequenceOfVariableLength},
            {RFCTYPE.INT8, AbapType.EightByteInteger},
            {RFCTYPE.DECF16, AbapType.DecimalFloatingPoint16},
            {RFCTYPE.DECF34, AbapType.DecimalFloatingPoint34},
            {RFCTYPE.UTCLONG, AbapType.NativeTimeStamp},
        };

    /// <summary>
    /// Several types share one RFC type here, so a round trip through FromRfcType loses them; for
    /// example PostingPeriod goes to NUM and comes back as NumericCharacterString.
    /// </summary>
    private static readonly Dictionary<AbapType, RFCTYPE> ToRfcTypeMap = new Dictionary<AbapType, RFCTYPE>
    {
      {AbapType.ByteSequence, RFCTYPE.BYTE},
      {AbapType.ByteSequenceOfVariableLength, RFCTYPE.XSTRING},
      {AbapType.CharacterString, RFCTYPE.CHAR},
      {AbapType.CharacterStringOfVariableLength, RFCTYPE.STRING},
      {AbapType.Date, RFCTYPE.DATE},
      {AbapType.FloatingPoint, RFCTYPE.FLOAT},
      {AbapType.FourByteInteger, RFCTYPE.INT},
      {AbapType.NumericCharacterString, RFCTYPE.NUM},
      {AbapType.OneByteInteger, RFCTYPE.INT1},
      {AbapType.PackedNumber, RFCTYPE.BCD},
      {AbapType.Time, RFCTYPE.TIME},
      {AbapType.TwoByteInteger, RFCTYPE.INT2},
      {AbapType.EightByteInteger, RFCTYPE.INT8},
      {AbapType.DecimalFloatingPoint16, RFCTYPE.DECF16},
      {AbapType.DecimalFloatingPoint34, RFCTYPE.DECF34},
      {AbapType.NativeTimeStamp, RFCTYPE.UTCLONG},
      {AbapType.DecimalTimeStampSeconds, RFCTYPE.BCD},
      {AbapType.DecimalTimeStampTicks, RFCTYPE.BCD},
      {AbapType.PostingPeriod, RFCTYPE.NUM},
      {AbapType.GeometryEwkb, RFCTYPE.XSTRING},
    };

    /// <summary>
    /// Keys are upper case; FromDdicType trims and upper-cases its input before the lookup, and
    /// several DDIC names resolve to the same AbapType.
    /// </summary>
    private static readonly Dictionary<string, AbapType> FromDdicTypeMap = new Dictionary<string, AbapType>
    {
      {"ACCP", AbapType.PostingPeriod},
      {"CHAR", AbapType.CharacterString},
      {"CLNT", AbapType.CharacterString},
      {"CUKY", AbapType.CharacterString},
      {"CURR", AbapType.PackedNumber},
      {"D16D", AbapType.PackedNumber},
      {"D16N", AbapType.DecimalFloatingPoint16},
      {"D16R", AbapType.DecimalFloatingPoint16},
      {"D34D", AbapType.PackedNumber},
      {"D34N", AbapType.DecimalFloatingPoint34},
      {"D34R", AbapType.DecimalFloatingPoint34},
      {"DATN", AbapType.Date},
      {"DATS", AbapType.Date},
      {"DEC", AbapType.PackedNumber},
      {"FLTP", AbapType.FloatingPoint},
      {"GGM1", AbapType.GeometryEwkb },
      {"INT1", AbapType.OneByteInteger},
      {"INT2", AbapType.TwoByteInteger},
      {"INT4", AbapType.FourByteInteger},
      {"INT8", AbapType.EightByteInteger},
      {"LANG", AbapType.CharacterString},
      {"LCHR", AbapType.CharacterString},
      {"LRAW", AbapType.ByteSequence},
      {"NUMC", AbapType.NumericCharacterString},
      {"QUAN", AbapType.PackedNumber},
      {"RAW", AbapType.ByteSequence},
      {"RSTR", AbapType.ByteSequenceOfVariableLength},
      {"RAWSTRING", AbapType.ByteSequenceOfVariableLength},
      {"SSTR", AbapType.CharacterStringOfVariableLength},
      {"SSTRING", AbapType.CharacterStringOfVariableLength},
      {"STRG", AbapType.CharacterStringOfVariableLength},
      {"STRING", AbapType.CharacterStringOfVariableLength},
      {"TIMN", AbapType.Time},
      {"TIMS", AbapType.Time},
      {"UNIT", AbapType.CharacterString},
      {"UTCL", AbapType.NativeTimeStamp},
      {"UTCLONG", AbapType.NativeTimeStamp},
    };

    private static readonly Dictionary<AbapType, Type> ToDotNetTypeMap = new Dictionary<AbapType, Type>
    {
      {AbapType.ByteSequence, typeof (string)},
      {AbapType.ByteSequenceOfVariableLength, typeof (string)},
      {AbapType.CharacterString, typeof (string)},
      {AbapType.CharacterStringOfVariableLength, typeof (string)},
      {AbapType.Date, typeof (string)},
      {AbapType.FloatingPoint, typeof (double)},
      {AbapType.FourByteInteger, typeof (int)},
      {AbapType.NumericCharacterString, typeof (string)},
      {AbapType.OneByteInteger, typeof (byte)},
      {AbapType.PackedNumber, typeof (decimal)},
      {AbapType.Time, typeof (string)},
      {AbapType.TwoByteInteger, typeof (short)},
      {AbapType.EightByteInteger, typeof (long)},
      {AbapType.DecimalFloatingPoint16, typeof (byte[])},
      {AbapType.DecimalFloatingPoint34, typeof (byte[])},
      {AbapType.NativeTimeStamp, typeof (AbapTimestamp)},
      {AbapType.DecimalTimeStampSeconds, typeof (decimal)},
      {AbapType.DecimalTimeStampTicks, typeof (decimal)},
      {AbapType.PostingPeriod, typeof (string)},
      {AbapType.GeometryEwkb, typeof (byte[])},
    };

    /// <summary>
    /// Types listed here have an implied length: the Length getter falls back to these values, and
    /// the AbapType and Length setters clear any explicit length for them.
    /// </summary>
    private static readonly Dictionary<AbapType, int> ToLengthMap = new Dictionary<AbapType, int>
    {
      {AbapType.Date, 8},
      {AbapType.FloatingPoint, 8},
      {AbapType.FourByteInteger, 4},
      {AbapType.OneByteInteger, 1},
      {AbapType.Time, 6},
      {AbapType.TwoByteInteger, 2},
      {AbapType.EightByteInteger, 8},
      {AbapType.DecimalFloatingPoint16, 8},
      {AbapType.DecimalFloatingPoint34, 16},
      {AbapType.NativeTimeStamp, 8},
      {AbapType.DecimalTimeStampSeconds, 15},
      {AbapType.DecimalTimeStampTicks, 21},
      {AbapType.PostingPeriod, 6},
    };

    private static readonly Dictionary<AbapType, LengthUnit> ToLengthUnitMap = new Dictionary<AbapType, LengthUnit>
    {
      {AbapType.ByteSequence, LengthUnit.Byte},
      {AbapType.ByteSequenceOfVariableLength, LengthUnit.Byte},
      {AbapType.CharacterString, LengthUnit.Character},
      {AbapType.CharacterStringOfVariableLength, LengthUnit.Character},
      {AbapType.Date, LengthUnit.Character},
      {AbapType.FloatingPoint, LengthUnit.Byte},
      {AbapType.FourByteInteger, LengthUnit.Byte},
      {AbapType.None, LengthUnit.None},
      {AbapType.NumericCharacterString, LengthUnit.Character},
      {AbapType.OneByteInteger, LengthUnit.Byte},
      {AbapType.PackedNumber, LengthUnit.Digit},
      {AbapType.Time, LengthUnit.Character},
      {AbapType.TwoByteInteger, LengthUnit.Byte},
      {AbapType.EightByteInteger, LengthUnit.Byte},
      {AbapType.DecimalFloatingPoint16, LengthUnit.Byte},
      {AbapType.DecimalFloatingPoint34, LengthUnit.Byte},
      {AbapType.NativeTimeStamp, LengthUnit.Byte},
      {AbapType.DecimalTimeStampSeconds, LengthUnit.Digit},
      {AbapType.DecimalTimeStampTicks, LengthUnit.Digit},
      {AbapType.PostingPeriod, LengthUnit.Character},
      {AbapType.GeometryEwkb, LengthUnit.Byte },
    };

    /// <summary>
    /// Compared with ToNonUnicodeByteLengthMap, only the character-based fixed types differ,
    /// doubled here: Date is 16 instead of 8, Time 12 instead of 6, PostingPeriod 12 instead of 6.
    /// </summary>
    private static readonly Dictionary<AbapType, int> ToUnicodeByteLengthMap = new Dictionary<AbapType, int>
    {
      {AbapType.ByteSequenceOfVariableLength, 8},
      {AbapType.CharacterStringOfVariableLength, 8},
      {AbapType.Date, 16},
      {AbapType.FloatingPoint, 8},
      {AbapType.FourByteInteger, 4},
      {AbapType.OneByteInteger, 1},
      {AbapType.Time, 12},
      {AbapType.TwoByteInteger, 2},
      {AbapType.EightByteInteger, 8},
      {AbapType.DecimalFloatingPoint16, 8},
      {AbapType.DecimalFloatingPoint34, 16},
      {AbapType.NativeTimeStamp, 8},
      {AbapType.DecimalTimeStampSeconds, 8},
      {AbapType.DecimalTimeStampTicks, 11},
      {AbapType.PostingPeriod, 12},
      {AbapType.GeometryEwkb, 8 },
    };

    private static readonly Dictionary<AbapType, int> ToNonUnicodeByteLengthMap = new Dictionary<AbapType, int>
    {
      {AbapType.ByteSequenceOfVariableLength, 8},
      {AbapType.CharacterStringOfVariableLength, 8},
      {AbapType.Date, 8},
      {AbapType.FloatingPoint, 8},
      {AbapType.FourByteInteger, 4},
      {AbapType.OneByteInteger, 1},
      {AbapType.Time, 6},
      {AbapType.TwoByteInteger, 2},
      {AbapType.EightByteInteger, 8},
      {AbapType.DecimalFloatingPoint16, 8},
      {AbapType.DecimalFloatingPoint34, 16},
      {AbapType.NativeTimeStamp, 8},
      {AbapType.DecimalTimeStampSeconds, 8},
      {AbapType.DecimalTimeStampTicks, 11},
      {AbapType.PostingPeriod, 6},
      {AbapType.GeometryEwkb, 8 },
    };

    /// <summary>
    /// Fixed string lengths used by ToStringLength for types whose length does not depend on the
    /// column length.
    /// </summary>
    private static readonly Dictionary<AbapType, int> ToStringLengthMap = new Dictionary<AbapType, int>
    {
      {AbapType.Date, 8},
      {AbapType.FloatingPoint, 24},
      {AbapType.FourByteInteger, 11},
      {AbapType.OneByteInteger, 3},
      {AbapType.Time, 6},
      {AbapType.TwoByteInteger, 6},
      {AbapType.EightByteInteger, 20},
      {AbapType.DecimalFloatingPoint16, 24},
      {AbapType.DecimalFloatingPoint34, 46},
      {AbapType.NativeTimeStamp, 27},
      {AbapType.DecimalTimeStampSeconds, 16},
      {AbapType.DecimalTimeStampTicks, 23},
      {AbapType.PostingPeriod, 6},
    };

    /// <summary>
    /// Differs from ToLengthMap for most entries; for FourByteInteger, FromDdicLength returns 4
    /// through ToLengthMap while ToDdicLength returns 10 from here.
    /// </summary>
    private static readonly Dictionary<AbapType, int> ToDdicLengthMap = new Dictionary<AbapType, int>
    {
      {AbapType.Date, 8},
      {AbapType.FloatingPoint, 16},
      {AbapType.FourByteInteger, 10},
      {AbapType.OneByteInteger, 3},
      {AbapType.Time, 6},
      {AbapType.TwoByteInteger, 5},
      {AbapType.EightByteInteger, 19},
      {AbapType.DecimalFloatingPoint16, 15},
      {AbapType.DecimalFloatingPoint34, 31},
      {AbapType.NativeTimeStamp, 27},
      {AbapType.DecimalTimeStampSeconds, 15},
      {AbapType.DecimalTimeStampTicks, 21},
      {AbapType.PostingPeriod, 6},
    };

    private static readonly Dictionary<AbapType, int> ToFormattedLengthMap = new Dictionary<AbapType, int>
    {
      {AbapType.Date, 10},
      {AbapType.FloatingPoint, 22},
      {AbapType.FourByteInteger, 10},
      {AbapType.OneByteInteger, 3},
      {AbapType.Time, 8},
      {AbapType.TwoByteInteger, 5},
      {AbapType.EightByteInteger, 20},
      {AbapType.DecimalFloatingPoint16, 24},
      {AbapType.DecimalFloatingPoint34, 46},
      {AbapType.NativeTimeStamp, 30},
      {AbapType.DecimalTimeStampSeconds, 19},
      {AbapType.DecimalTimeStampTicks, 27},
      {AbapType.PostingPeriod, 7},
    };

    #endregion maps

    #region properties

    /// <summary>
    /// The setter routes every name through the overridable AdjustColumnNameForSet, including names
    /// passed to the constructors and names read from JSON.
    /// </summary>
    public string Name
    {
      get => name;
      set => name = AdjustColumnNameForSet(value);
    }

    public string Description
    {
      get => description;
      // Empty strings are stored as null, so Equals and the JSON output treat "" and null alike.
      set => description = string.IsNullOrEmpty(value) ? null : value;
    }

    public AbapType AbapType
    {
      get => abapType.GetValueOrDefault();
      // Setting a type from ToLengthMap discards any explicit length; setting another type keeps
      // the previous length, which may have been validated against the old type.
      set
      {
        if (AbapType.None == value) this.abapType = null;
        else
        {
          if (ToLengthMap.ContainsKey(value)) this.length = null;
          this.abapType = value;
        }
      }
    }

    public int Length
    {
      // Resolution order: explicit length, then the implied length from ToLengthMap, then 0. A
      // Date column yields 8; a CharacterString column whose length was never set yields 0.
      get => length ?? (ToLengthMap.TryGetValue(AbapType, out var abapLength) ? abapLength : 0);
      set
      {
        // Validation depends on the current AbapType, so assigning Length before AbapType checks
        // it against the wrong type.
        if (ToLengthMap.ContainsKey(AbapType)) this.length = null;
        else
        {
          switch (AbapType)
          {
            // Variable-length types accept 0 as "unset" and store null; only negatives throw.
            case AbapType.CharacterStringOfVariableLength:
            case AbapType.ByteSequenceOfVariableLength:
            case AbapType.GeometryEwkb:
              if (0 > value) throw new ArgumentException(@"Parameter cannot be negative", nameof(value));
              if (0 == value) { this.length = null; return; }
              break;
            default:
              // All other types without an implied length, such as CharacterString, PackedNumber
              // or a column whose type is still unset, need a positive length.
              if (0 >= value) throw new ArgumentException(@"Parameter cannot be zero or negative", nameof(value));
              break;
          }
          this.length = value;
        }
      }
    }

    /// <summary>
    /// Indexes the map directly, so a type missing from ToLengthUnitMap throws instead of yielding
    /// a default.
    /// </summary>
    public LengthUnit LengthUnit => ToLengthUnitMap[AbapType];

    public int GetByteLength(bool isUnicodeSystem) => ToByteLength(AbapType, Length, isUnicodeSystem);

    public int DdicLength => ToDdicLength(AbapType, Length);

    /// <summary>
    /// For DecimalTimeStampTicks the forced DecimalCount of 7 does not matter here, because
    /// ToStringLength applies decimals only to PackedNumber and returns the mapped 23 instead.
    /// </summary>
    public int StringLength => ToStringLength(AbapType, Length, DecimalCount);

    public int DecimalCount
    {
      // DecimalTimeStampTicks always reports 7 regardless of the stored value; every other type
      // reports the stored count or 0.
      get => AbapType == AbapType.DecimalTimeStampTicks ? 7 : this.decimalCount ?? 0;
      set
      {
        // Zero always clears the count, and for any type other than PackedNumber every value is
        // discarded without an error, negatives included.
        if (0 == value) { decimalCount = null; return; }
        if (AbapType.PackedNumber == AbapType)
        {
          if (0 > value) throw new ArgumentException(@"Parameter cannot be negative", nameof(value));
          this.decimalCount = value;
        }
        else decimalCount = null;
      }
    }
    public bool IsPrimaryKey
    {
      // The setter stores only true or null, so a non-null field means true.
      get => this.isPrimaryKey != null;
      protected set => this.isPrimaryKey = value ? (bool ?)true : null;
    }

    public virtual bool IsSelected
    {
      get => this.isSelected == true;
      // Like IsPrimaryKey, false is stored as null; Merge relies on isSelected therefore holding
      // only true or null.
      set => this.isSelected = value ? (bool ?)true : null;
    }

    #endregion

    #region constructors

    public AbapColumn()
    {
    }

    /// <summary>
    /// Copies the raw fields rather than going through the setters, so the name is not normalized
    /// again and no length or decimal validation runs; only Description passes through its setter.
    /// </summary>
    protected AbapColumn(AbapColumn copyFrom)
    {
      if (copyFrom == null) throw new ArgumentNullException(nameof(copyFrom));
      this.name         = copyFrom.name;
      Description       = copyFrom.Description;
      this.abapType     = copyFrom.abapType;
      this.length       = copyFrom.length;
      this.decimalCount = copyFrom.decimalCount;
      this.isPrimaryKey = copyFrom.isPrimaryKey;
      this.isSelected   = copyFrom.isSelected;
    }
    
    /// <summary>
    /// The non-empty check runs on the raw name before AdjustColumnNameForSet normalizes it. Type
    /// is assigned before the chained constructors set Length and DecimalCount, which must see the
    /// final type.
    /// </summary>
    private AbapColumn(string name, string description, AbapType abapType)
    {
      if (string.IsNullOrEmpty(name)) throw new ArgumentNullOrEmptyException(nameof(name));
      Name = name;
      Description = description;
      AbapType = abapType;
    }

    /// <summary>
    /// Any length value for a type from ToLengthMap is ignored here, because the Length setter
    /// clears it.
    /// </summary>
    private AbapColumn(string name, string description, AbapType abapType, int length) : this(name, description, abapType)
    {
      Length = length;
    }

    public AbapColumn(string name, string description, AbapType abapType, int length, int decimalCount)
      : this(name, description, abapType, length)
    {
      DecimalCount = decimalCount;
    }

    public AbapColumn(string name, string description, AbapType abapType, int length, int decimalCount, bool isPrimaryKey)
      : this(name, description, abapType, length, decimalCount)
    {
      IsPrimaryKey = isPrimaryKey;
    }

    #endregion constructors

    #region factory methods

    /// <summary>
    /// Types with an implied or variable length go through the constructor without a length;
    /// ByteSequence, CharacterString and NumericCharacterString need a positive length or the
    /// Length setter throws.
    /// </summary>
    public static AbapColumn NewByteSequence(string name, string description, int length) => new AbapColumn(name, description, AbapType.ByteSequence, length);
    public static AbapColumn NewByteSequenceOfVariableLength(string name, string description) => new AbapColumn(name, description, AbapType.ByteSequenceOfVariableLength);

    public static AbapColumn NewCharacterString            (string name, string description, int length) => new AbapColumn(name, description, AbapType.CharacterString, length);
    public static AbapColumn NewCharacterStringOfVariableLength (string name, string description) => new AbapColumn(name, description, AbapType.CharacterStringOfVariableLength);

    public static AbapColumn NewDate   (string name, string description) => new AbapColumn(name, description, AbapType.Date);
    
    public static AbapColumn NewFloatingPoint  (string name, string description) => new AbapColumn(name, description, AbapType.FloatingPoint);
    public static AbapColumn NewFourByteInteger(string name, string description) => new AbapColumn(name, description, AbapType.FourByteInteger);

    public static AbapColumn NewNumericCharacterString(string name, string description, int length) => new AbapColumn(name, description, AbapType.NumericCharacterString, length);

    public static AbapColumn NewOneByteInteger(string name, string description) => new AbapColumn(name, description, AbapType.OneByteInteger);

    /// <summary>
    /// The length must be positive and the decimal count non-negative; a decimal count of 0 is
    /// stored as unset.
    /// </summary>
    public static AbapColumn NewPackedNumber(string name, string description, int length, int decimalCount) => new AbapColumn(name, description, AbapType.PackedNumber, length, decimalCount);

    public static AbapColumn NewTime(string name, string description) => new AbapColumn(name, description, AbapType.Time);

    public static AbapColumn NewTwoByteInteger(string name, string description) => new AbapColumn(name, description, AbapType.TwoByteInteger);
    #endregion

    #region static methods

    /// <summary>
    /// Returns null for any type absent from ToAbapTypeIdMap, such as None.
    /// </summary>
    public static char? ToAbapTypeId(AbapType abapType) => ToAbapTypeIdMap.TryGetValue(abapType, out var abapTypeId) ? (char?)abapTypeId : null;

    public static Type ToDotNetType(AbapType abapType) => ToDotNetTypeMap.TryGetValue(abapType, out var dotNetType) ? dotNetType : null;

    public static AbapType FromAbapTypeId(char abapTypeId) => FromAbapTypeIdMap.TryGetValue(abapTypeId, out var abapType) ? abapType : AbapType.None;

    /// <summary>
    /// The input is trimmed and must then be exactly one character; null, blank or longer strings
    /// give None, for example " C " gives CharacterString while "CH" gives None.
    /// </summary>
    public static AbapType FromAbapTypeId(string abapTypeId) => null != abapTypeId && 0 < (abapTypeId = abapTypeId.Trim()).Length && 1 == abapTypeId.Length ? FromAbapTypeId(abapTypeId[0]) : AbapType.None;

    /// <summary>
    /// Null, blank or unknown names give None; " char " matches as "CHAR" and yields
    /// CharacterString.
    /// </summary>
    public static AbapType FromDdicType(string ddicType) => null != ddicType && 0 < (ddicType = ddicType.Trim().ToUpperInvariant()).Length && FromDdicTypeMap.TryGetValue(ddicType, out var abapType) ? abapType : AbapType.None;

    /// <summary>
    /// The data element is compared exactly and case-sensitively and takes precedence over the DDIC
    /// type, so a TIMESTAMPL element with DDIC type DEC becomes DecimalTimeStampTicks rather than
    /// PackedNumber; a null data element falls through to FromDdicType.
    /// </summary>
    public static AbapType FromDataElementAndDdicType(in string dataElement, in string ddicType)
    {
        switch (dataElement)
        {
            case "TIMESTAMP" : return AbapType.DecimalTimeStampSeconds;
            case "TIMESTAMPL": return AbapType.DecimalTimeStampTicks;
            default          : return FromDdicType(ddicType);
        }
    }

    public static RFCTYPE? ToRfcType(AbapType abapType) => ToRfcTypeMap.TryGetValue(abapType, out var rfcType) ? rfcType : (RFCTYPE?)null;

    public static AbapType FromRfcType(RFCTYPE rfcType) => FromRfcTypeMap.TryGetValue(rfcType, out var abapType) ? abapType : AbapType.None;

    /// <summary>
    /// Inverse of ToByteLength for the types it handles; variable-length types such as
    /// CharacterStringOfVariableLength are not in ToLengthMap and throw.
    /// </summary>
    public static int FromByteLength(AbapType abapType, int byteLength, bool isUnicodeSystem)
    {
      if (0 > byteLength) throw new ArgumentOutOfRangeException(nameof(byteLength), @"cannot be negative");
      switch (abapType)
      {
        case AbapType.CharacterString:
        case AbapType.NumericCharacterString:
          // A zero byte length is reported as a one-character column rather than zero.
          if (0 == byteLength) return 1;
          // On a Unicode system each character takes two bytes, so 20 bytes give 10 characters;
          // the division truncates, so 21 bytes also give 10.
          return isUnicodeSystem ? byteLength / 2 : byteLength;
        case AbapType.PackedNumber:
          // Each byte holds two digits except the last, which gives up half a byte, so 8 bytes
          // yield 15 digits.
          return 2 * byteLength - 1;
        case AbapType.ByteSequence:
          return byteLength;
        default:
          if (ToLengthMap.TryGetValue(abapType, out var length)) return length;
          throw new ArgumentOutOfRangeException(nameof(abapType), abapType, @"not supported");
      }
    }

    /// <summary>
    /// An RFC type missing from FromRfcTypeMap becomes None, which is not in ToLengthMap, so the
    /// call throws.
    /// </summary>
    public static int FromByteLength(RFCTYPE rfcType, int byteLength, bool isUnicodeSystem) => FromByteLength(FromRfcType(rfcType), byteLength, isUnicodeSystem);

    /// <summary>
    /// Backs GetByteLength; types without a fixed byte size in the Unicode or non-Unicode map, such
    /// as None, throw.
    /// </summary>
    public static int ToByteLength(AbapType abapType, int columnLength, bool isUnicodeSystem)
    {
      if (0 > columnLength) throw new ArgumentOutOfRangeException(nameof(columnLength), @"cannot be negative");
      switch (abapType)
      {
        case AbapType.CharacterString:
        case AbapType.NumericCharacterString:
            return isUnicodeSystem ? columnLength * 2 : columnLength;
        case AbapType.PackedNumber:
          // 15 digits give (15 >> 1) + 1 = 8 bytes, matching FromByteLength; an even count such as
          // 16 gives 9 bytes, which converts back to 17 digits.
          return (columnLength >> 1) + 1;
        case AbapType.ByteSequence:
          return columnLength;
        default:
          if (isUnicodeSystem)
          {
            if (ToUnicodeByteLengthMap.TryGetValue(abapType, out var length)) return length;
          }
          else if(ToNonUnicodeByteLengthMap.TryGetValue(abapType, out var length)) return length;
          throw new ArgumentOutOfRangeException(nameof(abapType), abapType, @"not supported");
      }
    }

    /// <summary>
    /// Reverses ToStringLength: for PackedNumber it removes the extra one or two string characters,
    /// for byte types it halves.
    /// </summary>
    public static int FromStringLength(AbapType abapType, int stringLength, int decimalCount)
    {
      if (0 > stringLength) throw new ArgumentOutOfRangeException(nameof(stringLength), @"cannot be negative");
      switch (abapType)
      {
        case AbapType.CharacterString:
        case AbapType.NumericCharacterString:
        case AbapType.CharacterStringOfVariableLength:
          return stringLength;
        case AbapType.PackedNumber:
          // With decimals, two string characters are removed: a string length of 17 gives 15
          // digits. A string length of 0 stays 0 instead of going negative.
          if (0 < decimalCount) return 0 != stringLength ? stringLength - 2 : 0;
          // The negative check sits after the positive branch, so it only runs when the decimal
          // count is not positive.
          if (0 > decimalCount) throw new ArgumentOutOfRangeException(nameof(decimalCount), @"cannot be negative");
          return 0 != stringLength ? stringLength - 1 : 0;

        case AbapType.ByteSequence:
        case AbapType.ByteSequenceOfVariableLength:
        case AbapType.GeometryEwkb:
          // Two string characters per byte, so 9 characters give 4 bytes after truncation.
          return stringLength / 2;
        default:
          if (ToLengthMap.TryGetValue(abapType, out var length)) return length;
          throw new ArgumentOutOfRangeException(nameof(abapType), abapType, @"not supported");
      }
    }

    /// <summary>
    /// None is handled like a character type and returns the column length unchanged, so an untyped
    /// column does not throw.
    /// </summary>
    public static int ToStringLength(AbapType abapType, int columnLength, int decimalCount)
    {
      if (0 > columnLength) throw new ArgumentOutOfRangeException(nameof(columnLength), @"cannot be negative");
      switch (abapType)
      {
        case AbapType.None:
        case AbapType.CharacterString:
        case AbapType.NumericCharacterString:
        case AbapType.CharacterStringOfVariableLength:
          return columnLength;
        case AbapType.PackedNumber:
          // A packed number gets one extra character, or two when it has decimals: 15 digits with
          // 2 decimals give 17, without decimals 16.
          if (0 < decimalCount) return columnLength + 2;
          if (0 > decimalCount) throw new ArgumentOutOfRangeException(nameof(decimalCount), @"cannot be negative");
          return columnLength + 1;

        case AbapType.ByteSequence:
        case AbapType.ByteSequenceOfVariableLength:
        case AbapType.GeometryEwkb:
          return columnLength * 2;
        default:
          if (ToStringLengthMap.TryGetValue(abapType, out var length)) return length;
          throw new ArgumentOutOfRangeException(nameof(abapType), abapType, @"not supported");
      }
    }

    /// <summary>
    /// Length-carrying types pass through unchanged; fixed types ignore the DDIC length and return
    /// their implied length from ToLengthMap.
    /// </summary>
    public static int FromDdicLength(AbapType abapType, int ddicLength)
    {
      if (0 > ddicLength) throw new ArgumentOutOfRangeException(nameof(ddicLength), @"cannot be negative");

      switch (abapType)
      {
        case AbapType.CharacterStringOfVariableLength:
        case AbapType.CharacterString:
        case AbapType.NumericCharacterString:
        case AbapType.ByteSequenceOfVariableLength:
        case AbapType.ByteSequence:
        case AbapType.PackedNumber:
        case AbapType.GeometryEwkb:
          return ddicLength;
        default:
          if (ToLengthMap.TryGetValue(abapType, out var length)) return length;
          throw new ArgumentOutOfRangeException(nameof(abapType), abapType, @"not supported");
      }
    }

    /// <summary>
    /// Fixed types take their value from ToDdicLengthMap rather than ToLengthMap, so FromDdicLength
    /// and ToDdicLength are not inverses for them.
    /// </summary>
    public static int ToDdicLength(AbapType abapType, int columnLength)
    {
      if (0 > columnLength) throw new ArgumentOutOfRangeException(nameof(columnLength), @"cannot be negative");
      switch (abapType)
      {
        case AbapType.CharacterStringOfVariableLength:
        case AbapType.CharacterString:
        case AbapType.NumericCharacterString:
        case AbapType.ByteSequenceOfVariableLength:
        case AbapType.ByteSequence:
        case AbapType.PackedNumber:
        case AbapType.GeometryEwkb:
          return columnLength;
        default:
          if (ToDdicLengthMap.TryGetValue(abapType, out var length)) return length;
          throw new ArgumentOutOfRangeException(nameof(abapType), abapType, @"not supported");
      }
    }

    /// <summary>
    /// The decimal count is not used; PackedNumber always yields 0.
    /// </summary>
    public static int ToFormattedLength(AbapType abapType, int columnLength, int decimalCount)
    {
      if (0 > columnLength) throw new ArgumentOutOfRangeException(nameof(columnLength), @"cannot be negative");
      switch (abapType)
      {
        case AbapType.CharacterString:
        case AbapType.NumericCharacterString:
        case AbapType.CharacterStringOfVariableLength:
          return columnLength;
        case AbapType.PackedNumber:
          return 0;

        case AbapType.ByteSequence:
        case AbapType.ByteSequenceOfVariableLength:
        case AbapType.GeometryEwkb:
          return columnLength * 2;
        default:
          if (ToFormattedLengthMap.TryGetValue(abapType, out var length)) return length;
          throw new ArgumentOutOfRangeException(nameof(abapType), abapType, @"not supported");
      }
    }

    /// <summary>
    /// Returns the column length derived from the given legacy length and type. May return null, if the
    /// legacy length is not applicable for the given type.
    /// </summary>
    public static int? LegacyLengthToColumnLength(int legacyLength, AbapType abapType)
    {
      // A hit in this table returns a fixed length regardless of legacyLength, for example 4 for
      // FourByteInteger and 0 for ByteSequenceOfVariableLength.
      if (new Dictionary<AbapType, int>(8)
      {
        { AbapType.ByteSequenceOfVariableLength, 0},
        { AbapType.Date, 8},
        { AbapType.FloatingPoint, 8},
        { AbapType.FourByteInteger, 4},
        { AbapType.OneByteInteger, 1},
        { AbapType.Time, 6},
        { AbapType.TwoByteInteger, 2},
        { AbapType.EightByteInteger, 8}
      }.TryGetValue(abapType, out var result))
        return result;

      switch (abapType)
      {
        case AbapType.CharacterString:
        case AbapType.NumericCharacterString:
        case AbapType.CharacterStringOfVariableLength:
          return legacyLength;
        case AbapType.PackedNumber:
          return legacyLength;
        case AbapType.ByteSequence:
          // The legacy value is halved with a minimum of 1: 7 gives 3, 1 gives 0 and is raised to
          // 1.
          result = legacyLength / 2;
          return 0 == result ? 1 : result;
        default:
          // Every type not matched above, including GeometryEwkb, DecimalFloatingPoint16 and the
          // timestamp types, yields null.
          return null;
      }
    }

    #endregion static methods

    #region methods

    /// <summary>
    /// Overridable hook for name normalization; because the constructors assign Name, an override
    /// also runs before a derived constructor's body.
    /// </summary>
    protected virtual string AdjustColumnNameForSet(string columnName) => StringHelper.ToUpperTrimNull(columnName);

    /// <summary>
    /// Builds the copy through the copy constructor, so raw field values are taken over without
    /// re-validation.
    /// </summary>
    public virtual object ObjectCopyDeep() => new AbapColumn(this);

    /// <summary>
    /// Overwrites every field with the other column's raw value, nulls included, except that the
    /// name is only taken when this column's name is empty.
    /// </summary>
    public void Merge(AbapColumn abapColumn)
    {
      if (null == abapColumn) return;
      if (string.IsNullOrEmpty(name)) name = abapColumn.name;
      description = abapColumn.description;
      abapType = abapColumn.abapType;
      length = abapColumn.length;
      decimalCount = abapColumn.decimalCount;
      isPrimaryKey = abapColumn.isPrimaryKey;
      var columnSelected = isSelected;
      var otherColumnSelected = abapColumn.isSelected;
      // Acts as a logical OR of the two selections, because the fields hold only true or null: if
      // this column is true it stays true; if it is null it takes the other value, so null and
      // true give true and null and null stay null.
      this.isSelected = columnSelected.GetValueOrDefault() || !otherColumnSelected.GetValueOrDefault() && !columnSelected.HasValue ? columnSelected : otherColumnSelected;
    }

    /// <summary>
    /// Built from the raw nullable fields, combined with the multiplier 397 inside unchecked so
    /// that overflow wraps instead of throwing.
    /// </summary>
    public override int GetHashCode()
    {
      unchecked
      {
        var hashCode = (name != null ? name.GetHashCode() : 0);
        hashCode = (hashCode * 397) ^ (description != null ? description.GetHashCode() : 0);
        hashCode = (hashCode * 397) ^ abapType.GetHashCode();
        hashCode = (hashCode * 397) ^ length.GetHashCode();
        hashCode = (hashCode * 397) ^ decimalCount.GetHashCode();
        hashCode = (hashCode * 397) ^ isPrimaryKey.GetHashCode();
        hashCode = (hashCode * 397) ^ isSelected.GetHashCode();
        return hashCode;
      }
    }

    public override bool Equals(object obj)
    {
      // Compares the derived property values rather than the raw fields, so a Date column with no
      // stored length matches one whose Length reads 8 from the map.
      return obj is AbapColumn column &&
         string.Equals(column.Name, Name) &&
         string.Equals(column.Description, Description) &&
         column.AbapType == AbapType &&
         column.Length == Length &&
         column.LengthUnit == LengthUnit &&
         column.DecimalCount == DecimalCount &&
         column.IsPrimaryKey == IsPrimaryKey &&
         column.IsSelected == IsSelected;
    }

    #region JSON

    /// <summary>
    /// Each member goes through its property setter, so validation runs in the order the members
    /// are read; a length read before abapType is checked against the type the column has at that
    /// point.
    /// </summary>
    public override void ReadJsonProperty(JsonReader reader, string member)
    {
      switch (member)
      {
        case "name":
          this.Name = reader.ReadString();
          break;
        case "description":
          this.Description = reader.ReadString();
          break;
        case "abapType":
          this.AbapType = reader.ReadEnum<AbapType>();
          break;
        case "length":
          this.Length = reader.ReadInt32();
          break;
        case "decimalCount":
          this.DecimalCount = reader.ReadInt32();
          break;
        case "isPrimaryKey":
          // Reaches the protected IsPrimaryKey setter, so false is stored as null exactly as in
          // the constructor.
          this.IsPrimaryKey = reader.ReadBoolean();
          break;
        case "isSelected":
          this.IsSelected = reader.ReadBoolean();
          break;
        default:
          base.ReadJsonProperty(reader, member);
          break;
      }
    }

    /// <summary>
    /// Writes the raw backing fields, so implied lengths from ToLengthMap and the forced decimal
    /// count of DecimalTimeStampTicks are not written, and unset values are passed as null.
    /// </summary>
    public override void WriteJsonFields(JsonWriter writer)
    {
      base.WriteJsonFields(writer);
      writer.Write("name", name);
      writer.Write("description", description);
      // Casting the nullable field to Enum boxes it, so an unset type is passed as a null
      // reference.
      writer.Write("abapType", (Enum)abapType);
      writer.Write("length", length);
      writer.Write("decimalCount", decimalCount);
      writer.Write("isPrimaryKey", isPrimaryKey);
      writer.Write("isSelected", isSelected);
    }

    #endregion

    #endregion methods
  }
}
