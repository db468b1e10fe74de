/*
 * Holds OPC UA application instance settings: application URI, server certificate acceptance
 * flags, minimum key size, nonce length and a client certificate. The certificate is kept by its
 * thumbprint, and that string is what gets cloned, compared in Equals and required by Validate.
 * The certificate object itself is excluded from JSON and is fetched through X509CertificateHelper
 * from a store under the main window's temporary package folder. Setting the certificate adds it
 * to that store when it is missing and rewrites the thumbprint, so the two stay linked through
 * that setter.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;
using Obdenix.Common;
using Obdenix.Designer.Core.X509Certificates;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.DataModels
{
    public class OpcUaListElementApplicationInstanceInfo : InfoObject
    {
        #region member

        private string _applicationUri;
        private bool _autoAcceptServerCertificates;
        private bool _trustAllServerCertificates;
        private bool _rejectSha1SignedCertificates;
        private ushort _minimumCertificateKeySize;
        private ushort _nonceLength;
        private string _clientCertificateThumbprint;
        private DirectoryX509Certificate2 _clientCertificate;
        /// <summary>
        /// Held separately from ClientCertificate: Equals skips it and CloneProperties does not
        /// copy it.
        /// </summary>
        private DirectoryX509Certificate2 _storedClientCertificate;

        #endregion

        #region Properties

        public string ApplicationURI
        {
            get { return _applicationUri; }
            set { SetProperty(value, ref _applicationUri, nameof(ApplicationURI)); }
        }

        public bool AutoAcceptServerCertificates
        {
            get { return _autoAcceptServerCertificates; }
            set { SetProperty(value, ref _autoAcceptServerCertificates, nameof(AutoAcceptServerCertificates)); }
        }

        public bool TrustAllServerCertificates
        {
            get { return _trustAllServerCertificates; }
            set { SetProperty(value, ref _trustAllServerCertificates, nameof(TrustAllServerCertificates)); }
        }

        public bool RejectSHA1SignedCertificates
        {
            get { return _rejectSha1SignedCertificates; }
            set { SetProperty(value, ref _rejectSha1SignedCertificates, nameof(RejectSHA1SignedCertificates)); }
        }

        public ushort MinimumCertificateKeySize
        {
            get { return _minimumCertificateKeySize; }
            set { SetProperty(value, ref _minimumCertificateKeySize, nameof(MinimumCertificateKeySize)); }
        }

        public ushort NonceLength
        {
            get { return _nonceLength; }
            set { SetProperty(value, ref _nonceLength, nameof(NonceLength)); }
        }

        public string ClientCertificateThumbprint
        {
            get { return _clientCertificateThumbprint; }
            set { SetProperty(value, ref _clientCertificateThumbprint, nameof(ClientCertificateThumbprint)); }
        }

        [JsonIgnore]
        public DirectoryX509Certificate2 ClientCertificate
        {
            get
            {
                // Loaded on first read from the OPC UA personal store under the main window's
                // temporary package folder, using the stored thumbprint. If nothing is found, the
                // field stays null and the next read looks again. Changing
                // ClientCertificateThumbprint alone leaves an already loaded certificate in place.
                if (_clientCertificate == null && !string.IsNullOrEmpty(ClientCertificateThumbprint))
                {
                    _clientCertificate = X509CertificateHelper.GetCertificate(CertificateType.OPCUA, StoreName.My, MainWindow.Current.ViewModel.TempPackageFolderPath, ClientCertificateThumbprint);
                }

                return _clientCertificate;
            }
            set 
            {
                SetProperty(value, ref _clientCertificate, nameof(ClientCertificate));

                // A non-null certificate is looked up by its own thumbprint in the same store and
                // added only when absent, so assigning the same certificate twice adds it once.
                if (value != null)
                {
                    string targerFolderPath = MainWindow.Current.ViewModel.TempPackageFolderPath;

                    var dbCert = X509CertificateHelper.GetCertificate(CertificateType.OPCUA, StoreName.My, targerFolderPath, _clientCertificate.Thumbprint);

                    if (dbCert == null)
                    {
                        X509CertificateHelper.AddCertificate(CertificateType.OPCUA, StoreName.My, targerFolderPath, _clientCertificate);
                    }
                }
                
                // The thumbprint follows the certificate, so assigning null clears it and makes
                // Validate report a missing client certificate.
                ClientCertificateThumbprint = _clientCertificate?.Thumbprint;
            }
        }

        public DirectoryX509Certificate2 StoredClientCertificate
        {
            get { return _storedClientCertificate; }
            set { SetProperty(value, ref _storedClientCertificate, nameof(StoredClientCertificate)); }
        }

        #endregion

        /// <summary>
        /// ClientCertificateThumbprint is left null, so a fresh instance fails Validate until a
        /// certificate is set.
        /// </summary>
        public OpcUaListElementApplicationInstanceInfo()
        {
            ApplicationURI                  = "urn:Obdenix:Runtime";
            AutoAcceptServerCertificates    = true;
            TrustAllServerCertificates      = false;
            RejectSHA1SignedCertificates    = false;
            MinimumCertificateKeySize       = 0;
            NonceLength                     = 32;

            SetUnchanged();
        }

        /// <summary>
        /// Compares every public property found by reflection, inherited ones included, except the
        /// two certificate objects. Two nulls count as equal, and a null on this side against a
        /// value on the other does not; values use their own Equals, so strings compare by content.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            foreach (var item in GetType().GetProperties())
            {
                if (item.Name.Equals("ClientCertificate") || item.Name.Equals("StoredClientCertificate")) continue;

                var property1 = item.GetValue(this);
                var property2 = item.GetValue(obj);

                if (property1 == null && property2 != null)
                {
                    return false;
                }

                if (property1 != null && !property1.Equals(property2))
                {
                    return false;
                }
            }

            return true;
        }

        override protected object CloneOverride()
        {
            return new OpcUaListElementApplicationInstanceInfo(); 
        }

        /// <summary>
        /// Copies the thumbprint but neither certificate object. The clone's ClientCertificate
        /// getter therefore loads the certificate from the store on first read, and
        /// StoredClientCertificate is not carried over.
        /// </summary>
        override protected object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<OpcUaListElementApplicationInstanceInfo>(clone =>
            {
                clone.ApplicationURI                = ApplicationURI;
                clone.ClientCertificateThumbprint   = ClientCertificateThumbprint;
                clone.AutoAcceptServerCertificates  = AutoAcceptServerCertificates;
                clone.TrustAllServerCertificates    = TrustAllServerCertificates;
                clone.RejectSHA1SignedCertificates  = RejectSHA1SignedCertificates;
                clone.MinimumCertificateKeySize     = MinimumCertificateKeySize;
                clone.NonceLength                   = NonceLength;
            })); 
        }

        /// <summary>
        /// Only the URI and the thumbprint are required; the certificate itself is neither loaded
        /// nor checked here.
        /// </summary>
        public override void Validate(ValidationResultCollection messages)
        {
            base.Validate(messages);

            if (ApplicationURI.IsNullOrWhiteSpace())
            {
                messages.AddError(ResourcesHelper.GetValue(@"OpcUaListElementApplicationInstanceInfo_ApplicationInstanceURIMustBeDefinedForOPCUAList_"));
            }
            if (ClientCertificateThumbprint.IsNullOrWhiteSpace())
            {
                messages.AddError(ResourcesHelper.GetValue(@"_General_AClientCertificateIsNecessaryForOPCUAList_"));
            }
        }
    }
}
