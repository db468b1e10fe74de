/*
 * Describes a named permission set as boolean flags, each paired with a string constant naming it.
 * GetAvailableRoleNames turns the enabled flags into those names in a fixed order, or returns all
 * eleven names when asked for all. MemberwiseClone gives a shallow copy that keeps the same ID.
 */
namespace Obdenix.Runtime
{
    using System;
    using System.Collections.Generic;

    public class Role
    {
        public const string CanManageLogsRoleName = "CanManageLogs";

        public const string CanManageUsersRoleName = "CanManageUsers";

        public const string CanManageVisualizationsRoleName = "CanManageVisualizations";

        public const string CanReadDataRoleName = "CanReadData";

        public const string CanWriteDataRoleName = "CanWriteData";

        public const string CanSetPropertiesRoleName = "CanSetProperties";

        public const string CanSetResourcesRoleName = "CanSetResources";

        public const string CanSetResolutionRoleName = "CanSetResolution";

        public const string CanTakeScreenshotRoleName = "CanTakeScreenshot";

        public const string CanSetSystemSettingsRoleName = "CanSetSystemSettings";

        public const string CanUseCloudCommunicationRoleName = "CanUseCloudCommunication";

        public string ID { get; set; }

        public string Name { get; set; }

        public bool CanManageLogs { get; set; }

        public bool CanManageUsers { get; set; }

        public bool CanManageVisualizations { get; set; }

        public bool CanReadData { get; set; }

        public bool CanWriteData { get; set; }

        public bool CanSetProperties { get; set; }

        public bool CanSetResources { get; set; }

        public bool CanSetResolution { get; set; }

        public bool CanTakeScreenshot { get; set; }

        public bool CanSetSystemSettings { get; set; }

        public bool CanUseCloudCommunication { get; set; }

        public Role()
        {
            // Each new instance gets a fresh GUID string as its ID; this constructor leaves every
            // flag false, including CanTakeScreenshot.
            ID = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Unlike the parameterless constructor, this one enables CanTakeScreenshot, so new
        /// Role("x").GetAvailableRoleNames() returns only CanTakeScreenshot.
        /// </summary>
        public Role(string name)
        {
            ID = Guid.NewGuid().ToString();

            Name = name;
            CanTakeScreenshot = true; // default value
        }

        /// <summary>
        /// Names follow the order of the checks below: a role with CanReadData and
        /// CanTakeScreenshot yields CanReadData, then CanTakeScreenshot. Passing all = true ignores
        /// the flags and lists every name.
        /// </summary>
        public IList<string> GetAvailableRoleNames(bool all = false)
        {
            var roles = new List<string>();

            if (CanManageLogs || all)
            {
                roles.Add(CanManageLogsRoleName);
            }

            if (CanManageUsers || all)
            {
                roles.Add(CanManageUsersRoleName);
            }

            if (CanManageVisualizations || all)
            {
                roles.Add(CanManageVisualizationsRoleName);
            }

            if (CanReadData || all)
            {
                roles.Add(CanReadDataRoleName);
            }

            if (CanWriteData || all)
            {
                roles.Add(CanWriteDataRoleName);
            }

            if (CanSetProperties || all)
            {
                roles.Add(CanSetPropertiesRoleName);
            }

            if (CanSetResources || all)
            {
                roles.Add(CanSetResourcesRoleName);
            }

            if (CanSetResolution || all)
            {
                roles.Add(CanSetResolutionRoleName);
            }

            if (CanTakeScreenshot || all)
            {
                roles.Add(CanTakeScreenshotRoleName);
            }

            if (CanSetSystemSettings || all)
            {
                roles.Add(CanSetSystemSettingsRoleName);
            }

            if (CanUseCloudCommunication || all)
            {
                roles.Add(CanUseCloudCommunicationRoleName);
            }

            return roles;
        }

        /// <summary>
        /// Public, typed wrapper over object.MemberwiseClone; the copy keeps the original's ID and
        /// Name, so it carries the same role identity.
        /// </summary>
        public Role MemberwiseClone()
        {
            return (Role)base.MemberwiseClone();
        }
    }
}
