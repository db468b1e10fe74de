/*
 * Holds the string keys for client actions, one const per action, grouped by source kind: general
 * data source dialogs and queries, OPC UA, Excel, hub lists and folders, BACnet, Microsoft Graph,
 * REST, MQTT and box sources. Each value is a lowercase snake_case string and no two are equal.
 * Const values are copied into calling code at compile time, so changing a string takes effect
 * only where that code is rebuilt.
 */
namespace Obdenix.Designer.Helpers
{
    internal static class ClientActionTypes
    {
        #region Constants

        /// <summary>
        /// These first six keys carry no source kind in their text; the keys below name their
        /// source kind, such as opc_ua or bacnet.
        /// </summary>
        public const string ListExistingDataSources = "list_existing_datasources";
        public const string OpenDataSourceDialog = "open_datasource_dialog";
        public const string EditDataSourceDialog = "edit_datasource_dialog";
        public const string ReadDataSourceSchema = "read_datasource_schema";
        public const string RunQueryPreview = "run_query_preview";
        public const string UpdateDataSourceQuery = "update_datasource_query";
        public const string BrowseOpcUaTree = "browse_opc_ua_tree";
        public const string UpdateOpcUaSubscription = "update_opc_ua_subscription";
        public const string InspectExcelWorkbook = "inspect_excel_workbook";
        public const string CreateExcelDataSource = "create_excel_datasource";
        public const string DeleteDataSource = "delete_datasource";
        public const string ListHubLists = "list_hub_lists";
        public const string CreateHubListDataSource = "create_hub_list_datasource";
        public const string BrowseHubFolders = "browse_hub_folders";
        public const string CreateHubFilesDataSource = "create_hub_files_datasource";
        /// <summary>
        /// BACnet has two browse keys, devices then objects, before its single create key.
        /// </summary>
        public const string BrowseBacNetDevices = "browse_bacnet_devices";
        public const string BrowseBacNetObjects = "browse_bacnet_objects";
        public const string CreateBacNetDataSource = "create_bacnet_datasource";
        public const string ListMsGraphEntities = "list_msgraph_entities";
        public const string CreateMsGraphDataSource = "create_msgraph_datasource";
        public const string InspectRestResponse = "inspect_rest_response";
        public const string CreateRestDataSource = "create_rest_datasource";
        public const string BrowseMqttTopics = "browse_mqtt_topics";
        public const string UpdateMqttSubscription = "update_mqtt_subscription";
        public const string BrowseObdenixBoxSources = "browse_obdenix_box_sources";
        public const string CreateObdenixBoxDataSource = "create_obdenix_box_datasource";

        #endregion
    }
}
