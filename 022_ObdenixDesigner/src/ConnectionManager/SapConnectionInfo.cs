/*
 * Holds the SAP settings shared by the direct RFC and gateway variants: access type, client and
 * language. The static factories map an access type to the matching concrete subclass, optionally
 * stamping an Id, and CloneFromAccessType clones this instance and casts the copy to the subclass
 * named by AccessType. Each subclass's CloneProperties copies its own fields and then calls this
 * one, which copies the shared fields before handing on to ConnectionInfo.
 */
namespace Obdenix.Designer.ConnectionManager
{
    using Views.ConnectionManager;
    using Core;
    using DataModels;
    using System;
    using System.ComponentModel;

    [AssociatedDialog(typeof(EditSapConnectionInfo)), DisplayNameAttribute("SAP"), DisplayIcon("pb_datasource_sap")]
    internal abstract class SapConnectionInfo : ConnectionInfo
    {
        #region private fields
        private SapAccessType _accessType;
        private string _client;
        private string _language;

        #endregion

        #region public properties
        /// <summary>
        /// Gets or sets the type of the access.
        /// </summary>
        /// <value>
        /// The type of the access.
        /// </value>
        public SapAccessType AccessType
        {
            get => _accessType;
            set => SetProperty(value, ref _accessType, nameof(AccessType));
        }

        public string Client
        {
            get => _client;
            // A null value is stored as an empty string, so callers such as the direct RFC variant
            // can Trim the value without a null check.
            set => SetProperty(value ?? string.Empty, ref _client, nameof(Client));
        }

        public string Language
        {
            get => _language;
            set => SetProperty(value ?? string.Empty, ref _language, nameof(Language));
        }

        #endregion
        #region constructor
        public SapConnectionInfo()
        {
            Client = string.Empty;
            // New connections default to the language "EN"; the client starts empty.
            Language = "EN";
        }

        #endregion

        #region public methods

        /// <summary>
        /// Only DirectRfc and Gateway are mapped; any other access type throws.
        /// </summary>
        public static SapConnectionInfo CreateFromAccessType(SapAccessType accessType)
        {
            return accessType switch
            {
                SapAccessType.DirectRfc => new SapDirectRfcConnectionInfo(),
                SapAccessType.Gateway => new SapGatewayConnectionInfo(),
                _ => throw new ArgumentOutOfRangeException(ResourcesHelper.GetValue("_General_CannotCreateSAPConnectionFor_0_", accessType)),
            };
        }

        public static SapConnectionInfo CreateFromAccessType(SapAccessType accessType, string id)
        {
            // A null or empty id falls back to the parameterless overload, so the new instance
            // keeps whatever Id the base constructor gives it.
            if (string.IsNullOrEmpty(id))
                return CreateFromAccessType(accessType);

            return accessType switch
            {
                SapAccessType.DirectRfc => new SapDirectRfcConnectionInfo() { Id = id, },
                SapAccessType.Gateway => new SapGatewayConnectionInfo() { Id = id, },
                _ => throw new ArgumentOutOfRangeException(ResourcesHelper.GetValue("_General_CannotCreateSAPConnectionFor_0_", accessType)),
            };
        }

        public SapConnectionInfo CloneFromAccessType()
        {
            // The cast returns null if the runtime type does not match AccessType, for example a
            // gateway instance whose AccessType was changed to DirectRfc.
            return AccessType switch
            {
                SapAccessType.DirectRfc => Clone() as SapDirectRfcConnectionInfo,
                SapAccessType.Gateway => Clone() as SapGatewayConnectionInfo,
                _ => throw new InvalidOperationException(ResourcesHelper.GetValue("_General_CannotCreateSAPConnectionFor_0_", AccessType)),
            };
        }
        #endregion

        #region protected methods

        /// <summary>
        /// Overridden. Makes a deep copy of the provided instance using a specified implementation strategy.
        /// </summary>
        /// <param name="clone">An instance to be copied.</param>
        /// <returns>A copy of the object that implements the specified way of cloning, or null if duplicating an object 
        /// using this copy strategy is impossible.</returns>
        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<SapConnectionInfo>(c =>
                                                            {
                                                                // The subclass constructor already sets AccessType
                                                                // on the fresh clone, but copying it keeps the value
                                                                // of an instance whose AccessType was changed later.
                                                                c.AccessType = AccessType;
                                                                c.Client = Client;
                                                                c.Language = Language;
                                                            }));
        }
        #endregion
    }
}
