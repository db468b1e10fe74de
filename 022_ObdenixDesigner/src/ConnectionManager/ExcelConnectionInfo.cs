/*
 * Describes an Excel data source by where its file comes from, a display name and a file
 * identifier, and chooses the concrete subclass for a given source. The two
 * CreateFromFileSourceType overloads map the file and shared cloud sources to
 * ExcelTokenConnectionInfo, the network-share source to ExcelUsernamePasswordConnectionInfo, and
 * any other value to this class. Cloning works in two steps down the hierarchy: CloneOverride
 * makes an empty instance of the runtime type, then CloneProperties fills it, with each level
 * copying its own fields before passing the clone to its base.
 */
using System.ComponentModel;

using Obdenix.Designer.Json;
using Newtonsoft.Json;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Views.ConnectionManager;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.ConnectionManager
{
    [DisplayName("Excel")]
    [DisplayIcon("pb_datasource_ms_excel")]
    [AssociatedDialog(typeof(EditExcelConnectionInfo))]
    internal class ExcelConnectionInfo : ConnectionInfo
    {
        private FileSourceType _fileSourceType;
        public FileSourceType FileSourceType
        {
            get => _fileSourceType;
            set => SetProperty(value, ref _fileSourceType);
        }

        private string _displayName;
        public string DisplayName
        {
            get => _displayName;
            set => SetProperty(value, ref _displayName, nameof(FileSourceType));
        }

        private string _fileIdentifier;
        public string FileIdentifier
        {
            get => _fileIdentifier;
            set => SetProperty(value, ref _fileIdentifier, nameof(FileSourceType));
        }

        /// <summary>
        /// A plain instance starts with FileSourceType.File and empty strings for the display name
        /// and identifier.
        /// </summary>
        public ExcelConnectionInfo() : this(FileSourceType.File)
        {
        }

        public ExcelConnectionInfo(FileSourceType fileSourceType)
        {
            FileSourceType = fileSourceType;
            DisplayName = string.Empty;
            FileIdentifier = string.Empty;
        }


        /// <summary>
        /// For example, NetworkShareFileDirect yields an ExcelUsernamePasswordConnectionInfo. An
        /// enum value not listed falls to the default branch, and that instance keeps
        /// FileSourceType.File from the parameterless constructor rather than the value passed in.
        /// </summary>
        public static ExcelConnectionInfo CreateFromFileSourceType(FileSourceType fileSourceType)
        {
            switch (fileSourceType)
            {
                case FileSourceType.File:
                case FileSourceType.GoogleDriveFileShared:
                case FileSourceType.OneDriveFileShared:
                case FileSourceType.SharepointFileShared:
                    return new ExcelTokenConnectionInfo(fileSourceType);

                case FileSourceType.NetworkShareFileDirect:
                    return new ExcelUsernamePasswordConnectionInfo(fileSourceType);
                
                default:
                    return new ExcelConnectionInfo();
            }
        }

        /// <summary>
        /// A null or empty id defers to the overload above, so Id is not assigned here. Otherwise
        /// the same mapping applies, and the object initializer sets Id after the constructor has
        /// run.
        /// </summary>
        public static ExcelConnectionInfo CreateFromFileSourceType(FileSourceType fileSourceType, string id)
        {
            if (string.IsNullOrEmpty(id)) return CreateFromFileSourceType(fileSourceType);

            switch (fileSourceType)
            {
                case FileSourceType.File:
                case FileSourceType.GoogleDriveFileShared:
                case FileSourceType.OneDriveFileShared:
                case FileSourceType.SharepointFileShared:
                    return new ExcelTokenConnectionInfo(fileSourceType) { Id = id };

                case FileSourceType.NetworkShareFileDirect:
                    return new ExcelUsernamePasswordConnectionInfo(fileSourceType) { Id = id };

                default:
                    return new ExcelConnectionInfo() { Id = id };
            }
        }

        /// <summary>
        /// Clone creates the runtime type through CloneOverride, so a plain ExcelConnectionInfo
        /// holding a token source, as the default constructor makes it, is cloned as such.
        /// </summary>
        public ExcelConnectionInfo CloneFromFileSourceType()
        {
            switch (FileSourceType)
            {
                case FileSourceType.File:
                case FileSourceType.GoogleDriveFileShared:
                case FileSourceType.OneDriveFileShared:
                case FileSourceType.SharepointFileShared:
                    return Clone() as ExcelConnectionInfo;

                case FileSourceType.NetworkShareFileDirect:
                    return Clone() as ExcelConnectionInfo;

                default:
                    return Clone() as ExcelConnectionInfo;
            }
        }

        protected override object CloneOverride()
        {
            return new ExcelConnectionInfo();
        }

        /// <summary>
        /// Subclasses call this after copying their own fields, so a token or username clone also
        /// gets these three values before the call continues to ConnectionInfo.CloneProperties.
        /// </summary>
        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<ExcelConnectionInfo>(c =>
            {
                c.FileSourceType = FileSourceType;
                c.FileIdentifier = FileIdentifier;
                c.DisplayName = DisplayName;
            }));
        }
    }
}
