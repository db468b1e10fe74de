/*
 * Exposes SharePoint list reads over one SharePointAPI connection, which the constructor sets up
 * from the site, credentials and installation type. Each call builds a fresh SharePointList on
 * that shared connection and returns its loaded items or fields, so nothing is cached between
 * calls. Any failure, including the argument checks, is rethrown as a MessageException that keeps
 * the original as its inner exception.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Obdenix.Common.Exceptions;
using Obdenix.Runtime.SharePoint;

namespace Obdenix.Runtime.Helpers.CloudHelper
{
    public class SharepointListHelper
    {
        private readonly string _siteUrl;
        private readonly string _emailAddress;
        private readonly string _password;
        private readonly string _installationType;
        /// <summary>
        /// Every list this helper creates uses this connection, and it works only after the
        /// constructor has called Init.
        /// </summary>
        private readonly SharePointAPI _sharepointManager = new SharePointAPI();


        internal SharepointListHelper(string siteUrl, string emailAddress, string password, string installationType)
        {
            _siteUrl = siteUrl ?? throw new ArgumentNullException(nameof(siteUrl));
            _emailAddress = emailAddress ?? throw new ArgumentNullException(nameof(emailAddress));
            _password = password ?? throw new ArgumentNullException(nameof(password));
            _installationType = installationType ?? throw new ArgumentNullException(nameof(installationType));

            // The string comparison is exact and case-sensitive, so only "Online" or "OnPremise"
            // pass; "online" falls through to the ArgumentOutOfRangeException.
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
        /// rows may be -1 or any non-negative count, and anything lower is rejected; items are read
        /// from offset 0. Because the method is async, validation and load errors reach the caller
        /// only when the task is awaited, already wrapped in MessageException.
        /// </summary>
        public async Task<Dictionary<string, SharePointItem>> GetSharePointList(string listName, int rows)
        {
            try
            {
                if (string.IsNullOrEmpty(listName))
                {
                    throw new ArgumentNullException(nameof(listName));
                }

                if (rows < -1)
                {
                    throw new ArgumentOutOfRangeException(nameof(rows));
                }

                var sharepointList = new SharePointList(_sharepointManager, listName);

                return sharepointList.LoadItems(rows, 0);
            }
            catch (Exception exceptionDuringListGet)
            {
                throw new MessageException("Error when retrieving the sharepoint list.", exceptionDuringListGet);
            }
        }

        /// <summary>
        /// Loads the fields with includeHiddenFields false and no filter, because those are the
        /// defaults of LoadFields.
        /// </summary>
        public async Task<Dictionary<string, SharePointField>> GetSharePointListFields(string listName)
        {
            try
            {
                if (string.IsNullOrEmpty(listName))
                {
                    throw new ArgumentNullException(nameof(listName));
                }

                var sharepointList = new SharePointList(_sharepointManager, listName);

                return sharepointList.LoadFields();
            }
            catch (Exception exceptionDuringFieldsGet)
            {
                throw new MessageException("Error when retrieving sharepoint list fields.", exceptionDuringFieldsGet);
            }
        }
    }
}
