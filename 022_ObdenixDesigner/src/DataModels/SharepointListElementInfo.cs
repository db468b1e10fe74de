/*
 * Models a list element that reads a SharePoint list, holding the account email, password, site
 * address, list name and installation type. All five are plain strings that store null as empty,
 * are copied on clone and are written as XML elements after the base settings.
 */
using Newtonsoft.Json;
using Obdenix.Common;
using Obdenix.Designer.Core;
using Obdenix.Designer.Json;
using System.Xml;
using License = Obdenix.Runtime.License;

namespace Obdenix.Designer.DataModels
{    
    [DisplayIcon("pb_datasource_sharepoint")]
    internal class SharepointListElementInfo : ReloadableListElementInfo
    {
        private string? _emailAddress;
        private string? _password;
        private string? _sharePointSiteUrl;
        private string? _sharepointListName;
        private string? _sharepointInstallationType;

        public string? EmailAddress { get => _emailAddress; set => SetProperty(value ?? string.Empty, ref _emailAddress); }

        /// <summary>
        /// For JSON the password goes through PasswordJsonConverter.
        /// </summary>
        [JsonConverter(typeof(PasswordJsonConverter))]
        public string? Password { get => _password; set => SetProperty(value ?? string.Empty, ref _password); }
        public string? SharePointSiteUrl { get => _sharePointSiteUrl; set => SetProperty(value ?? string.Empty, ref _sharePointSiteUrl); }
        public string? SharepointListName { get => _sharepointListName; set => SetProperty(value ?? string.Empty, ref _sharepointListName); }
        public string? SharepointInstallationType { get => _sharepointInstallationType; set => SetProperty(value ?? string.Empty, ref _sharepointInstallationType); }

        public SharepointListElementInfo()
            : this(null)
        {
        }

        public SharepointListElementInfo(string? name)
            : base(name)
        {
            // This is the only element in these files that also allows the Basic license.
            Licenses = new[] { License.Basic, License.Professional, License.Enterprise, License.Community };
        }

        protected override object CloneOverride()
        {
            return new SharepointListElementInfo();
        }

        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<SharepointListElementInfo>(c =>
            {
                c.EmailAddress = EmailAddress;
                // The password is copied as held in memory, without encryption.
                c.Password = Password;
                c.SharePointSiteUrl = SharePointSiteUrl;
                c.SharepointListName = SharepointListName;
                c.SharepointInstallationType = SharepointInstallationType;
            }));
        }

        protected override void WriteXmlElements(XmlTextWriter writer)
        {
            base.WriteXmlElements(writer);

            writer.WriteElementString("EmailAddress", EmailAddress);
            // In XML the password is written through CryptoBase.EncryptText rather than as stored;
            // the other values are written as they are.
            writer.WriteElementString("Password", CryptoBase.EncryptText(Password));
            writer.WriteElementString("SharePointSiteUrl", SharePointSiteUrl);
            writer.WriteElementString("SharepointListName", SharepointListName);
            writer.WriteElementString("SharepointInstallationType", SharepointInstallationType);
        }
    }
}
