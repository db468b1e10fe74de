using Obdenix.Designer.DataModels;
using System;
using System.Globalization;
namespace Obdenix.Designer
{
    /// <summary>
    /// Provides extension methods for the <see cref="DataElementInfo"/> class.
    /// </summary>
    internal static class DataElementInfoExtensions
    {
        /// <summary>
        /// Tests whether the data element is a queryable data list.
        /// </summary>
        /// <param name="value">The data element to test.</param>
        /// <returns><c>true</c> if the data element is queryable, otherwise <c>false</c>.</returns>
        public static bool IsQueryListType(this DataElementInfo value)
        {
            // This is a type test, so a null element yields false here and in the other Is...
            // checks.
            return value is QueryListElementInfo;
        }

        /// <summary>
        /// Tests whether the data element is a primitive one (e.g. string, number, boolean value).<br/>
        /// An <see cref="ObjectElementInfo"/> or an <see cref="ListElementInfo"/> is not of primitive type.
        /// </summary>
        /// <param name="value">The data element to test.</param>
        /// <returns><c>true</c> if the data element is primitive, otherwise <c>false</c>.</returns>
        public static bool IsPrimitiveType(this DataElementInfo value)
        {
            // Only the Obdenix primitive types count here. Plain StringElementInfo,
            // NumberElementInfo and BooleanElementInfo are not treated as primitive.
            return value is ObdenixStringElementInfo || value is ObdenixNumberElementInfo || value is ObdenixBooleanElementInfo;
        }

        /// <summary>
        /// Tests whether the data element is a variable list type.
        /// </summary>
        /// <param name="value">The data element to test.</param>
        /// <returns><c>true</c> if the data element is a variable list, otherwise <c>false</c>.</returns>
        public static bool IsVariableListType(this DataElementInfo value)
        {
            return value is ObdenixListElementInfo;
        }

        /// <summary>
        /// Tests whether the data element is of primitive or variable list type.
        /// </summary>
        /// <param name="value">The data element to test.</param>
        /// <returns><c>true</c> if the data element is primitive or variable list, otherwise <c>false</c>.</returns>
        public static bool IsPrimitiveOrVariableListType(this DataElementInfo value)
        {
            // The element must not be null for the extension call to work, but both checks return
            // false on null.
            return value.IsPrimitiveType() || value.IsVariableListType();
        }

        /// <summary>
        /// Converts the given data element to a localized type name.
        /// </summary>
        /// <param name="value">The data element info to convert.</param>
        /// <returns>The type name as string.</returns>
        public static string ToTypeName(this DataElementInfo value)
        {
            if (value == null) throw new ArgumentNullException(nameof(value), ResourcesHelper.GetValue("DataElementInfoExtensions_DataElementMustNotBeNull"));
            // These are exact type comparisons, so subclasses of the listed types do not match and
            // end in the exception below.
            var type = value.GetType();
            if (type == typeof(ObdenixStringElementInfo) || type == typeof(StringElementInfo)) return ResourcesHelper.GetValue("_General_String");
            if (type == typeof(ObdenixNumberElementInfo) || type == typeof(NumberElementInfo)) return ResourcesHelper.GetValue("_General_Number");
            if (type == typeof(ObdenixBooleanElementInfo) || type == typeof(BooleanElementInfo)) return ResourcesHelper.GetValue("_General_Boolean");
            if (type == typeof(ObjectElementInfo)) return ResourcesHelper.GetValue("DataElementInfoExtensions_Object");
            if (type == typeof(TimeElementInfo)) return ResourcesHelper.GetValue("_General_Time");
            if (type == typeof(CustomListElementInfo)) return ResourcesHelper.GetValue("DataElementInfoExtensions_CustomList");
            // ObdenixListElementInfo is matched here, so the later check for it near the end
            // never runs.
            if (type == typeof(ObdenixListElementInfo) || type == typeof(ListElementInfo)) return ResourcesHelper.GetValue("DataElementInfoExtensions_List");
            if (type == typeof(ObdenixDsListElementInfo)) return ResourcesHelper.GetValue("_General_ObdenixBox");
            if (type == typeof(ObdenixHUBDsListElementInfo)) return ResourcesHelper.GetValue("General_ObdenixHubList");
            if (type == typeof(ObdenixHUBFilesListElementInfo)) return ResourcesHelper.GetValue("General_ObdenixHubFiles");
            if (type == typeof(OracleListElementInfo)) return ResourcesHelper.GetValue("General_OracleServer");
            if (type == typeof(GenericOdbcListElementInfo)) return ResourcesHelper.GetValue("General_Odbc");
            if (type == typeof(FeedListElementInfo)) return ResourcesHelper.GetValue("MainWindow_Feed");
            if (type == typeof(XmlListElementInfo)) return ResourcesHelper.GetValue("General_Xml");
            if (type == typeof(LuaScriptListElementInfo)) return ResourcesHelper.GetValue("DataElementInfoExtensions_LuaScriptList");
            if (type == typeof(CsvListElementInfo)) return ResourcesHelper.GetValue("General_Csv");
            if (type == typeof(NetworkFilesListElementInfo)) return ResourcesHelper.GetValue("MainWindow_NetworkShareFiles");
            if (type == typeof(EdgeListElementInfo)) return ResourcesHelper.GetValue("_General_ObdenixEdge");
            if (type == typeof(ODataListElementInfo)) return ResourcesHelper.GetValue("General_OData");
            if (type == typeof(JSonListElementInfo)) return ResourcesHelper.GetValue("General_Json");
            if (type == typeof(ExcelListElementInfo)) return ResourcesHelper.GetValue("General_Excel");
            if (type == typeof(GoogleSpreadsheetElementInfo)) return ResourcesHelper.GetValue("General_GoogleSheet");
            // Both spreadsheet element types share one display name.
            if (type == typeof(GoogleSpreadsheet2ElementInfo)) return ResourcesHelper.GetValue("General_GoogleSheet");
            if (type == typeof(WebpageListElementInfo)) return ResourcesHelper.GetValue("MainWindow_WebpageTable");
            if (type == typeof(SapListElementInfo)) return ResourcesHelper.GetValue("General_Sap");
            if (type == typeof(S7ListElementInfo)) return ResourcesHelper.GetValue("General_SiemensS7");
            if (type == typeof(MitsubishiListElementInfo)) return ResourcesHelper.GetValue("General_Mitsubishi");
            if (type == typeof(SqlServerNativeListElementInfo)) return ResourcesHelper.GetValue("General_SqlServer");
            if (type == typeof(SharepointListElementInfo)) return ResourcesHelper.GetValue("General_SharepointList");
            if (type == typeof(MailListElementInfo)) return ResourcesHelper.GetValue("MainWindow_Mail");
            if (type == typeof(MicrosoftCalendarList2ElementInfo)) return ResourcesHelper.GetValue("MainWindow_MicrosoftCalendar");
            if (type == typeof(MicrosoftTeamsListElementInfo)) return ResourcesHelper.GetValue("General_Teams");
            if (type == typeof(MicrosoftSharepointListElementInfo)) return ResourcesHelper.GetValue("General_SharepointList");
            if (type == typeof(MicrosoftOutlookListElementInfo)) return ResourcesHelper.GetValue("General_Outlook");
            if (type == typeof(MicrosoftToDoListElementInfo)) return ResourcesHelper.GetValue("General_To_Do");
            if (type == typeof(MqttListElementInfo)) return ResourcesHelper.GetValue("_General_MQTT");
            if (type == typeof(OpcUaListElementInfo)) return ResourcesHelper.GetValue("General_OpcUa");
            if (type == typeof(RockwellListElementInfo)) return ResourcesHelper.GetValue("General_Rockwell");
            if (type == typeof(BeckhoffListElementInfo)) return ResourcesHelper.GetValue("General_Beckhoff");
            if (type == typeof(ModbusListElementInfo)) return ResourcesHelper.GetValue("General_Modbus");
            if (type == typeof(AzureIoTHubListElementInfo)) return ResourcesHelper.GetValue("MainWindow_AzureIoTHub");
            if (type == typeof(AzureEventHubListElementInfo)) return ResourcesHelper.GetValue("MainWindow_AzureEventHub");
            if (type == typeof(QueryListElementInfo)) return ResourcesHelper.GetValue("_General_Dataflows");
            if (type == typeof(ObdenixListElementInfo)) return ResourcesHelper.GetValue("General_VariableLists");
            if (type == typeof(BacNetListElementInfo)) return ResourcesHelper.GetValue("General_BacNet");
            // Reaching this line means the element's exact type is not listed above.
            throw new InvalidOperationException(ResourcesHelper.GetValue("_General_UnknownDataElementType_"));
        }

        /// <summary>
        /// Gets the category for the provided data element.
        /// </summary>
        /// <param name="value">The data element to test.</param>
        /// <returns>The data element category.</returns>
        public static DataElementInfoCategories GetElementCategory(this DataElementInfo value)
        {
            if (value != null)
            {
                var type = value.GetType();
                // These are exact matches only. The non-Obdenix primitive types do not count as
                // Single and fall through to the exception.
                if (type == typeof(ObdenixStringElementInfo) || type == typeof(ObdenixNumberElementInfo) || type == typeof(ObdenixBooleanElementInfo) || type == typeof(TimeElementInfo)) return DataElementInfoCategories.Single;
                if (type == typeof(ObjectElementInfo)) return DataElementInfoCategories.Object;
                // Unlike the checks above, this is an assignability test, so every subclass of
                // ListElementInfo is Tabular.
                if (typeof(ListElementInfo).IsAssignableFrom(type)) return DataElementInfoCategories.Tabular;
            }
            // A null element also throws here and does not return a default.
            throw new InvalidOperationException(ResourcesHelper.GetValue("_General_UnknownDataElementType_"));
        }

        /// <summary>
        /// Gets the type for the provided data element.
        /// </summary>
        /// <param name="value">The data element to test.</param>
        /// <returns>The data element type.</returns>
        public static DataElementInfoTypes GetElementType(this DataElementInfo value)
        {
            if (value == null)
            {
                throw new InvalidOperationException(ResourcesHelper.GetValue("_General_InvalidDataElementType_"));
            }
            var type = value.GetType();
            if (type == typeof(StringElementInfo) || type == typeof(ObdenixStringElementInfo)) return DataElementInfoTypes.String;
            if (type == typeof(NumberElementInfo) || type == typeof(ObdenixNumberElementInfo)) return DataElementInfoTypes.Number;
            if (type == typeof(BooleanElementInfo) || type == typeof(ObdenixBooleanElementInfo)) return DataElementInfoTypes.Boolean;
            if (type == typeof(TimeElementInfo)) return DataElementInfoTypes.Time;
            // Only scalar element types map to a value type; objects and lists throw.
            throw new InvalidOperationException(ResourcesHelper.GetValue("_General_InvalidDataElementType_"));
        }

        /// <summary>
        /// Gets the value as a formatted string.
        /// </summary>
        /// <param name="value">The data element to test.</param>
        /// <param name="provider">The provider used for value formatting.</param>
        /// <returns>A friendly formatted string.</returns>
        public static string GetValueAsFormattedString(this DataElementInfo value, IFormatProvider provider)
        {
            if (value == null) return string.Empty;
            // A null provider falls back to the invariant culture, so 1.5 formats as "1.5" and
            // never "1,5".
            if (provider == null) provider = CultureInfo.InvariantCulture;
            return value switch
            {
                ObdenixStringElementInfo stringElement => (stringElement.ValueOfType ?? string.Empty),
                ObdenixNumberElementInfo numberElement => numberElement.ValueOfType.ToString(provider),
                ObdenixBooleanElementInfo booleanElement => booleanElement.ValueOfType.ToString(provider),
                _ => string.Empty,
            };
        }

        /// <summary>
        /// Returns the relative URI path to the data element icon.
        /// </summary>
        /// <param name="value">The value to retrieve the icon from.</param>
        /// <returns>A relative URI.</returns>
        public static string GetDisplayIcon(this DataElementInfo value)
        {
            if (value == null) return null;
            // This uses the element's runtime type, so a subclass gets the icon resolved for its
            // own type.
            return value.GetType().GetDisplayIcon(value);
        }
    }
}
