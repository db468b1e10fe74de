/*
 * A Google Drive connection that holds a TokenResponse from the Google auth library. Validation
 * checks only that its access token is present, and a clone receives the same token object.
 */
using System;


using Google.Apis.Auth.OAuth2.Responses;

using System.ComponentModel;

using Obdenix.Designer.Json;
using Newtonsoft.Json;

using Obdenix.Designer.Views.ConnectionManager;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.ConnectionManager
{
    [DisplayName("Google Drive")]
    [DisplayIcon("pb_icon_google_drive")]
    [AssociatedDialog(typeof(EditGoogleDriveConnectionInfo))]
    public class GoogleDriveConnectionInfo : ConnectionInfo
    {
        private TokenResponse _token;
        public TokenResponse Token
        {
            get => _token;
            set => SetProperty(value, ref _token);
        }

        public GoogleDriveConnectionInfo() : base()
        {
        }

        /// <summary>
        /// Adds an error when no token or an empty access token is present.
        /// </summary>
        public void Validate(ValidationResultCollection messages)
        {
            if (String.IsNullOrEmpty(Token?.AccessToken))
                messages.AddError("AccessToken must not be empty.");
        }

        protected override object CloneOverride()
        {
            return new GoogleDriveConnectionInfo();

        }
        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<GoogleDriveConnectionInfo>(c =>
            {
                // TokenResponse is a class, so the clone shares this instance rather than getting
                // a copy; a change to the token's fields through one connection shows up in the
                // other.
                c.Token = Token;
            }));
        }
    }
}
