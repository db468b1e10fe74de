/*
 * Google Sheet connection holding a refresh token, a file identifier and a display name. Each
 * setter turns null into an empty string, so they are never null after construction. The token is
 * written to JSON through PasswordJsonConverter. Like every other writable string property except
 * Id and Name, all three are also covered by the collection-wide encryption.
 */
using System.ComponentModel;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.DataModels.ConnectionManager;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Json;
using Obdenix.Designer.Views.ConnectionManager;
using Newtonsoft.Json;

namespace Obdenix.Designer.ConnectionManager
{
    [AssociatedDialog(typeof(EditGoogleSpreadsheetConnectionInfo))]
    [DisplayName("Google Sheet")]
    [DisplayIcon("pb_datasource_google_spreadsheets")]
    internal class GoogleSpreadsheetConnectionInfo : ConnectionInfo
    {
        private string _displayName;

        private string _fileIdentifier;

        private string _refreshToken;

        public GoogleSpreadsheetConnectionInfo()
            : base()
        {
            RefreshToken = string.Empty;
            FileIdentifier = string.Empty;
            DisplayName = string.Empty;
        }

        /// <summary>
        /// JSON output of this property goes through the password converter instead of the default
        /// string handling.
        /// </summary>
        [JsonConverter(typeof(PasswordJsonConverter))]
        public string RefreshToken
        {
            get
            {
                return _refreshToken;
            }
            set { this.SetProperty(value ?? string.Empty, ref _refreshToken); }
        }

        public string FileIdentifier
        {
            get
            {
                return _fileIdentifier;
            }
            set { this.SetProperty(value ?? string.Empty, ref _fileIdentifier); }
        }

        public string DisplayName
        {
            get
            {
                return _displayName;
            }
            set { this.SetProperty(value ?? string.Empty, ref _displayName); }
        }

        protected override object CloneOverride()
        {
            return new GoogleSpreadsheetConnectionInfo();
        }

        /// <summary>
        /// Clones the properties of this object to another.
        /// </summary>
        /// <param name="clone">Another instance where the properties were copied.</param>
        /// <returns>Clone.</returns>
        protected override object CloneProperties(object clone)
        {
            // Copies the three sheet fields onto the fresh instance from CloneOverride, then lets
            // the base copy the shared connection fields.
            return base.CloneProperties(clone.As<GoogleSpreadsheetConnectionInfo>(c =>
            {
                c.RefreshToken = RefreshToken;
                c.FileIdentifier = FileIdentifier;
                c.DisplayName = DisplayName;
            }));
        }
    }
}
