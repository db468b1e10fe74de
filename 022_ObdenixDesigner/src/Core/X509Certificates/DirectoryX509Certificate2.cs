using System;
using System.ComponentModel;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Core.X509Certificates
{
    /// <summary>
    /// Adds directory and different property-features to <see cref="X509Certificate2"/>.
    /// </summary>
    [Serializable]
    public class DirectoryX509Certificate2 : X509Certificate2, INotifyPropertyChanged
    {
        /// <summary>
        /// The store name to saved this certificate.
        /// </summary>
        private StoreName? _savedStore;

        /// <summary>
        /// Gets or sets the store name to saved this certificate.
        /// </summary>
        public StoreName? SavedStore
        {
            get => _savedStore;
            set
            {
                // The field is assigned before the event is raised, so handlers that read
                // SavedStore during the event see the new value.
                if (PropertyChanged != null && _savedStore != value)
                {
                    _savedStore = value;
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(this.SavedStore)));
                }

                _savedStore = value;
            }
        }

        /// <summary>
        /// The filepath.
        /// </summary>
        private string _fileName;

        /// <summary>
        /// Gets or sets the storage filename.
        /// </summary>
        public string FileName
        {
            get => _fileName;
            set
            {
                this._fileName = value;
                // Setting the file name always recomputes the store from the path, so a store set
                // earlier by hand is overwritten.
                this.SavedStore = X509CertificateHelper.GetCertificateStoreFromPath(value);
            }
        }

        /// <summary>
        /// Event occours where a property done changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="DirectoryX509Certificate2"/> class.
        /// </summary>
        /// <param name="fileName">
        /// Name of the file.
        /// </param>
        public DirectoryX509Certificate2(string fileName)
            : this(fileName, "")
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DirectoryX509Certificate2"/> class.
        /// </summary>
        /// <param name="bytes">
        /// Byte array range.
        /// </param>
        public DirectoryX509Certificate2(byte[] bytes)
            : base(bytes, "", X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DirectoryX509Certificate2"/> class.
        /// </summary>
        /// <param name="cert">
        /// X509Certificate2 object
        /// </param>
        public DirectoryX509Certificate2(X509Certificate2 cert)
            : base(cert)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DirectoryX509Certificate2"/> class.
        /// </summary>
        /// <param name="bytes">
        /// Byte array range.
        /// </param>
        /// <param name="password">
        /// Password for private key.
        /// </param>
        public DirectoryX509Certificate2(byte[] bytes, string password)
            : base(bytes, password, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DirectoryX509Certificate2"/> class.
        /// </summary>
        /// <param name="fileName">
        /// Name of the file.
        /// </param>
        /// <param name="password">
        /// Password for private key.
        /// </param>
        public DirectoryX509Certificate2(string fileName, string password)
            : base(fileName, password, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet)
        {
            // Only this constructor records the source path; the byte and certificate constructors
            // leave FileName and SavedStore null.
            FileName = fileName;
        }

        /// <summary>
        /// Saves a certificate to a file.
        /// </summary>
        /// <param name="fileName">
        /// Name of the file.
        /// </param>
        public void ExportToFile(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException(nameof(fileName));
            }

            // The path must contain a backslash, otherwise LastIndexOf returns -1 and Substring
            // throws; only backslash separators are recognised.
            var dirInfo = Directory.CreateDirectory(fileName.Substring(0, fileName.LastIndexOf('\\')));

            FileName = fileName.EndsWith(".pfx", StringComparison.InvariantCultureIgnoreCase) ? fileName : fileName + ".pfx";

            // An explicit old password wins; otherwise the package key is used when a hashed key
            // exists, else the fallback key, so exports and loads must resolve the same password.
            var pw = MainWindow.Current?.ViewModel?.OldCertificatePassword;
            if (pw == null)
            {
                pw = !string.IsNullOrEmpty(MainWindow.Current?.ViewModel?.Package?.Manifest?.HashedKey)
                    ? MainWindow.Current?.ViewModel?.Package?.Manifest?.Key
                    : CryptoHelper.GetObfuscationKey();
            }

            // Every file in the folder is opened with this password, not only .pfx files; any
            // unreadable or differently protected file there is skipped.
            foreach (var file in dirInfo.GetFiles())
            {
                X509Certificate2 loaded;
                try
                {
                    loaded = new X509Certificate2(file.FullName, pw);
                }
                catch (CryptographicException)
                {
                    continue;
                }

                using (var cert = loaded)
                {
                    if (cert != null && Thumbprint.Equals(cert.Thumbprint, StringComparison.InvariantCulture))
                    {
                        // An equal copy is only skipped when it is at least as complete; a copy
                        // without private key is still rewritten if this one has one.
                        if (cert.HasPrivateKey || !HasPrivateKey)
                        {
                            return;
                        }
                    }
                }
            }

            // Create a file and open it for writing
            var buffer = Export(X509ContentType.Pfx, pw);
            // A .pfx extension is added when missing, so a name such as a bare thumbprint becomes
            // "thumbprint.pfx".
            using (FileStream fs = File.Open(fileName.EndsWith(".pfx", StringComparison.InvariantCultureIgnoreCase) ? fileName : fileName + ".pfx", FileMode.Create, FileAccess.Write, FileShare.Write))
            {
                // write to filestream
                fs.Write(buffer, 0, buffer.Length);
                fs.Close();
                
            }
        }

        /// <summary>
        /// Saves a certificate to a file and specify the path in the object.
        /// </summary>
        /// <param name="fileName">
        /// Name of the file.
        /// </param>
        /// <param name="password">
        /// Password that protects a PFX file.
        /// </param>
        public void SaveToCertFile(string fileName, string password = null)
        {
            // The file is written first, so if export fails FileName keeps its previous value.
            this.ExportToCertFile(fileName, password);
            FileName = fileName;
        }

        /// <summary>
        /// Saves a certificate to a file.
        /// </summary>
        /// <param name="fileName">
        /// Name of the file.
        /// </param>
        /// <param name="password">
        /// Password that protects a PFX file.
        /// </param>
        public void ExportToCertFile(string fileName, string password = null)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException(nameof(fileName));
            }

            // Without a dot, LastIndexOf gives -1 and the whole file name is taken as the
            // extension.
            var lastIndex = fileName.LastIndexOf(".", System.StringComparison.InvariantCulture) + 1;

            var fileExtension = fileName.Substring(lastIndex, fileName.Length - lastIndex);

            // Only the exact lowercase "pfx" selects PFX; "PFX" and every other extension export a
            // certificate without private key.
            var type = fileExtension == "pfx" ? X509ContentType.Pfx : X509ContentType.Cert;

            Directory.CreateDirectory(fileName.Substring(0, fileName.LastIndexOf('\\')));

            // A PFX carries the private key and is protected by the password given.
            var buffer = Export(type, password);

            // Create a file and open it for writing
            using (FileStream fs = File.Open(fileName, FileMode.Create))
            {
                // write to filestream
                fs.Write(buffer, 0, buffer.Length);
                fs.Close();
            }
        }

        /// <summary>
        /// Determines whether the specified certificate is equal to the current certificate.
        /// </summary>
        /// <param name="cert">Object to copare</param>
        /// <returns>
        /// Returns <c>true</c> if objects are equal else <c>false</c>
        /// </returns>
        public override bool Equals(object cert)
        {
            // Plain X509Certificate2 instances never compare equal to this class, even with the
            // same data.
            var dirX509Cert = !(cert is DirectoryX509Certificate2 cert2) ? null : cert2;

            // Copies with and without private key are treated as different, so equal data alone
            // does not match. GetHashCode is not overridden to match.
            return dirX509Cert != null && (base.Equals(cert) && dirX509Cert.HasPrivateKey == this.HasPrivateKey);
        }
    }
}
