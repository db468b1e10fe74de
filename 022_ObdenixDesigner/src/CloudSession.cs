using System.Collections.Generic;

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// The cloud sign-ins of the current Designer session: one token per cloud service, kept in
    /// memory while the Designer runs, so a resource dialog reuses a token another dialog obtained.
    /// </summary>
    public class CloudSession
    {
        private readonly Dictionary<FileSourceType, string> _tokens = new();

        public static CloudSession Instance { get; } = new CloudSession();

        private CloudSession()
        {
        }

        /// <summary>
        /// The Dropbox access token.
        /// </summary>
        public string DropboxToken
        {
            get => GetToken(FileSourceType.Dropbox);
            set => SetToken(FileSourceType.Dropbox, value);
        }

        /// <summary>
        /// The Google token, shared by Google Drive and Google Sheets.
        /// </summary>
        public string GoogleDriveToken
        {
            get => GetToken(FileSourceType.GoogleDrive);
            set => SetToken(FileSourceType.GoogleDrive, value);
        }

        /// <summary>
        /// The Microsoft Graph refresh token, shared by OneDrive, SharePoint and Office 365.
        /// </summary>
        public string GraphApiRefreshToken
        {
            get => GetToken(FileSourceType.OneDrive);
            set => SetToken(FileSourceType.OneDrive, value);
        }

        /// <summary>
        /// The token for the cloud service of <paramref name="sourceType"/>; null when none is held.
        /// </summary>
        public string GetToken(FileSourceType sourceType)
        {
            lock (_tokens)
            {
                return _tokens.TryGetValue(ServiceOf(sourceType), out var token) ? token : null;
            }
        }

        /// <summary>
        /// Keeps <paramref name="token"/> for the cloud service of <paramref name="sourceType"/>.
        /// </summary>
        public void SetToken(FileSourceType sourceType, string token)
        {
            lock (_tokens)
            {
                _tokens[ServiceOf(sourceType)] = token;
            }
        }

        /// <summary>
        /// The source types that sign in to the same service share one token.
        /// </summary>
        private static FileSourceType ServiceOf(FileSourceType sourceType)
        {
            switch (sourceType)
            {
                case FileSourceType.GoogleDrive:
                case FileSourceType.GoogleDriveFileShared:
                case FileSourceType.GoogleSpreadsheet:
                    return FileSourceType.GoogleDrive;
                case FileSourceType.OneDrive:
                case FileSourceType.OneDriveFileShared:
                case FileSourceType.SharePoint:
                case FileSourceType.SharepointFileShared:
                case FileSourceType.Office365:
                    return FileSourceType.OneDrive;
                default:
                    return sourceType;
            }
        }
    }
}
