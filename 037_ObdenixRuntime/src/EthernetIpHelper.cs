using libplctag;
using libplctag.DataTypes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Obdenix.Runtime
{
    public static class EthernetIpHelper
    {
        /// <summary>
        /// Create a specific libplictag.ITag for the specific PCL data type.
        /// </summary>
        /// <param name="dataType">The data type of the PCL tag.</param>
        /// <param name="arrayDimensions">The array dimensions of the PCL tag.</param>
        /// <returns>The libplctag.ITag for the specific PCL data type.</returns>
        public static ITag CreateTagForDataType(EthernetIpDataType dataType, int[] arrayDimensions)
        {
            // clean the array dimensions
            arrayDimensions = CleanArrayDimensions(arrayDimensions);
            ITag result = null;

            // Dimensions are cleaned first, so a {5, 0, 0} request builds a one-dimensional tag
            // with ArrayDimensions {5}.
            if (arrayDimensions == null) // not an array
            {
                result = dataType switch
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
                    _ => null,
                };
            }
            else if (arrayDimensions.Length == 1) // one dimensional array
            {
                result = dataType switch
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
                    _ => null,
                };
            }
            else if (arrayDimensions.Length == 2) // two dimensional array / matrix
            {
                result = dataType switch
                {
                    EthernetIpDataType.Bool => throw new Exception("Boolen tags can have a maximum of one dimension"),
                    EthernetIpDataType.Lint => new Tag<LintPlcMapper, long[,]>(),
                    EthernetIpDataType.Dint => new Tag<DintPlcMapper, int[,]>(),
                    EthernetIpDataType.Int => new Tag<IntPlcMapper, short[,]>(),
                    EthernetIpDataType.Sint => new Tag<SintPlcMapper, sbyte[,]>(),
                    EthernetIpDataType.Lreal => new Tag<LrealPlcMapper, double[,]>(),
                    EthernetIpDataType.Real => new Tag<RealPlcMapper, float[,]>(),
                    EthernetIpDataType.String => new Tag<StringPlcMapper, string[,]>(),
                    EthernetIpDataType.String2 => new Tag<StringPlcMapper, string[,]>(),
                    _ => null,
                };
            }
            else if (arrayDimensions.Length == 3) // three dimensional array / matrix
            {
                result = dataType switch
                {
                    EthernetIpDataType.Bool => throw new Exception("Boolen tags can have a maximum of one dimension"),
                    EthernetIpDataType.Lint => new Tag<LintPlcMapper, long[,,]>(),
                    EthernetIpDataType.Dint => new Tag<DintPlcMapper, int[,,]>(),
                    EthernetIpDataType.Int => new Tag<IntPlcMapper, short[,,]>(),
                    EthernetIpDataType.Sint => new Tag<SintPlcMapper, sbyte[,,]>(),
                    EthernetIpDataType.Lreal => new Tag<LrealPlcMapper, double[,,]>(),
                    EthernetIpDataType.Real => new Tag<RealPlcMapper, float[,,]>(),
                    EthernetIpDataType.String => new Tag<StringPlcMapper, string[,,]>(),
                    EthernetIpDataType.String2 => new Tag<StringPlcMapper, string[,,]>(),
                    _ => null,
                };
            }

            // Scalar tags keep a null ArrayDimensions, and unsupported types return null without
            // dimensions, so callers must check the result for null.
            if (result != null) { result.ArrayDimensions = arrayDimensions; } // add the array dimensions if its not null

            return result;
        }

        /// <summary>
        /// Clean the array dimensions (remove any 0 values from a 3 dimensional array)
        /// </summary>
        /// <param name="arrayDimensions">The original array dimensions</param>
        /// <returns>The cleaned array dimensions</returns>
        private static int[] CleanArrayDimensions(int[] arrayDimensions)
        {
            int dimensions = 0;
            if (arrayDimensions != null)
            {
                // Counting stops at the first zero or negative entry, so later values are ignored
                // even if positive; {4, 0, 2} gives {4}, and {3, 5, 0} gives {3, 5}.
                for (int i = 0; i < arrayDimensions.Length; i++) // find amount of dimensions
                {
                    if (arrayDimensions[i] <= 0) { break; }
                    dimensions = i + 1;
                }
            }

            // A null array, an empty array or a leading zero all mean "not an array", which
            // callers test by checking for null.
            if (dimensions == 0)
            {
                return null;
            }

            var cleanValues = new int[dimensions]; // clean values
            for (int i = 0; i < dimensions; i++) { cleanValues[i] = arrayDimensions[i]; } // copy clean values
            return cleanValues;
        }

        /// <summary>
        /// Converts the CIP data types to the EthernetIP data type
        /// </summary>
        /// <param name="type">The CIP data type</param>
        /// <returns>The EthernetIP data type</returns>
        public static EthernetIpDataType ConvertFromCipType(ushort type)
        {
            if (type == 8403) { return EthernetIpDataType.Bool; } // short int array element in a bool tag

            // Any type whose remainder is not an enum value falls back to Custom, so an unknown or
            // structured type code never throws here.
            int normalType = type % 8192; // remove the Tag.CIP_TYPE_IS_SIZED_BOOL flag if set
            if (Enum.IsDefined(typeof(EthernetIpDataType), normalType) && Enum.TryParse(normalType.ToString(), out EthernetIpDataType pclType))
            {
                return pclType;
            }

            return EthernetIpDataType.Custom;
        }


        /// <summary>
        /// Return the tag with the given name from the tag list.
        /// </summary>
        /// <param name="name">The name of the tag</param>
        /// <param name="tags">The tag list</param>
        /// <returns></returns>
        public static ITag GetTagFromName(string name, List<ITag> tags)
        {
            if (tags == null) { return null; }

            // A name with a dot is compared by everything after its first dot, so
            // "Program:Main.Speed" matches "Speed". Without a dot, IndexOf gives -1, so the start
            // is 0 and the length is the full name, making this a whole-name match. The first
            // match in list order wins when two program tags share a suffix.
            return tags.FirstOrDefault(t =>
                (t.Name?.Substring(string.IsNullOrEmpty(t.Name) ? 0 : t.Name.IndexOf('.') + 1, Math.Max((t.Name?.Length ?? 0) - (t.Name?.IndexOf('.') ?? 0) - 1, 0)).Equals(name, StringComparison.InvariantCultureIgnoreCase) ?? false) || // program tag match
                (t.Name?.Equals(name, StringComparison.CurrentCultureIgnoreCase) ?? false)); // controller tag match
        }


        /// <summary>
        /// Get the value of the tag. If the ArrayDimensions are set, the value will be returned as a matrix.
        /// </summary>
        /// <param name="tag">The tag to get the value from.</param>
        /// <returns>The value of the tag</returns>
        public static object GetListValueFromTag(ITag tag)
        {
            // This uses the same cleaning as tag creation, so a tag whose first dimension is zero
            // is read as a scalar.
            var dimensions = CleanArrayDimensions(tag.ArrayDimensions);

            // not an array
            if (dimensions == null)
            {
                // Numeric scalars are all widened to double, so callers get one numeric type; long
                // values above 2^53 can lose precision.
                return tag switch
                {
                    Tag<BoolPlcMapper, bool> boolTag => boolTag.Value,
                    Tag<LintPlcMapper, long> lintTag => Convert.ToDouble(lintTag.Value),
                    Tag<DintPlcMapper, int> dintTag => Convert.ToDouble(dintTag.Value),
                    Tag<IntPlcMapper, short> intTag => Convert.ToDouble(intTag.Value),
                    Tag<SintPlcMapper, sbyte> sintTag => Convert.ToDouble(sintTag.Value),
                    Tag<LrealPlcMapper, double> lrealTag => Convert.ToDouble(lrealTag.Value),
                    Tag<RealPlcMapper, float> realTag => Convert.ToDouble(realTag.Value),
                    Tag<StringPlcMapper, string> stringTag => stringTag.Value,
                    _ => null,
                };
            }

            // is an array

            var rootObject = new JObject(); // matrix objects need to be wrapped inside of an object

            // get the Value property from the tag
            var tagProperty = tag.GetType().GetProperties().FirstOrDefault(p => { return p.Name.Equals("Value"); });
            if (tagProperty != null)
            {
                var matrix = GetJsonArrayFromMatrix(tagProperty.GetValue(tag) as Array); // get the value of the tag as a matrix with the specific dimensions
                rootObject.Add("_obdenix_value_", matrix); // add the json array to the root object

                // return the JSON string
                return rootObject.ToString(Formatting.None);
            }

            // Null is returned when the tag exposes no Value property.
            return null;
        }

        /// <summary>
        /// Get the original data type value of the tag. Comparable to the GetListValueFromTag() method, but using the real data type.
        /// </summary>
        /// <param name="tag">The tag to get the value from.</param>
        /// <returns>The value of the tag</returns>
        public static object GetOriginalValueFromTag(ITag tag)
        {
            // Unlike GetListValueFromTag, values keep their native .NET type and array shape, and
            // ArrayDimensions are not consulted; tag types not listed here give null.
            return tag switch
            {
                Tag<BoolPlcMapper, bool> boolTag => boolTag.Value,
                Tag<LintPlcMapper, long> lintTag => lintTag.Value,
                Tag<DintPlcMapper, int> dintTag => dintTag.Value,
                Tag<IntPlcMapper, short> intTag => intTag.Value,
                Tag<SintPlcMapper, sbyte> sintTag => sintTag.Value,
                Tag<LrealPlcMapper, double> lrealTag => lrealTag.Value,
                Tag<RealPlcMapper, float> realTag => realTag.Value,
                Tag<StringPlcMapper, string> stringTag => stringTag.Value,
                Tag<BoolPlcMapper, bool[]> boolArrTag => boolArrTag.Value,
                Tag<LintPlcMapper, long[]> lintArrTag => lintArrTag.Value,
                Tag<DintPlcMapper, int[]> dintArrTag => dintArrTag.Value,
                Tag<IntPlcMapper, short[]> intArrTag => intArrTag.Value,
                Tag<SintPlcMapper, sbyte[]> sintArrTag => sintArrTag.Value,
                Tag<LrealPlcMapper, double[]> lrealArrTag => lrealArrTag.Value,
                Tag<RealPlcMapper, float[]> realArrTag => realArrTag.Value,
                Tag<StringPlcMapper, string[]> stringArrTag => stringArrTag.Value,
                Tag<BoolPlcMapper, bool[,]> boolMatrixTag => boolMatrixTag.Value,
                Tag<LintPlcMapper, long[,]> lintMatrixTag => lintMatrixTag.Value,
                Tag<DintPlcMapper, int[,]> dintMatrixTag => dintMatrixTag.Value,
                Tag<IntPlcMapper, short[,]> intMatrixTag => intMatrixTag.Value,
                Tag<SintPlcMapper, sbyte[,]> sintMatrixTag => sintMatrixTag.Value,
                Tag<LrealPlcMapper, double[,]> lrealMatrixTag => lrealMatrixTag.Value,
                Tag<RealPlcMapper, float[,]> realMatrixTag => realMatrixTag.Value,
                Tag<StringPlcMapper, string[,]> stringMatrixTag => stringMatrixTag.Value,
                Tag<BoolPlcMapper, bool[,,]> boolMatrix3dTag => boolMatrix3dTag.Value,
                Tag<LintPlcMapper, long[,,]> lintMatrix3dTag => lintMatrix3dTag.Value,
                Tag<DintPlcMapper, int[,,]> dintMatrix3dTag => dintMatrix3dTag.Value,
                Tag<IntPlcMapper, short[,,]> intMatrix3dTag => intMatrix3dTag.Value,
                Tag<SintPlcMapper, sbyte[,,]> sintMatrix3dTag => sintMatrix3dTag.Value,
                Tag<LrealPlcMapper, double[,,]> lrealMatrix3dTag => lrealMatrix3dTag.Value,
                Tag<RealPlcMapper, float[,,]> realMatrix3dTag => realMatrix3dTag.Value,
                Tag<StringPlcMapper, string[,,]> stringMatrix3dTag => stringMatrix3dTag.Value,
                _ => null,
            };
        }

        /// <summary>
        /// Set the value for the EthernetIP tag.
        /// </summary>
        /// <param name="tag">The tag to set the value for.</param>
        /// <param name="value">The value to set.</param>
        public static void SetTagValue(ITag tag, object value)
        {
            // Only scalar tags can be written; array tags fall to the default branch and throw.
            switch (tag)
            {
                case Tag<BoolPlcMapper, bool> boolTag:
                    boolTag.Value = Convert.ToBoolean(value);
                    break;
                case Tag<LintPlcMapper, long> lintTag:
                    lintTag.Value = Convert.ToInt64(value);
                    break;
                case Tag<DintPlcMapper, int> dintTag:
                    dintTag.Value = Convert.ToInt32(value);
                    break;
                case Tag<IntPlcMapper, short> intTag:
                    intTag.Value = Convert.ToInt16(value);
                    break;
                case Tag<SintPlcMapper, sbyte> sintTag:
                    // Text values "true" and "false" in any case become booleans first, because
                    // Convert.ToSByte cannot parse those strings but does convert a bool to 1 or
                    // 0.
                    if (value is string stringValue) // convert timer and counter values
                    {
                        if (stringValue.Equals("true", StringComparison.InvariantCultureIgnoreCase)) { value = true; }
                        else if (stringValue.Equals("false", StringComparison.InvariantCultureIgnoreCase)) { value = false; }
                    }
                    // Values outside -128..127 make Convert throw an OverflowException, and so do
                    // out-of-range values for the other integer casts.
                    sintTag.Value = Convert.ToSByte(value);
                    break;
                case Tag<LrealPlcMapper, double> lrealTag:
                    lrealTag.Value = Convert.ToDouble(value);
                    break;
                case Tag<RealPlcMapper, float> realTag:
                    realTag.Value = Convert.ToSingle(value);
                    break;
                case Tag<StringPlcMapper, string> stringTag:
                    // A null value throws here, while the Convert calls above turn null into zero
                    // or false.
                    stringTag.Value = value.ToString();
                    break;
                default:
                    throw new InvalidOperationException("Tag datatype not supported.");
            }
        }

        /// <summary>
        /// Get a list of all Rockwell PLC types (ControlLogix, Logix PCCC, Micro800, MicroLogix, PLC-5, SLC 500)
        /// </summary>
        /// <returns></returns>
        public static List<PlcType> GetRockwellPlcTypes()
        {
            // The list is built fresh on each call, so callers may change it without affecting
            // later calls.
            return new List<PlcType>() { PlcType.ControlLogix, PlcType.LogixPccc, PlcType.Micro800, PlcType.MicroLogix, PlcType.Plc5, PlcType.Slc500 };
        }


        /// <summary>
        /// Convert the given multidimensional .NET array into a JSON array object.
        /// </summary>
        /// <param name="matrix">The multidimensional .NET array</param>
        /// <returns>The JSON array object</returns>
        private static JArray GetJsonArrayFromMatrix(Array matrix)
        {
            // A null or non-array value yields null, which is then stored under the wrapper key.
            if (matrix == null) { return null; }
            var array = new JArray();

            // Rank 1 gives a flat array such as [1, 2, 3]. Rank 2 gives one object per row keyed
            // by column index: a 2x2 matrix becomes [{"0":a,"1":b},{"0":c,"1":d}].
            for (int i = 0; i < matrix.GetLength(0); i++) // first dimension
            {
                if (matrix.Rank == 1)
                {
                    array.Add(matrix.GetValue(i));
                    continue;
                }

                var rowObject = new JObject();

                for (int j = 0; j < matrix.GetLength(1); j++) // second dimension
                {
                    if (matrix.Rank == 2)
                    {
                        rowObject.Add($"{j}", JToken.FromObject(matrix.GetValue(i, j)));
                        continue;
                    }

                    // For rank 3, each row holds an object for each j, keyed "j_k"; the entry for
                    // i=0, j=1 of a 2x2x2 array is {"1_0":..,"1_1":..} under the key "1".
                    var entryObject = new JObject();

                    for (int k = 0; k < matrix.GetLength(2); k++) // third dimension
                    {
                        if (matrix.Rank == 3)
                        {
                            entryObject.Add($"{j}_{k}", JToken.FromObject(matrix.GetValue(i, j, k)));
                            continue;
                        }

                        throw new Exception("Matrix Rank must not exceed three.");
                    }

                    rowObject.Add($"{j}", entryObject);
                }

                array.Add(rowObject);
            }

            return array;
        }
    }
}
