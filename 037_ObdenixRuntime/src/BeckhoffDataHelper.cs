/*
 * Reads the selected variables of one Beckhoff program from a PLC over ADS into a single
 * ObjectElement, and each value becomes a property made by the list column of the same name. Array
 * values are serialized by GetJsonArrayFromMatrix4 into JSON, tagged with a data type worked out
 * by GetPrimitiveType and GetListElementColumnDataType. The ADS client is disposed and the router
 * stopped when the read ends, whether it succeeds or throws.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using TwinCAT.Ads;
using TwinCAT.Ads.TcpRouter;
using TwinCAT.TypeSystem;
using AdsClient=TwinCAT.Ads.AdsClient;
using AdsErrorCode=TwinCAT.Ads.AdsErrorCode;
using Newtonsoft.Json.Linq;
using Obdenix.Runtime.ConnectionManager;

namespace Obdenix.Runtime;

public static class BeckhoffDataHelper
{
	#region public methods

	/// <summary>
	/// The result always holds exactly one ObjectElement, so all variables form one row. Unselected
	/// variables are never read, and a selected one gets a property only when a column with exactly
	/// its name exists.
	/// </summary>
	public static async Task<ObjectElementCollection> GetDataAsync(BeckhoffConnection connection, BeckhoffProgram selectedProgram, ListElementColumnCollection columns)
	{
		ObjectElementCollection oec = new ObjectElementCollection();

		// Created up front so that catch and finally have a client to dispose when ConnectToPlc
		// fails; on success it is replaced by the connected client.
		var oClient = new AdsClient();

		try
		{
			ObjectElement oe = new ObjectElement();

			oClient = connection.ConnectToPlc().Result;

			foreach (BeckhoffVariable variable in selectedProgram.BeckhoffVariableCollection)
			{
				if (variable.IsSelected)
				{
					object? value = connection.GetValueOfVariableAsync(oClient, variable).Result;

					// Only array variables whose value really is an Array take the JSON path; any
					// other value falls through to the plain property below.
					if (variable.DataTypeCategory == DataTypeCategory.Array)
					{
                        if (value is Array array)
						{
                            // The tag comes from the whole DataTypeName, so it is String unless
                            // that name equals a keyword in GetPrimitiveType. Example: a rank-1
                            // value {1,2} becomes
                            // {"_obdenix_datatype_":n,"_obdenix_value_":[1,2]}, with n the integer
                            // of the chosen ListElementColumnDataType.
                            string json = new JObject
                            {
                                {"_obdenix_datatype_", (int)GetListElementColumnDataType(GetPrimitiveType(variable.DataTypeName))},
                                {"_obdenix_value_", GetJsonArrayFromMatrix4(array)}
                            }.ToString(Newtonsoft.Json.Formatting.None);

                            if (!columns.Any(x => x.Name == variable.Name))
                            {
                                continue;
                            }

                            if (!string.IsNullOrEmpty(json))
                            {
                                oe.Add(columns.First(x=>x.Name==variable.Name).CreateProperty(json));
                            }
                            else
                            {
                                oe.Add(columns.First(x => x.Name == variable.Name).CreateProperty(string.Empty));
                            }

                            // Skips the scalar branch so the array is not added a second time as a
                            // raw value.
                            continue;
						}
					}

					if (columns.Any(x => x.Name == variable.Name))
					{
						if (value != null)
						{
							oe.Add(columns.First(x => x.Name == variable.Name).CreateProperty(value));
						}
						else
						{
							oe.Add(columns.First(x => x.Name == variable.Name).CreateProperty(null));
						}
					}
				}
			}
			// Added even when nothing matched, so the caller then gets one empty element rather
			// than an empty collection.
			oec.Add(oe);

			return oec;
		}
		catch (Exception)
		{
			oClient.Dispose();
			throw;
		}
		finally
		{
			oClient.Dispose();
			connection.StopRouter();
		}
	}

	#endregion

	#region private methods

	/// <summary>
	/// Gives a DataColumn only to selected variables, at their own index, so slots of unselected
	/// ones stay null. Primitives are typed through GetPrimitiveType and enums as double; structs,
	/// arrays, strings and anything else become string.
	/// </summary>
	private static DataColumn[] CreateDataTableColumns(BeckhoffVariableCollection variables)
	{
		DataColumn[] columns = new DataColumn[variables.Count];

		for (int i = 0; i < variables.Count; i++)
		{
			if (variables[i].IsSelected)
			{
				if (variables[i].DataTypeCategory == DataTypeCategory.Struct)
				{
					columns[i] = new DataColumn(variables[i].Name, typeof(string));
				}
				else if (variables[i].DataTypeCategory == DataTypeCategory.Array)
				{
					columns[i] = new DataColumn(variables[i].Name, typeof(string));
				}
				else if (variables[i].DataTypeCategory == DataTypeCategory.String)
				{
					columns[i] = new DataColumn(variables[i].Name, typeof(string));
				}
				else if (variables[i].DataTypeCategory == DataTypeCategory.Primitive)
				{
					columns[i] = new DataColumn(variables[i].Name, GetPrimitiveType(variables[i].DataTypeName));
				}
				else if (variables[i].DataTypeCategory == DataTypeCategory.Enum)
				{
					columns[i] = new DataColumn(variables[i].Name, typeof(double));
				}
				else
				{
					columns[i] = new DataColumn(variables[i].Name, typeof(string));
				}
			}
		}

		return columns;

	}

	/// <summary>
	/// Exact, case-sensitive keyword match: BOOL maps to bool and the listed integer and real types
	/// map to double. Everything else, the date and time types included, maps to string.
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
			default:
				return typeof(string);
		}
	}

	private static ListElementColumnDataType GetListElementColumnDataType(Type type)
	{
        if (type == typeof(bool))
        {
            return ListElementColumnDataType.Boolean;
        }
        else if (type == typeof(double))
        {
            return ListElementColumnDataType.Number;
        }
        else if (type == typeof(string))
        {
            return ListElementColumnDataType.String;
        }
        
        return ListElementColumnDataType.String;
    }

    /// <summary>
    /// The top level is a JArray with one entry per index of the first dimension; deeper dimensions
    /// become nested objects keyed by the remaining indexes joined with underscores. Example:
    /// int[2,2] {{1,2},{3,4}} gives [{"0":1,"1":2},{"0":3,"1":4}]; in a rank-4 array, element
    /// [0,1,2,3] sits under "1", then "1_2", then "1_2_3".
    /// </summary>
    private static JArray? GetJsonArrayFromMatrix4(Array matrix)
    {
        if (matrix == null)
        {
            return null;
        }

        var json = new JArray();

        // The rank switch is inside this loop, so an array with an empty first dimension returns
        // [] whatever its rank.
        for (int i = 0; i < matrix.GetLength(0); i++)
        {
            switch (matrix.Rank)
            {
                case 1:
                    {
                        json.Add(matrix.GetValue(i));
                        break;
                    }
                case 2:
                    {
                        JObject rowObject = new JObject();

                        for (int j = 0; j < matrix.GetLength(1); j++)
                        {
                            rowObject.Add($"{j}", JToken.FromObject(matrix.GetValue(i, j)));
                        }

                        json.Add(rowObject);
                        break;
                    }
                case 3:
                    {
                        JObject rowObject = new JObject();

                        for (int j = 0; j < matrix.GetLength(1); j++)
                        {
                            JObject entryObject = new JObject();

                            for (int k = 0; k < matrix.GetLength(2); k++)
                            {
                                entryObject.Add($"{j}_{k}", JToken.FromObject(matrix.GetValue(i, j, k)));
                            }

                            rowObject.Add($"{j}", entryObject);
                        }
                        json.Add(rowObject);
                        break;
                    }
                case 4:
                    {
                        JObject rowObject = new JObject();

                        for (int j = 0; j < matrix.GetLength(1); j++)
                        {
                            JObject entryObject = new JObject();

                            for (int k = 0; k < matrix.GetLength(2); k++)
                            {
                                JObject innerEntryObject = new JObject();

                                for (int l = 0; l < matrix.GetLength(3); l++)
                                {
                                    innerEntryObject.Add($"{j}_{k}_{l}", JToken.FromObject(matrix.GetValue(i, j, k, l)));
                                }

                                entryObject.Add($"{j}_{k}", innerEntryObject);
                            }

                            rowObject.Add($"{j}", entryObject);
                        }

                        json.Add(rowObject);
                        break;
                    }
                default:
                    {
                        throw new Exception("Matrix Rank must not exceed four.");
                    }
            }
        }

        return json;
    }
#endregion
}
