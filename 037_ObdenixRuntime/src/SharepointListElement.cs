/*
 * Reads the rows of a SharePoint list through SharepointListHelper, using the site URL, account
 * e-mail, password, list name and installation type read from XML. Each reload creates a new
 * helper and fetches up to MaxItems items under a lock shared by all instances. It then maps each
 * item's values to the columns by position, converting them for Number and Boolean columns.
 * LoadDataFromXml decrypts the stored password, and Validate requires all five settings to be
 * non-blank.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml.Linq;
using Obdenix.Common;
using Obdenix.Common.Core.ThreadHandling;
using Obdenix.Common.Logging;
using Obdenix.Runtime.Helpers.CloudHelper;
using Obdenix.Runtime.SharePoint;

namespace Obdenix.Runtime
{
    //Sharepoint List Element

    public class SharepointListElement : ReloadableListElement
    {
        /// <summary>
        /// Static, so list fetches are serialized across every instance, not just across reloads of
        /// the same element.
        /// </summary>
        private static readonly AsyncLock _locker = new AsyncLock();
        private SharepointListHelper _helper;

        public string EmailAddress { get; set; }

        public string Password { get; set; }

        public string SharePointSiteUrl { get; set; }

        public string SharepointListName { get; set; }

        public string SharepointInstallationType { get; set; }

        protected override async Task<bool> ReloadOverrideAsync(Guid? flowId = null)
        {
            // A new helper is built from the current property values on each reload, so edits to
            // the settings apply at the next reload.
            _helper = new SharepointListHelper(SharePointSiteUrl, EmailAddress, Password, SharepointInstallationType);

            Dictionary<string, SharePointItem> spItems = null;
            using (await _locker.LockAsync())
            {
                // Only the dictionary's values are used below, in the dictionary's enumeration
                // order; its keys are ignored.
                spItems = await _helper.GetSharePointList(SharepointListName, Convert.ToInt32(MaxItems));
            }

            string hash = string.Empty;
            foreach (SharePointItem oItem in spItems.Values)
            {
                foreach (var item in oItem.AllValues)
                {
                    hash += item;
                }
            }

            ObjectElementCollection objectElements = new ObjectElementCollection();

            foreach (SharePointItem sharePointItem in spItems.Values)
            {
                try
                {
                    ObjectElement objectElement = new ObjectElement();
                    // Values are matched by index: column i takes AllValues[i], so the column
                    // order must follow the order of the helper's values. An item with too few
                    // values throws inside the try.
                    for (int i = 0; i < Columns.Count; i++)
                    {
                        ListElementColumn c = Columns[i];

                        if (c.DataType == ListElementColumnDataType.Number)
                        {
                            // An empty Number value becomes 0. Non-integer text such as '1.5'
                            // throws FormatException, and that item is skipped.
                            string numberValue = string.IsNullOrEmpty(sharePointItem.AllValues[i]) ? "0" : sharePointItem.AllValues[i];
                            objectElement.Add(c.CreateProperty(Convert.ToInt32(numberValue)));
                        }
                        else if (c.DataType == ListElementColumnDataType.Boolean)
                        {
                            // Convert.ToBoolean accepts only 'true' or 'false' text in any case,
                            // and gives false for null. Empty or other text throws and drops the
                            // item.
                            objectElement.Add(c.CreateProperty(Convert.ToBoolean(sharePointItem.AllValues[i])));
                        }
                        else
                        {
                            objectElement.Add(c.CreateProperty(sharePointItem.AllValues[i]));
                        }
                    }

                    objectElements.Add(objectElement);
                }
                catch (Exception ex)
                {
                    // A failing item is logged and left out, and the reload still returns true
                    // with the remaining items.
                    Log.Error(ex);
                }
            }

            Items = objectElements;

            return true;
        }

        protected override void Validate()
        {
            if (EmailAddress.IsNullOrWhiteSpace())
            {
                throw new InvalidOperationException($"EmailAddress is empty");
            }

            if (Password.IsNullOrWhiteSpace())
            {
                throw new InvalidOperationException($"Password is empty");
            }

            if (SharePointSiteUrl.IsNullOrWhiteSpace())
            {
                throw new InvalidOperationException($"SharePointSiteUrl is empty");
            }

            if (SharepointListName.IsNullOrWhiteSpace())
            {
                throw new InvalidOperationException($"SharepointListName is empty");
            }

            if (SharepointInstallationType.IsNullOrWhiteSpace())
            {
                throw new InvalidOperationException($"SharepointInstallationType is empty");
            }
        }

        public override void LoadDataFromXml(XElement element)
        {
            base.LoadDataFromXml(element);

            foreach (XElement element1 in element.Elements())
            {
                if (element1.Name.LocalName.Equals("EmailAddress", StringComparison.Ordinal))
                {
                    EmailAddress = element1?.Value ?? string.Empty;
                }
                else if (element1.Name.LocalName.Equals("Password", StringComparison.Ordinal))
                {
                    // If decryption fails, Password keeps its previous value, and Validate rejects
                    // it if it is still blank.
                    if (CryptoHelper.TryDecryptText(element1?.Value ?? string.Empty, out var pwd))
                    {
                        Password = pwd;
                    }
                }
                else if (element1.Name.LocalName.Equals("SharePointSiteUrl", StringComparison.Ordinal))
                {
                    SharePointSiteUrl = element1?.Value ?? string.Empty;
                }
                else if (element1.Name.LocalName.Equals("SharepointListName", StringComparison.Ordinal))
                {
                    SharepointListName = element1?.Value ?? string.Empty;
                }
                else if (element1.Name.LocalName.Equals("SharepointInstallationType", StringComparison.Ordinal))
                {
                    SharepointInstallationType = element1?.Value ?? string.Empty;
                }
            }
        }

        public static SharepointListElement FromXml(XElement element)
        {
            return FromXml<SharepointListElement>(new SharepointListElement(), element, "SharepointList");
        }
    }
}
