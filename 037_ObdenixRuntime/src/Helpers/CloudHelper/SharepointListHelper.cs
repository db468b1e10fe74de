/*
 * Wraps a SharePointAPI instance for reading SharePoint lists. The constructor rejects null
 * settings and initialises the API once, in online or on-premise mode. Both read methods then
 * build a new SharePointList per call over that shared, already initialised API. Any failure in
 * either read method, including its own argument checks, reaches the caller as a MessageException
 * that carries the original exception as its inner exception.
 */
using System.Diagnostics.CodeAnalysis;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Obdenix.Common.Exceptions;
using Obdenix.Runtime.SharePoint;

namespace Obdenix.Runtime.Helpers.CloudHelper
{
    /// <summary>
    /// Provides sharepoint access.
    /// </summary>
    public class SharepointListHelper
    {
        private readonly string _siteUrl;
        private readonly string _emailAddress;
        private readonly string _password;
        private readonly string _installationType;
        /// <summary>
        /// Created together with the helper and initialised only in the constructor; every later
        /// list read goes through this single instance.
        /// </summary>
        private readonly SharePointAPI _sharepointManager = new SharePointAPI();

        public SharepointListHelper(string siteUrl, string emailAddress, string password, string installationType)
        {
            _siteUrl = siteUrl ?? throw new ArgumentNullException(nameof(siteUrl));
            _emailAddress = emailAddress ?? throw new ArgumentNullException(nameof(emailAddress));
            _password = password ?? throw new ArgumentNullException(nameof(password));
            _installationType = installationType ?? throw new ArgumentNullException(nameof(installationType));

            // The comparison is case-sensitive, so values such as "online" or "onpremise" fall
            // through to the ArgumentOutOfRangeException branch.
            if (_installationType == "Online")
            {
                _sharepointManager.Init(siteUrl, emailAddress, password, SharePointAPI.SharePointTargetSystem.ModeSharePointOnline);
            }
            else if (_installationType == "OnPremise")
            {
                _sharepointManager.Init(siteUrl, emailAddress, password, SharePointAPI.SharePointTargetSystem.ModeSharePointOnPrem);
            }
            else
            {
                throw new ArgumentOutOfRangeException(nameof(installationType));
            }
        }

        /// <summary>
        /// Gets the sharepoint list.
        /// </summary>
        /// <param name="listName">Name of the list.</param>
        /// <param name="rows">The rows.</param>
        /// <returns></returns>
        public async Task<Dictionary<string, SharePointItem>> GetSharePointList(string listName, int rows)
        {
            try
            {
                if (string.IsNullOrEmpty(listName)) throw new ArgumentNullException(nameof(listName));
                // -1, 0 and any positive count pass this check; only values below -1 are rejected.
                if (rows < -1) throw new ArgumentOutOfRangeException(nameof(rows));

                var list = new SharePointList(_sharepointManager, listName);
                return list.LoadItems(rows, -1);
            }
            catch (Exception ex)
            {
                // The try covers the argument checks too, so a null or empty listName reaches
                // callers as a MessageException rather than an ArgumentNullException.
                throw new MessageException("Error when retrieving the sharepoint list.", ex);
            }
        }

        /// <summary>
        /// Gets the sharepoint list fields.
        /// </summary>
        /// <param name="listName">Name of the list.</param>
        public async Task<Dictionary<string, SharePointField>> GetSharePointListFields(string listName)
        {
            try
            {
                // As in GetSharePointList, this check runs inside the try, so its exception is
                // rethrown wrapped in a MessageException.
                if (string.IsNullOrEmpty(listName)) throw new ArgumentNullException(nameof(listName));

                var list = new SharePointList(_sharepointManager, listName);
                return list.LoadFields();
            }
            catch (Exception ex)
            {
                throw new MessageException("Error when retrieving sharepoint list fields.", ex);
            }
        }
    }
}
