/*
 * An Excel file connection whose FileIdentifier is turned into a resource URI when the source is a
 * local file. CreateFromFileSourceType picks the subclass that holds the credentials a source
 * needs: a token for the cloud stores, or a username and password for a direct network share. The
 * FileIdentifier setter reads FileSourceType, so the source type must be assigned first.
 */
using System;

namespace Obdenix.Runtime.ConnectionManager
{
    public class ExcelConnection : Connection
    {
        private FileSourceType _fileSourceType;
        public FileSourceType FileSourceType
        {
            get { return _fileSourceType; }
            set { SetProperty(value, ref _fileSourceType, nameof(FileSourceType)); }
        }

        private string _fileIdentifier;
        public string FileIdentifier
        {
            get { return _fileIdentifier; }
            set
            {
                // For File sources the value is resolved relative to the resource root URI. An
                // absolute URI stays as given, so assigning the stored value again leaves it
                // unchanged. Other sources store the value as given.
                var fileIdentifier = FileSourceType == FileSourceType.File ? new Uri(new Uri("ts-pbmxdata://Resources"), value).ToString() : value;
                SetProperty(fileIdentifier, ref _fileIdentifier, nameof(FileIdentifier));
            }
        }

        private string _displayName;
        public string DisplayName
        {
            get { return _displayName; }
            set { SetProperty(value, ref _displayName, nameof(DisplayName)); }
        }

        public ExcelConnection() : this(FileSourceType.File)
        {
        }

        public ExcelConnection(FileSourceType fileSourceType)
        {
            // Must come before the FileIdentifier assignment, because that setter branches on
            // FileSourceType.
            FileSourceType = fileSourceType;

            FileIdentifier = FileSourceType == FileSourceType.File ? new Uri("ts-pbmxdata://Resources").ToString() : string.Empty;
            DisplayName = string.Empty;
        }

        public static ExcelConnection CreateFromFileSourceType(FileSourceType fileSourceType)
        {
            switch (fileSourceType)
            {
                case FileSourceType.OneDrive:
                case FileSourceType.SharePoint:
                case FileSourceType.Dropbox:
                case FileSourceType.GoogleDrive:
                    return new ExcelTokenConnection(fileSourceType);

                case FileSourceType.NetworkShareFileDirect:
                    return new ExcelUsernamePasswordConnection(fileSourceType);

                // Any other value, including File, yields a plain ExcelConnection from the
                // parameterless constructor, whose source type is File.
                default:
                    return new ExcelConnection();
            }
        }

        public static ExcelConnection CreateFromFileSourceType(string fileSourceType)
        {
            // Enum.Parse here is case-sensitive and throws ArgumentException for a name that is
            // not a FileSourceType member.
            return CreateFromFileSourceType((FileSourceType)Enum.Parse(typeof(FileSourceType), fileSourceType));
        }
    }
}
