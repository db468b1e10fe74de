/*
 * Reads the selected variables of one TwinCAT PLC program over ADS into a one-row DataTable for
 * preview. CreateDataTableColumns first maps each variable's data-type category and PLC type name
 * to a column type. GetDataAsync then connects, reads each selected variable into its column, and
 * turns array values into a JSON string through GetJsonArrayFromMatrix4. The router is stopped on
 * every exit path, success or failure.
 */
using Newtonsoft.Json.Linq;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.DataModels;
using System;
using System.Data;
using System.Threading.Tasks;
using TwinCAT.Ads;

namespace Obdenix.Designer.Helpers;

internal static class BeckhoffDataHelper
{
    #region Methods

    public static async Task<DataTable> GetDataAsync(BeckhoffConnectionInfo connection, BeckhoffProgramInfo selectedProgram)
    {
        var queryResult = new DataTable("RESULT");
        AdsClient plcClient = new AdsClient();
        try
        {
            // Get Colums for datatable
            queryResult.Columns.AddRange(CreateDataTableColumns(selectedProgram.BeckhoffVariableInfoCollection));

            // Get data row
            var row = queryResult.NewRow();
            // Get plc client
            plcClient = connection.ConnectToPlc().Result;
            // Only selected variables are read; unselected ones get no column, so skipping them
            // keeps SetField from targeting a missing column.
            foreach (var variable in selectedProgram.BeckhoffVariableInfoCollection)
            {
                if (variable.IsSelected)
                {
                    // Get variable
                    object value = connection.GetValueOfVariableAsync(plcClient, variable).Result;

                    // Arrays become compact JSON,
                    // {"_obdenix_datatype_":n,"_obdenix_value_":[...]}. The datatype code comes
                    // from the array's PLC type name through GetPrimitiveType.
                    if (variable.DataTypeCategory is TwinCAT.TypeSystem.DataTypeCategory.Array)
                    {
                        // An array-category variable whose value isn't a .NET Array falls through
                        // and is stored unchanged.
                        if (value is Array valueArray)
                        {
                            // The datatype code follows GetListElementColumnInfoDataType: a BOOL
                            // name gives Boolean, a numeric name such as DINT gives Number, and
                            // any other name gives String.
                            var json = new JObject
                            {
                                { "_obdenix_datatype_", (int)GetListElementColumnInfoDataType(GetPrimitiveType(variable.DataTypeName)) },
                                { "_obdenix_value_", GetJsonArrayFromMatrix4(valueArray) },
                            }.ToString(Newtonsoft.Json.Formatting.None);
                            row.SetField(variable.Name, json);
                            continue;
                        }
                    }

                    row.SetField(variable.Name, value);
                }
            }

            queryResult.Rows.Add(row);
            return queryResult;
        }
        catch (Exception)
        {
            queryResult.Dispose();
            plcClient.Dispose();

            throw;
        }
        finally
        {
            queryResult.Dispose();
            plcClient.Dispose();
            connection.StopRouter();
        }
    }

    /// <summary>
    /// The array is sized to all variables and indexed by position, so an unselected variable
    /// leaves a null slot rather than shifting later columns. Struct, array, string and unknown
    /// categories become string columns, with arrays holding the JSON text. Enums become double,
    /// and primitives use GetPrimitiveType.
    /// </summary>
    private static DataColumn[] CreateDataTableColumns(BeckhoffVariableInfoCollection variables)
    {
        DataColumn[] tableColumns = new DataColumn[variables.Count];

        for (int i = 0; i < variables.Count; i++)
        {
            if (variables[i].IsSelected)
            {
                if (variables[i].DataTypeCategory is TwinCAT.TypeSystem.DataTypeCategory.Struct)
                {
                    tableColumns[i] = new DataColumn(variables[i].Name, typeof(string));
                }
                else if (variables[i].DataTypeCategory is TwinCAT.TypeSystem.DataTypeCategory.Array)
                {
                    tableColumns[i] = new DataColumn(variables[i].Name, typeof(string));
                }
                else if (variables[i].DataTypeCategory is TwinCAT.TypeSystem.DataTypeCategory.String)
                {
                    tableColumns[i] = new DataColumn(variables[i].Name, typeof(string));
                }
                else if (variables[i].DataTypeCategory is TwinCAT.TypeSystem.DataTypeCategory.Primitive)
                {
                    tableColumns[i] = new DataColumn(variables[i].Name, GetPrimitiveType(variables[i].DataTypeName));
                }
                else if (variables[i].DataTypeCategory is TwinCAT.TypeSystem.DataTypeCategory.Enum)
                {
                    tableColumns[i] = new DataColumn(variables[i].Name, typeof(double));
                }
                else
                {
                    tableColumns[i] = new DataColumn(variables[i].Name, typeof(string));
                }
            }
        }

        return tableColumns;
    }

    /// <summary>
    /// BOOL maps to bool and the listed integer and real names map to double. Date/time names and
    /// any unlisted name, for example LINT, fall back to string.
    /// </summary>
    private static Type GetPrimitiveType(string type)
    {
        switch (type)
        {
            case "BOOL":
                return typeof(bool);
            case "BYTE":
            case "WORD":
            case "SINT":
            case "DINT":
            case "UINT":
            case "REAL":
            case "DWORD":
            case "USINT":
            case "UDINT":
            case "LREAL":
            case "INT":
                return typeof(double);
            case "DATE":
            case "TIME":
            case "TIME_OF_DAY":
            case "DATE_AND_TIME":
                return typeof(string);
            default:
                return typeof(string);
        }
    }

    /// <summary>
    /// Anything other than bool or double, including null, maps to String.
    /// </summary>
    private static ListElementColumnInfoDataType GetListElementColumnInfoDataType(Type type)
    {
        if (type == typeof(bool))
        {
            return ListElementColumnInfoDataType.Boolean;
        }
        else if (type == typeof(double))
        {
            return ListElementColumnInfoDataType.Number;
        }
        else if (type == typeof(string))
        {
            return ListElementColumnInfoDataType.String;
        }
        else
        {
            return ListElementColumnInfoDataType.String;
        }
    }

    /// <summary>
    /// Dimension 0 always becomes the outer JSON array, and deeper dimensions become nested objects
    /// keyed by joined indices. For an int[2,3] the result is [{"0":a,"1":b,"2":c},{...}]. For rank
    /// 3 each outer element is {"j":{"j_k":v}}, and rank 4 adds one more level keyed "j_k_l". Rank
    /// 1 gives a flat array of values.
    /// </summary>
    private static JArray GetJsonArrayFromMatrix4(Array matrix)
    {
        if (matrix is null)
        {
            return null;
        }

        var resultArray = new JArray();
        // An empty first dimension returns an empty JArray.
        for (int i = 0; i < matrix.GetLength(0); i++)
        {
            if (matrix.Rank == 1)
            {
                resultArray.Add(matrix.GetValue(i));
            }
            else
            {
                var jObjectSecondDimension = new JObject();
                for (int j = 0; j < matrix.GetLength(1); j++)
                {
                    if (matrix.Rank == 2)
                    {
                        jObjectSecondDimension.Add($"{j}", JToken.FromObject(matrix.GetValue(i, j)));
                    }
                    else
                    {
                        var jObjectThirdDimension = new JObject();
                        for (int k = 0; k < matrix.GetLength(2); k++)
                        {
                            if (matrix.Rank == 3)
                            {
                                jObjectThirdDimension.Add($"{j}_{k}", JToken.FromObject(matrix.GetValue(i, j, k)));
                            }
                            else
                            {
                                var jObjectFourthDimension = new JObject();
                                for (int l = 0; l < matrix.GetLength(3); l++)
                                {
                                    if (matrix.Rank == 4)
                                    {
                                        jObjectFourthDimension.Add($"{j}_{k}_{l}", JToken.FromObject(matrix.GetValue(i, j, k, l)));
                                    }
                                    else
                                    {
                                        // A rank above four throws only once the innermost loop is
                                        // reached, so such an array with a zero-length dimension
                                        // among its first four returns without the exception.
                                        throw new Exception("Matrix Rank must not exceed four.");
                                    }
                                }
                                jObjectThirdDimension.Add($"{j}_{k}", jObjectFourthDimension);
                            }
                        }
                        jObjectSecondDimension.Add($"{j}", jObjectThirdDimension);
                    }
                }
                resultArray.Add(jObjectSecondDimension);
            }
        }
        return resultArray;
    }

    #endregion Methods
}
