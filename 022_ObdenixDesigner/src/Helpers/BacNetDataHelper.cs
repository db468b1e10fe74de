/*
 * Builds preview DataTables of BACnet object values, either for all objects of one device or for a
 * user-selected set of objects. Both methods produce the same seven columns. The first four are
 * filled in order from the first four values of a property read on each object, and the last three
 * are set directly from the object's type, instance and address. Rows stop once the count reaches
 * the preview limit from settings. The type-name map translates between enum values and the
 * PascalCase type names stored in rows and object references.
 */
using Obdenix.Designer.DataModels;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO.BACnet;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Obdenix.Designer.Core.DataClients.BacNet;
using Obdenix.Designer.Core.DataClients.BacNet.TreeViewDemo;

namespace Obdenix.Designer.Helpers
{
    internal static class BacNetDataHelper
    {
        #region Fields

        /// <summary>
        /// Order matters: the loops fill columns 0 to Length-4 (ObjectName, Value, Units,
        /// Description) from values[0..3] by index, so a new column must go after these four or the
        /// index mapping shifts.
        /// </summary>
        private static string[] _tableColumns = new string[]
        {
            "ObjectName",
            "Value",
            "Units",
            "Description",
            "Type",
            "ObjectInstance",
            "IpAddress",
        };

        /// <summary>
        /// Only enum members whose names start with OBJECT_, plus two members picked by numeric
        /// value, are kept; each key is ToPascalCase of the name with "OBJECT_" removed. Grouping
        /// case-insensitively and taking the first of each group drops duplicate keys, such as
        /// aliased enum values that share a name, which ToDictionary would otherwise reject.
        /// </summary>
        private static Dictionary<string, BacnetObjectTypes> _bacnetObjectNameToTypeMap = Enum
            .GetValues(typeof(BacnetObjectTypes))
            .Cast<BacnetObjectTypes>()
            .Where((e) => e.ToString().StartsWith("OBJECT_") || ((int)e) == 1024 || ((int)e) == 65)
            .GroupBy((e) => e.ToString().Replace("OBJECT_", "").ToPascalCase(), StringComparer.OrdinalIgnoreCase)
            .Select((g) => g.First())
            .ToDictionary((e) => e.ToString().Replace("OBJECT_", "").ToPascalCase(), (e) => e, StringComparer.OrdinalIgnoreCase);

        #endregion Fields

        #region Methods

        public static async Task<DataTable> GetBacNetSingleSubscriptionDataAsync(BacNetDataClient bacNetDataClient, BacNetListElementInfo elementInfo, CancellationToken cancellationToken = default)
        {
            var address = new BacnetAddress(BacnetAddressTypes.IP, elementInfo.IpAddress, 0);
            IList<BacnetValue> availableObjects = bacNetDataClient.RetrieveAvailableObjects(address, elementInfo.DeviceId);
            var queryResult = new DataTable("RESULT");
            _tableColumns.ForEach((s) => queryResult.Columns.Add(new DataColumn(s)));
            if (availableObjects != null && availableObjects.Count > 0)
            {
                int k = 0;
                foreach (var availableObject in availableObjects)
                {
                    // The limit is re-read from settings on each iteration, and only added rows
                    // increment k, so skipped objects don't use up the limit.
                    if (k >= SettingsHelper.ReadPreviewDataCount())
                    {
                        break;
                    }
                    try
                    {
                        DataRow row = queryResult.NewRow();
                        // The object's string form is split on ':' into a type name and an
                        // instance number; a string without ':' still adds an empty row that
                        // counts toward the limit.
                        var objectTypeAndId = availableObject.ToString().Split(':');
                        if (objectTypeAndId.Length > 1)
                        {
                            var typeName = objectTypeAndId[0];
                            var objectInstanceString = objectTypeAndId[1];
                            if (!uint.TryParse(objectInstanceString, out var objectInstanceValue))
                            {
                                LogHelper.Warning($"BacNetDataHelper.GetBacNetSingleSubscriptionDataAsync: Could not parse ObjectInstance '{objectInstanceString}' to uint.");
                                // An unparsable instance skips the object without adding the
                                // already created row or incrementing k.
                                continue;
                            }
                            // Reverse lookup by enum name; when nothing matches, the default
                            // KeyValuePair has a null Key and the raw type name is kept.
                            var objectTypePascalCaseName = _bacnetObjectNameToTypeMap.FirstOrDefault((b) => b.Value.ToString() == typeName).Key ?? typeName;
                            IList<BacnetReadAccessResult> propertyValue = bacNetDataClient.GetPropertyValue(address, availableObject.Value);
                            if (propertyValue != null && propertyValue.Any())
                            {
                                for (int i = 0; i < (_tableColumns.Length - 3); i++)
                                {
                                    var propertyValueAsString = BacNetHelper.GetPropertyValueAsString(propertyValue[0].values[i], false)?.ToString();
                                    if (propertyValueAsString != null)
                                    {
                                        // Unknown-property errors become empty cells instead of
                                        // error text.
                                        string value = propertyValueAsString.Contains("ERROR_CLASS_PROPERTY: ERROR_CODE_UNKNOWN_PROPERTY") ? "" : propertyValueAsString;
                                        row[_tableColumns[i]] = value;
                                    }
                                }
                                row["Type"] = objectTypePascalCaseName;
                                row["ObjectInstance"] = objectInstanceValue;
                                row["IpAddress"] = elementInfo.IpAddress;
                            }
                        }
                        queryResult.Rows.Add(row);
                        k++;
                    }
                    catch (Exception ex)
                    {
                        // Any failure is written to the console and rethrown, so one bad object
                        // aborts the whole table.
                        Console.WriteLine(ex);
                        throw;
                    }
                }
            }

            return queryResult;
        }


        public static async Task<DataTable> GetBacNetMultiSubscriptionDataAsync(List<BacNetObjectReference> selectedObjects, BacNetDataClient bacNetDataClient, BacNetListElementInfo elementInfo, List<BacNetObjectReference> bacNetObjectReferences, CancellationToken none)
        {
            // Grouping keeps objects with the same address together, in order of each address's
            // first appearance. k counts across all groups, which is why the limit is checked in
            // both loops.
            var selectedObjectsGroupedByAddress = selectedObjects.GroupBy(obj => obj.Address.ToString())
                .Select(group => group.ToList())
                .ToList();
            
            var queryResult = new DataTable("RESULT");
            _tableColumns.ForEach(s => queryResult.Columns.Add(new DataColumn(s)));
            int k = 0;
            foreach (var addressGroup in selectedObjectsGroupedByAddress)
            {
                
                if (k >= SettingsHelper.ReadPreviewDataCount())
                {
                    break;
                }

                foreach (var bacNetObjectReference in addressGroup)
                {
                    DataRow row = queryResult.NewRow();
                    if (k >= SettingsHelper.ReadPreviewDataCount())
                    {
                        break;
                    }

                    // The comparison uses ==, so the match is case-sensitive even though the
                    // dictionary ignores case. An unknown name yields the default pair, whose
                    // Value is the enum's zero value.
                    BacnetObjectTypes objectType = _bacnetObjectNameToTypeMap.FirstOrDefault(b => b.Key == bacNetObjectReference.TypeName).Value;
                    BacnetObjectId bacnetObjectId = new BacnetObjectId(objectType, bacNetObjectReference.ObjectInstance);

                    IList<BacnetReadAccessResult> propertyValue = bacNetDataClient.GetPropertyValue(BacNetHelper.CreateAddresFromString(bacNetObjectReference.Address), bacnetObjectId);
                    if (propertyValue != null && propertyValue.Any())
                    {
                        for (int i = 0; i < (_tableColumns.Length - 3); i++)
                        {
                            var propertyValueAsString = BacNetHelper.GetPropertyValueAsString(propertyValue[0].values[i], false).ToString();
                            if (propertyValueAsString != null)
                            {
                                string value = propertyValueAsString.Contains("ERROR_CLASS_PROPERTY: ERROR_CODE_UNKNOWN_PROPERTY") ? "" : propertyValueAsString;
                                row[_tableColumns[i]] = value;
                            }
                        }

                        // Unlike the single-device path, the type column gets the reference's
                        // stored name unchanged.
                        row["Type"] = bacNetObjectReference.TypeName;
                        row["ObjectInstance"] = bacNetObjectReference.ObjectInstance;
                        row["IpAddress"] = bacNetObjectReference.Address.ToString();

                    }

                    queryResult.Rows.Add(row);
                    k++;
                }
                
            }
            return queryResult;
        }

        #endregion Methods
    }
}
