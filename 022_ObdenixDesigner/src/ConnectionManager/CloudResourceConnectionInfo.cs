namespace Obdenix.Designer.ConnectionManager
{
    using Views.ConnectionManager;
    using Core;
    using DataModels;
    using Newtonsoft.Json;
    using System.ComponentModel;

    /// <summary>
    /// Base class for the cloud storage connections. It adds only Token. CreateFromCloudSourceType
    /// and GetCloudSourceType both map subclasses to FileSourceType values, so a new subclass has
    /// to be added to both switches.
    /// </summary>
    [AssociatedDialog(typeof(EditCloudResourceConnectionInfo)), DisplayIcon("pb_icon_cloud")]
    public abstract class CloudResourceConnectionInfo : ConnectionInfo
    {
        #region private fields

        private string _token;

        #endregion

        #region public properties

        public string Token
        {
            get { return _token; }
            set { SetProperty(value, ref _token, nameof(Token)); }
        }

        #endregion

        /// <summary>
        /// Not serialized, because the value comes from the runtime type and has no stored state of
        /// its own.
        /// </summary>
        [JsonIgnore]
        internal FileSourceType CloudSourceType => GetCloudSourceType();

        public CloudResourceConnectionInfo()
        {
            // Token starts out empty. Its setter does not replace null, so a later null assignment
            // is kept as null.
            Token = string.Empty;
        }

        /// <summary>
        /// Returns null for any FileSourceType that has no cloud subclass, so callers must check
        /// the result.
        /// </summary>
        internal static CloudResourceConnectionInfo CreateFromCloudSourceType(FileSourceType type)
        {
            return type switch
            {
                FileSourceType.Dropbox => new DropboxResourceConnectionInfo(),
                FileSourceType.GoogleDrive => new GoogleDriveResourceConnectionInfo(),
                FileSourceType.OneDrive => new OneDriveResourceConnectionInfo(),
                FileSourceType.SharePoint => new SharePointResourceConnectionInfo(),
                _ => null,
            };
        }

        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<CloudResourceConnectionInfo>(c =>
            {
                // Only Token is set here. Inherited fields are left to base.CloneProperties.
                c.Token = Token;
            }));
        }

        private FileSourceType GetCloudSourceType()
        {
            // There is no default arm, so reading CloudSourceType on any other subclass throws
            // SwitchExpressionException.
            return this switch
            {
                DropboxResourceConnectionInfo => FileSourceType.Dropbox,
                GoogleDriveResourceConnectionInfo => FileSourceType.GoogleDrive,
                OneDriveResourceConnectionInfo => FileSourceType.OneDrive,
                SharePointResourceConnectionInfo => FileSourceType.SharePoint,
            };
        }
    }

    [DisplayName("DropBox Resource")]
    public class DropboxResourceConnectionInfo : CloudResourceConnectionInfo
    {
        public DropboxResourceConnectionInfo()
        {
        }

        /// <summary>
        /// Overridden. Makes a deep copy of the instance.
        /// </summary>
        /// <returns>A new instance of the same land as this one.</returns>
        protected override object CloneOverride()
        {
            // Returns a blank instance. Values are filled in later by CloneProperties.
            return new DropboxResourceConnectionInfo();
        }

        /// <summary>
        /// Overridden. Makes a deep copy of the provided instance using a specified implementation strategy.
        /// </summary>
        /// <param name="clone">An instance to be copied.</param>
        /// <returns>A copy of the object that implements the specified way of cloning, or null if duplicating an object 
        /// using this copy strategy is impossible.</returns>
        protected override object CloneProperties(object clone)
        {
            // Dropbox has no fields of its own, so the action is empty and only inherited values
            // are copied.
            return base.CloneProperties(clone.As<DropboxResourceConnectionInfo>(c =>
                                                                   {
                                                                   }));
        }
    }
}
