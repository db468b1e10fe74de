/*
 * Lists named access rights as implicit integers, so inserting or reordering a member changes the
 * number of every member after it.
 */
namespace Obdenix.HUB.Data.Common.Enums
{
    public enum AccessRightEnum
    {
        SuperAdmin,
        Admin,
        Application,
        SystemInformation,
        Connections,
        Lists,
        Variables,
        Users,
        Alerts,
        Settings,
        /// <summary>
        /// The explicit 11 skips 10, and later members count on from it, so Files is 12 and
        /// MqttDataExchange 13.
        /// </summary>
        ManageHubFlows = 11,
        Files,
        MqttDataExchange,
        ManageObdenixLinks,
        Everything,
        FlowsManageLists,
        FlowsManageVariables,
        UserGroupAdministrator,
        UserAccountAdministrator,
        DataProtectionAdministrator,
        BoxesManage,
        ManageAll,
        BoxesManageUserGroup,
        AddUserGroups,
        AP_BoxTrust,
        // The rights the HUB's controllers name.
        APIWebModules,
        AllowNotAssignedUserAccessNotifications,
        AllowNotAssignedUserAccessProcesses,
        ApiKeys,
        BoxGroups,
        Create,
        DataAdministration,
        DataReadOnly,
        Delete,
        FlowUse,
        Flows,
        InUseByServer,
        IotDashboard,
        /// <summary>
        /// None is 39, not zero, so an unset value defaults to SuperAdmin.
        /// </summary>
        None,
        PbtUploadPublish,
        Read,
        Update,
        WebModuleBoxes
    }
}
