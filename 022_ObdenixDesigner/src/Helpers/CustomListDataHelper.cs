/*
 * Bridges custom-list elements to the extension that supplies their lists. Each public method
 * looks up the extension and the list through MainWindow.Current.ExtensionManager using the
 * element's IDs. It then builds a CustomListData request with CreateData and passes that request
 * to the list. CheckDataAsync and GetMetadataAsync wrap unexpected failures in a MessageException,
 * while GetDataAsync does not. Metadata and preview data both run column names through
 * ConvertHelper.ConvertToValidName, so the two sets of names match.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.ExtensionKit;
using Obdenix.ExtensionKit.Hosting;

namespace Obdenix.Designer.Helpers
{
    internal static class CustomListDataHelper
    {
        /// <summary>
        /// Returns null when no definition is given. Otherwise it copies the element's name and its
        /// evaluated properties, using the definition's PropertyInputDefaults during evaluation.
        /// </summary>
        public static CustomListData? CreateData(CustomListDefinition? customListDefinition, CustomListElementInfo element)
        {
            if (customListDefinition == null)
            {
                return null;
            }

            // The parameter is evaluated with ScriptHelper.EvalText only when
            // ScriptHelper.ContainsParameter finds parameter content in it; any other text reaches
            // the list as written.
            var parameter = ScriptHelper.ContainsParameter(element.Parameter)
                ? ScriptHelper.EvalText(element.Parameter, null, true, false, false)
                : element.Parameter;

            return new CustomListData
            {
                ListName = element.Name,
                Parameter = parameter,
                Properties = element.Properties.ToEvaluatedPropertyCollection(customListDefinition?.PropertyInputDefaults)
            };
        }

        public static async Task<bool> CheckDataAsync(CustomListElementInfo element)
        {
            try
            {
                var extension = MainWindow.Current.ExtensionManager.GetExtension(element.ExtensionID);
                var customList = extension?.GetCustomList(element.CustomListID)!;

               
                var data = CreateData(customList.Definition, element);
                return await customList.CheckDataAsync(data);
            }
            catch (DataErrorException)
            {
                // DataErrorException and MessageException are rethrown unchanged so their own
                // messages reach the caller; only other exception types are replaced below.
                throw;
            }
            catch (MessageException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure, including one raised while resolving the extension or the
                // list, becomes a MessageException with the resource text and keeps the original
                // as the inner exception.
                throw new MessageException(ResourcesHelper.GetValue("_General_UnableToRetrieveMetadataForCustomList_"), ex);
            }
        }

        public static async Task<ListElementColumnInfoCollection?> GetMetadataAsync(CustomListElementInfo element)
        {
            try
            {
                var columns = new ListElementColumnInfoCollection();

                var extension = MainWindow.Current.ExtensionManager.GetExtension(element.ExtensionID);
                var customList = extension?.GetCustomList(element.CustomListID)!;

               
                var data = CreateData(customList.Definition, element);
                var metaData = await customList.GetColumnsAsync(data);
                if (metaData != null)
                {
                    foreach (var column in metaData)
                    {
                        // Names are normalised exactly as in GetDataAsync, so metadata names line
                        // up with the preview table's columns; each column's element name equals
                        // its name.
                        var name = ConvertHelper.ConvertToValidName(column.Name);
                        columns.Add(new ListElementColumnInfo
                        {
                            Name = name,
                            ElementName = name,
                            DataType = column.ToDataElementInfoTypes()
                        });
                    }
                }

                return columns;
            }
            catch (DataErrorException)
            {
                throw;
            }
            catch (MessageException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new MessageException(ResourcesHelper.GetValue("_General_UnableToRetrieveMetadataForCustomList_"), ex);
            }
        }

        public static async Task<DataTable?> GetDataAsync(CustomListElementInfo element)
        {
            var dataTable = new DataTable("RESULT");

            var extension = MainWindow.Current.ExtensionManager.GetExtension(element.ExtensionID);
            var customList = extension?.GetCustomList(element.CustomListID)!;

            
            var customListDefinition = customList.Definition;
            var data = CreateData(customListDefinition, element);
            var package = ObdenixProject.Package;
            // Before any list call, the extension receives the names of all data elements in the
            // package, or an empty array when the package has no data or no elements.
            await extension!.SetElementNamesAsync(package.Data?.Elements?.Select(e => e.Name).ToArray() ?? Array.Empty<string>());
            var columns = await customList.GetColumnsAsync(data);
            if (columns != null)
            {
                // A fresh request object is built for the item call instead of reusing the one
                // passed to GetColumnsAsync.
                data = CreateData(customListDefinition, element);
                var items = await customList.GetItemsAsync(data);
                // When either the columns or the items are null, the result is the empty table
                // named RESULT with no columns.
                if (items != null)
                {
                    foreach (var column in columns)
                    {
                        var name = ConvertHelper.ConvertToValidName(column.Name);
                        dataTable.Columns.Add(new DataColumn(name, column.ToDotNetType()));
                    }

                    // A MaxItems value that is not an integer falls back to the preview count from
                    // settings. With MaxItems of 3, the loop stops after the third added row.
                    // Because the check follows each add, a value of 0 or less still yields one
                    // row.
                    if (!int.TryParse(element.MaxItems, out var maxCount))
                    {
                        maxCount = SettingsHelper.ReadPreviewDataCount();
                    }
                    foreach (var item in items)
                    {
                        try
                        {
                            var dataRow = dataTable.NewRow();
                            var index = 0;
                            // Values are placed by position: values beyond the last column are
                            // dropped, and columns without a value keep the new row's default.
                            foreach (var itemValue in item.Values)
                            {
                                if (index < dataTable.Columns.Count)
                                {
                                    dataRow[index] = itemValue;
                                }

                                index++;
                            }

                            dataTable.Rows.Add(dataRow);

                            maxCount--;
                            if (maxCount < 1)
                            {
                                break;
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failing row is logged and skipped; the decrement comes after
                            // Rows.Add, so a failed row does not count toward the limit.
                            LogHelper.Error(ex);
                        }
                    }
                }
            }

            return dataTable;
        }
    }
}
