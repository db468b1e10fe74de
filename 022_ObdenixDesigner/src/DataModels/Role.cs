using System.Collections.Generic;

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// Stores all role information.
    /// </summary>
    public class Role
    {         
        /// <summary>
        /// Defines the name of the CanManageLogs role.
        /// </summary>
        public const string CanManageLogsRoleName = nameof(CanManageLogs);

        /// <summary>
        /// Defines the name of the can manage user role.
        /// </summary>
        public const string CanManageUsersRoleName = nameof(CanManageUsers);

        /// <summary>
        /// Defines the name of the can manage visualizations role.
        /// </summary>
        public const string CanManageVisualizationsRoleName = nameof(CanManageVisualizations);

        /// <summary>
        /// Defines the name of the can read data role.
        /// </summary>
        public const string CanReadDataRoleName = nameof(CanReadData);

        /// <summary>
        /// Defines the name of the can write data role.
        /// </summary>
        public const string CanWriteDataRoleName = nameof(CanWriteData);

        /// <summary>
        /// Defines the name of the can set properties role.
        /// </summary>
        public const string CanSetPropertiesRoleName = nameof(CanSetProperties);

        /// <summary>
        /// Defines the name of the can set reousrces role.
        /// </summary>
        public const string CanSetResourcesRoleName = nameof(CanSetResources);

        /// <summary>
        /// Defines the name of the CanSetResolution role.
        /// </summary>
        public const string CanSetResolutionRoleName = nameof(CanSetResolution);

        /// <summary>
        /// Defines the name of the can take screenshot role.
        /// </summary>
        public const string CanTakeScreenshotRoleName = nameof(CanTakeScreenshot);

        /// <summary>
        /// Defines the name of the can set system settings role.
        /// </summary>
        public const string CanSetSystemSettingsRoleName = nameof(CanSetSystemSettings);

        /// <summary>
        /// Defines the name of the CanUseCloudCommunication role.
        /// </summary>
        public const string CanUseCloudCommunicationRoleName = nameof(CanUseCloudCommunication);

        /// <summary>
        /// Gets or sets the ID.
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets a value indicates whether the user are able to get logs.
        /// </summary>
        public bool CanManageLogs { get; set; }

        /// <summary>
        /// Gets or sets a value indicates whether the user are able to read and write users.
        /// </summary>
        public bool CanManageUsers { get; set; }

        /// <summary>
        /// Gets or sets a value indicates whether the user are able to read and write visualizations.
        /// </summary>
        public bool CanManageVisualizations { get; set; }

        /// <summary>
        /// Gets or sets a value indicates whether the user are able to read data.
        /// </summary>
        public bool CanReadData { get; set; }

        /// <summary>
        /// Gets or sets a value indicates whether the user are able to write data.
        /// </summary>
        public bool CanWriteData { get; set; }

        /// <summary>
        /// Gets or sets a value indicates whether the user are able to read and write properties.
        /// </summary>
        public bool CanSetProperties { get; set; }

        /// <summary>
        /// Gets or sets a value indicates whether the user are able to read and write resources.
        /// </summary>
        public bool CanSetResources { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the user can set the resolution of a screen remotely.
        /// </summary>
        public bool CanSetResolution { get; set; }

        /// <summary>
        /// Gets or sets a value indicates whether the user are able to get screenshots.
        /// </summary>
        public bool CanTakeScreenshot { get; set; }

        /// <summary>
        /// Gets or sets a value indicates whether the user are able to set system settings.
        /// </summary>
        public bool CanSetSystemSettings { get; set; }

        /// <summary>
        /// Gets or sets a value indicates whether the user are able to send and receive cloud communication requests.
        /// </summary>
        public bool CanUseCloudCommunication { get; set; }

        /// <summary>
        /// Creates a new instance of the <see cref="Role"/> class.
        /// </summary>
        public Role()
        {
            // Each role gets a new random ID; copying an ID requires setting it explicitly.
            ID = System.Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Creates a new instance of the <see cref="Role"/> class.
        /// </summary>
        public Role(string name)
        {
            ID = System.Guid.NewGuid().ToString();
            Name = name;
            // A role created by name grants only the screenshot right by default; the
            // parameterless constructor grants nothing.
            CanTakeScreenshot = true;
        }

        /// <summary>
        /// Returns a list of available role names.
        /// </summary>
        /// <param name="all">Specify if you want to return all role names even if the have a value "false".</param>
        public IList<string> GetAvailableRoleNames(bool all = false)
        {
            // Names are added in a fixed order, so when all is true the list always holds every
            // role name in declaration order.
            var roles = new List<string>();

            if (CanManageLogs || all)
                roles.Add(CanManageLogsRoleName);

            if (CanManageUsers || all)
                roles.Add(CanManageUsersRoleName);

            if (CanManageVisualizations || all)
                roles.Add(CanManageVisualizationsRoleName);

            if (CanReadData || all)
                roles.Add(CanReadDataRoleName);

            if (CanWriteData || all)
                roles.Add(CanWriteDataRoleName);

            if (CanSetProperties || all)
                roles.Add(CanSetPropertiesRoleName);

            if (CanSetResources || all)
                roles.Add(CanSetResourcesRoleName);

            if (CanSetResolution || all)
                roles.Add(CanSetResolutionRoleName);

            if (CanTakeScreenshot || all)
                roles.Add(CanTakeScreenshotRoleName);

            if (CanSetSystemSettings || all)
                roles.Add(CanSetSystemSettingsRoleName);

            if (CanUseCloudCommunication || all)
                roles.Add(CanUseCloudCommunicationRoleName);

            return roles;
        }

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        public Role MemberwiseClone()
        {
            // Shallow copy: the ID is shared too, so the copy is the same role under the same ID.
            return (Role)base.MemberwiseClone();
        }
    }
}
