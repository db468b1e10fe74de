/*
 * Maps the designer's EthernetIpDataType values and dimension lists to typed libplctag Tag
 * objects, and moves values into and out of those tags. CreateTagForDataType picks a concrete
 * Tag<mapper, T> after trimming the dimensions with CleanArrayDimensions. SetTagValue writes
 * loosely typed scalar input into such a tag. GetListValueFromTag reads values back in display
 * form, as doubles or as JSON built by GetJsonArrayFromMatrix, while GetOriginalValueFromTag
 * returns them unconverted. ConvertFromCipType and GetTagFromName translate numeric type codes and
 * look up tags by name; nothing is stored between calls.
 */
using Obdenix.Common.Exceptions;
using Obdenix.Designer.DataModels;
using libplctag;
using libplctag.DataTypes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Obdenix.Designer.Helpers
{
    /// <summary>
    /// Stateless helpers; every method works only on its arguments, so they can be called in any
    /// order.
    /// </summary>
    public static class EthernetIpHelper
    {
        /// <summary>
        /// Returns null for a data type with no case (for example Custom) or for more than three
        /// cleaned dimensions; throws MessageException for Bool with two or three dimensions.
        /// </summary>
        public static ITag CreateTagForDataType(EthernetIpDataType dataType, int[] arrayDimensions)
        {
            // Trimming first means trailing zero entries do not count as dimensions, so {10, 0, 0}
            // produces a one-dimensional tag and {0, 0, 0} a scalar one.
            arrayDimensions = CleanArrayDimensions(arrayDimensions);

            ITag tag = null;
            if (arrayDimensions == null)
            {
                // Bool is read and written through an sbyte mapper here, not BoolPlcMapper, so
                // such tags reach the sbyte cases of the value methods below.
                tag = dataType switch
                {
                    EthernetIpDataType.Bool => new Tag<SintPlcMapper, sbyte>(),
                    EthernetIpDataType.Lint => new Tag<LintPlcMapper, long>(),
                    EthernetIpDataType.Dint => new Tag<DintPlcMapper, int>(),
                    EthernetIpDataType.Int => new Tag<IntPlcMapper, short>(),
                    EthernetIpDataType.Sint => new Tag<SintPlcMapper, sbyte>(),
                    EthernetIpDataType.Lreal => new Tag<LrealPlcMapper, double>(),
                    EthernetIpDataType.Real => new Tag<RealPlcMapper, float>(),
                    EthernetIpDataType.String => new Tag<StringPlcMapper, string>(),
                    EthernetIpDataType.String2 => new Tag<StringPlcMapper, string>(),
                    _ => null
                };
            }
            else if (arrayDimensions.Length == 1)
            {
                // One dimension selects a plain CLR array as the tag's value type, for example
                // int[] for Dint.
                tag = dataType switch
                {
                    EthernetIpDataType.Bool => new Tag<SintPlcMapper, sbyte[]>(),
                    EthernetIpDataType.Lint => new Tag<LintPlcMapper, long[]>(),
                    EthernetIpDataType.Dint => new Tag<DintPlcMapper, int[]>(),
                    EthernetIpDataType.Int => new Tag<IntPlcMapper, short[]>(),
                    EthernetIpDataType.Sint => new Tag<SintPlcMapper, sbyte[]>(),
                    EthernetIpDataType.Lreal => new Tag<LrealPlcMapper, double[]>(),
                    EthernetIpDataType.Real => new Tag<RealPlcMapper, float[]>(),
                    EthernetIpDataType.String => new Tag<StringPlcMapper, string[]>(),
                    EthernetIpDataType.String2 => new Tag<StringPlcMapper, string[]>(),
                    _ => null
                };
            }
            else if (arrayDimensions.Length == 2)
            {
                // Two dimensions use rectangular arrays such as int[,], which
                // GetJsonArrayFromMatrix later turns into rows of keyed objects.
                tag = dataType switch
                {
                    EthernetIpDataType.Bool => throw new MessageException(ResourcesHelper.GetValue("EthernetIpDataClient_BooleanTagsCanHaveAMaximumOfOneDimension")),
                    EthernetIpDataType.Lint => new Tag<LintPlcMapper, long[,]>(),
                    EthernetIpDataType.Dint => new Tag<DintPlcMapper, int[,]>(),
                    EthernetIpDataType.Int => new Tag<IntPlcMapper, short[,]>(),
                    EthernetIpDataType.Sint => new Tag<SintPlcMapper, sbyte[,]>(),
                    EthernetIpDataType.Lreal => new Tag<LrealPlcMapper, double[,]>(),
                    EthernetIpDataType.Real => new Tag<RealPlcMapper, float[,]>(),
                    EthernetIpDataType.String => new Tag<StringPlcMapper, string[,]>(),
                    EthernetIpDataType.String2 => new Tag<StringPlcMapper, string[,]>(),
                    _ => null
                };
            }
            else if (arrayDimensions.Length == 3)
            {
                tag = dataType switch
                {
                    EthernetIpDataType.Bool => throw new MessageException(ResourcesHelper.GetValue("EthernetIpDataClient_BooleanTagsCanHaveAMaximumOfOneDimension")),
                    EthernetIpDataType.Lint => new Tag<LintPlcMapper, long[,,]>(),
                    EthernetIpDataType.Dint => new Tag<DintPlcMapper, int[,,]>(),
                    EthernetIpDataType.Int => new Tag<IntPlcMapper, short[,,]>(),
                    EthernetIpDataType.Sint => new Tag<SintPlcMapper, sbyte[,,]>(),
                    EthernetIpDataType.Lreal => new Tag<LrealPlcMapper, double[,,]>(),
                    EthernetIpDataType.Real => new Tag<RealPlcMapper, float[,,]>(),
                    EthernetIpDataType.String => new Tag<StringPlcMapper, string[,,]>(),
                    EthernetIpDataType.String2 => new Tag<StringPlcMapper, string[,,]>(),
                    _ => null
                };
            }

            // ArrayDimensions receives the cleaned array, or null for scalars, so later calls to
            // CleanArrayDimensions on the tag see the same shape.
            if (tag != null)
            {
                tag.ArrayDimensions = arrayDimensions;
            }

            return tag;
        }

        /// <summary>
        /// Keeps the leading run of positive entries and stops at the first zero or negative one:
        /// {4, 3, 0, 7} gives {4, 3}, {0, 5} gives null, and null or an empty array gives null. The
        /// result is always a new array, never the input.
        /// </summary>
        private static int[] CleanArrayDimensions(int[] arrayDimensions)
        {
            var count = 0;
            if (arrayDimensions != null)
            {
                for (var i = 0; i < arrayDimensions.Length; i++)
                {
                    // Anything after a non-positive entry is ignored, even if it is positive.
                    if (arrayDimensions[i] <= 0)
                    {
                        break;
                    }
                    count = i + 1;
                }
            }
            // A count of zero marks a scalar, and callers test for null rather than for an empty
            // array.
            if (count == 0)
            {
                return null;
            }

            var newArrayDimensions = new int[count];
            for (var i = 0; i < count; i++)
            {
                newArrayDimensions[i] = arrayDimensions[i];
            }

            return newArrayDimensions;
        }

        /// <summary>
        /// Turns a numeric type code into the enum and falls back to Custom when the code has no
        /// matching member.
        /// </summary>
        public static EthernetIpDataType ConvertFromCipType(ushort type)
        {
            // The single code 8403 is mapped to Bool before any masking, so it never goes through
            // the enum lookup below.
            var isBoolType = type switch
            {
                8403 => true,
                _ => false
            };

            if (isBoolType)
            {
                return EthernetIpDataType.Bool;
            }

            // remove arrayflag if set
            var resultingType = type % 0x2000;

            // The code is checked against the enum's defined values, so an undefined number
            // returns Custom instead of being cast to an unnamed member.
            if (Enum.IsDefined(typeof(EthernetIpDataType), resultingType))
            {
                // Parsing the decimal string of a defined value yields the member with that
                // numeric value.
                if (Enum.TryParse(resultingType.ToString(), out EthernetIpDataType result))
                {
                    return result;
                }
            }

            return EthernetIpDataType.Custom;
        }

        /// <summary>
        /// Returns the first tag in list order whose name matches, or null when the list is null or
        /// nothing matches.
        /// </summary>
        public static ITag GetTagFromName(string name, List<ITag> tags)
        {
            if (tags == null)
            {
                return null;
            }
            // A tag matches if the part of its name after the first '.' equals the name (invariant
            // culture, case ignored), or if its full name does (current culture, case ignored).
            // With no '.', IndexOf gives -1, so the start is 0 and the length is the whole name:
            // "Speed" compares as "Speed", "Main.Speed" as "Speed", and "A.B.C" as "B.C". Tags
            // with a null Name never match.
            return tags.FirstOrDefault(t => (t.Name?.Substring(!string.IsNullOrEmpty(t.Name) ? t.Name.IndexOf('.') + 1 : 0, Math.Max((t.Name?.Length ?? 0) - (t.Name?.IndexOf('.') ?? 0) - 1, 0)).Equals(name, StringComparison.InvariantCultureIgnoreCase) ?? false) ||
                                            (t.Name?.Equals(name, StringComparison.CurrentCultureIgnoreCase) ?? false));
        }

        /// <summary>
        /// Scalars come back as a raw value, with numbers widened to double. Arrays come back as
        /// compact JSON text of the form {"_obdenix_datatype_":n,"_obdenix_value_":[...]}.
        /// </summary>
        public static object GetListValueFromTag(ITag tag)
        {
            // The tag must not be null. A tag counts as scalar when its dimensions clean down to
            // null, regardless of its generic value type.
            if (CleanArrayDimensions(tag.ArrayDimensions) == null)
            {
                // Scalar tags whose type has no case here, including ones built with a dimension
                // count of four or more, yield null.
                return tag switch
                {
                    Tag<BoolPlcMapper, bool> tb => tb.Value,
                    Tag<LintPlcMapper, long> ti64 => Convert.ToDouble(ti64.Value),
                    Tag<DintPlcMapper, int> ti32 => Convert.ToDouble(ti32.Value),
                    Tag<IntPlcMapper, short> ti16 => Convert.ToDouble(ti16.Value),
                    Tag<SintPlcMapper, sbyte> ti8 => Convert.ToDouble(ti8.Value),
                    Tag<LrealPlcMapper, double> tdouble => Convert.ToDouble(tdouble.Value),
                    Tag<RealPlcMapper, float> tfloat => Convert.ToDouble(tfloat.Value),
                    Tag<StringPlcMapper, string> tstring => tstring.Value,
                    _ => null
                };
            }
            var result = new JObject();
            // The JSON type marker is 2 for BoolPlcMapper tags, 1 for numeric tags and 0 for
            // everything else, which includes string arrays. Bool tags from CreateTagForDataType
            // use the sbyte mapper and so get 1.
            var dataType = tag switch
            {
                Tag<BoolPlcMapper, bool> => 2,
                Tag<BoolPlcMapper, bool[]> => 2,
                Tag<BoolPlcMapper, bool[,]> => 2,
                Tag<BoolPlcMapper, bool[,,]> => 2,
                Tag<SintPlcMapper, sbyte> => 1,
                Tag<IntPlcMapper, short> => 1,
                Tag<DintPlcMapper, int> => 1,
                Tag<LintPlcMapper, long> => 1,
                Tag<LrealPlcMapper, double> => 1,
                Tag<RealPlcMapper, float> => 1,
                Tag<SintPlcMapper, sbyte[]> => 1,
                Tag<IntPlcMapper, short[]> => 1,
                Tag<DintPlcMapper, int[]> => 1,
                Tag<LintPlcMapper, long[]> => 1,
                Tag<LrealPlcMapper, double[]> => 1,
                Tag<RealPlcMapper, float[]> => 1,
                Tag<SintPlcMapper, sbyte[,]> => 1,
                Tag<IntPlcMapper, short[,]> => 1,
                Tag<DintPlcMapper, int[,]> => 1,
                Tag<LintPlcMapper, long[,]> => 1,
                Tag<LrealPlcMapper, double[,]> => 1,
                Tag<RealPlcMapper, float[,]> => 1,
                Tag<SintPlcMapper, sbyte[,,]> => 1,
                Tag<IntPlcMapper, short[,,]> => 1,
                Tag<DintPlcMapper, int[,,]> => 1,
                Tag<LintPlcMapper, long[,,]> => 1,
                Tag<LrealPlcMapper, double[,,]> => 1,
                Tag<RealPlcMapper, float[,,]> => 1,
                _ => 0
            };
            result.Add("_obdenix_datatype_", dataType);

            // The value is read by reflection so one path can serve every generic Tag variant
            // without a case per array type.
            var valueProperty = tag.GetType().GetProperties().FirstOrDefault(p => p.Name.Equals("Value"));

            if (valueProperty != null)
            {
                // The cast yields null if the value is not a System.Array, and
                // GetJsonArrayFromMatrix then returns null.
                var valueSource = valueProperty.GetValue(tag) as System.Array;
                var jsonValueArray = GetJsonArrayFromMatrix(valueSource);
                result.Add("_obdenix_value_", jsonValueArray);
                // Formatting.None gives single-line JSON such as
                // {"_obdenix_datatype_":1,"_obdenix_value_":[1,2,3]}.
                return result.ToString(Formatting.None);
            }

            // Reached only when the tag type has no public property named Value.
            return null;
        }

        /// <summary>
        /// Returns the tag's value as stored, with no widening: scalars as their own CLR type and
        /// arrays as the same array the tag exposes. Unmatched tag types yield null.
        /// </summary>
        public static object GetOriginalValueFromTag(ITag tag)
        {
            return tag switch
            {
                Tag<BoolPlcMapper, bool> tb => tb.Value,
                Tag<LintPlcMapper, long> ti64 => ti64.Value,
                Tag<DintPlcMapper, int> ti32 => ti32.Value,
                Tag<IntPlcMapper, short> ti16 => ti16.Value,
                Tag<SintPlcMapper, sbyte> ti8 => ti8.Value,
                Tag<LrealPlcMapper, double> tdouble => tdouble.Value,
                Tag<RealPlcMapper, float> tfloat => tfloat.Value,
                Tag<StringPlcMapper, string> tstring => tstring.Value,
                Tag<BoolPlcMapper, bool[]> tb => tb.Value,
                Tag<LintPlcMapper, long[]> ti64 => ti64.Value,
                Tag<DintPlcMapper, int[]> ti32 => ti32.Value,
                Tag<IntPlcMapper, short[]> ti16 => ti16.Value,
                Tag<SintPlcMapper, sbyte[]> ti8 => ti8.Value,
                Tag<LrealPlcMapper, double[]> tdouble => tdouble.Value,
                Tag<RealPlcMapper, float[]> tfloat => tfloat.Value,
                Tag<StringPlcMapper, string[]> tstring => tstring.Value,
                Tag<BoolPlcMapper, bool[,]> tb => tb.Value,
                Tag<LintPlcMapper, long[,]> ti64 => ti64.Value,
                Tag<DintPlcMapper, int[,]> ti32 => ti32.Value,
                Tag<IntPlcMapper, short[,]> ti16 => ti16.Value,
                Tag<SintPlcMapper, sbyte[,]> ti8 => ti8.Value,
                Tag<LrealPlcMapper, double[,]> tdouble => tdouble.Value,
                Tag<RealPlcMapper, float[,]> tfloat => tfloat.Value,
                Tag<StringPlcMapper, string[,]> tstring => tstring.Value,
                Tag<BoolPlcMapper, bool[,,]> tb => tb.Value,
                Tag<LintPlcMapper, long[,,]> ti64 => ti64.Value,
                Tag<DintPlcMapper, int[,,]> ti32 => ti32.Value,
                Tag<IntPlcMapper, short[,,]> ti16 => ti16.Value,
                Tag<SintPlcMapper, sbyte[,,]> ti8 => ti8.Value,
                Tag<LrealPlcMapper, double[,,]> tdouble => tdouble.Value,
                Tag<RealPlcMapper, float[,,]> tfloat => tfloat.Value,
                Tag<StringPlcMapper, string[,,]> tstring => tstring.Value,
                _ => null
            };
        }

        /// <summary>
        /// Writes only scalar tags; every array tag type reaches the default case and throws
        /// InvalidOperationException. The Convert calls throw FormatException for unparsable
        /// strings and OverflowException for out-of-range numbers.
        /// </summary>
        public static void SetTagValue(ITag tag, object value)
        {
            switch (tag)
            {
                case Tag<BoolPlcMapper, bool> tb:
                    tb.Value = Convert.ToBoolean(value);
                    break;
                // Convert.ToInt64 and the other integer conversions round fractional input to the
                // nearest even integer, so 2.5 becomes 2 and 3.5 becomes 4.
                case Tag<LintPlcMapper, long> ti64:
                    ti64.Value = Convert.ToInt64(value);
                    break;
                case Tag<DintPlcMapper, int> ti32:
                    ti32.Value = Convert.ToInt32(value);
                    break;
                case Tag<IntPlcMapper, short> ti16:
                    ti16.Value = Convert.ToInt16(value);
                    break;
                case Tag<SintPlcMapper, sbyte> ti8:
                    // Bool tags are built on this sbyte mapper, so the words "true" and "false" in
                    // any letter case become true and false, which convert to 1 and 0. Without
                    // this, Convert.ToSByte("true") would throw FormatException. Other strings are
                    // parsed as numbers.
                    if (value is string stringValue)
                    {
                        if (stringValue.Equals("true", StringComparison.InvariantCultureIgnoreCase))
                        {
                            value = true;
                        }
                        else if (stringValue.Equals("false", StringComparison.InvariantCultureIgnoreCase))
                        {
                            value = false;
                        }
                    }
                    // A value outside -128 to 127, such as 200, throws OverflowException.
                    ti8.Value = Convert.ToSByte(value);
                    break;
                case Tag<LrealPlcMapper, double> tdouble:
                    tdouble.Value = Convert.ToDouble(value);
                    break;
                case Tag<RealPlcMapper, float> tfloat:
                    tfloat.Value = Convert.ToSingle(value);
                    break;
                // Any object is stored through its ToString text, so a number 5 becomes "5".
                case Tag<StringPlcMapper, string> tstring:
                    tstring.Value = value.ToString();
                    break;
                default:
                    throw new InvalidOperationException("Tag datatype not supported.");
            }
        }

        /// <summary>
        /// Builds a new list of six PlcType values on each call, so a caller can change its copy
        /// without affecting any other caller.
        /// </summary>
        public static List<PlcType> GetRockwellPlcTypes()
        {
            return new List<PlcType>
            {
                PlcType.ControlLogix,
                PlcType.LogixPccc,
                PlcType.Micro800,
                PlcType.MicroLogix,
                PlcType.Plc5,
                PlcType.Slc500
            };
        }

        /// <summary>
        /// Turns a rank 1 to 3 array into nested JSON; a null input gives null and an empty first
        /// dimension gives an empty JArray.
        /// </summary>
        private static JArray GetJsonArrayFromMatrix(System.Array matrix)
        {
            if (matrix == null)
            {
                return null;
            }

            var resultArray = new JArray();

            // value matrix is created depending on amount of dimensions, arrays are populated on other levels depending on dimensions
            for (var i = 0; i < matrix.GetLength(0); i++)
            {
                // A rank-1 array becomes a flat list: {7, 8} gives [7, 8].
                if (matrix.Rank == 1)
                {
                    resultArray.Add(matrix.GetValue(i));
                }
                else
                {
                    // For ranks above one, each first-index element becomes an object whose keys
                    // are the second index as text.
                    var arrayObjectLevel2 = new JObject();
                    for (var j = 0; j < matrix.GetLength(1); j++)
                    {
                        if (matrix.Rank == 2)
                        {
                            // A rank-2 int[2,2] {{1,2},{3,4}} gives [{"0":1,"1":2},{"0":3,"1":4}].
                            arrayObjectLevel2.Add($"{j}", JToken.FromObject(matrix.GetValue(i, j)));
                        }
                        else
                        {
                            // For rank 3, the second-index key holds a further object whose keys
                            // join the second and third indices.
                            var arrayObjectLevel3 = new JObject();
                            for (var k = 0; k < matrix.GetLength(2); k++)
                            {
                                if (matrix.Rank == 3)
                                {
                                    // Keys repeat the second index, so int[1,2,2] gives
                                    // [{"0":{"0_0":a,"0_1":b},"1":{"1_0":c,"1_1":d}}].
                                    arrayObjectLevel3.Add($"{j}_{k}", JToken.FromObject(matrix.GetValue(i, j, k)));
                                }
                                else
                                {
                                    throw new Exception("Matrix Rank must not exceed three.");
                                }
                            }
                            arrayObjectLevel2.Add($"{j}", arrayObjectLevel3);
                        }
                    }
                    resultArray.Add(arrayObjectLevel2);
                }
            }

            return resultArray;
        }
    }
}
