using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Core.X509Certificates
{
    /// <summary>
    /// Add directory loading features to <see cref="X509Certificate2Collection"/>
    /// </summary>
    internal class DirectoryX509Certificate2Collection : X509Certificate2Collection
    {
        /// <summary>
        /// Gets the element at the specified index.
        /// </summary>
        /// <param name="index">
        /// Index to get
        /// </param>
        /// <returns>
        /// <see cref="DirectoryX509Certificate2"/> at index
        /// </returns>
        public new DirectoryX509Certificate2 this[int index] => (DirectoryX509Certificate2)base[index];

        /// <summary>
        /// Initializes a new instance of the <see cref="DirectoryX509Certificate2Collection"/> class.
        /// </summary>
        public DirectoryX509Certificate2Collection()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DirectoryX509Certificate2Collection"/> class.
        /// </summary>
        /// <param name="folderName">
        /// Folder with <c>*.pfx</c> files in.
        /// </param>
        public DirectoryX509Certificate2Collection(string folderName)
            : this()
        {
            this.LoadFromDirectory(folderName);
        }

        /// <summary>
        /// Load all certificates from a directory.
        /// All old Certificates will be removed.
        /// </summary>
        /// <param name="path">
        /// Folder with <c>*.pfx</c> files in.
        /// </param>
        public void LoadFromDirectory(string path)
        {
            // Clearing first means a missing folder leaves the collection empty rather than
            // unchanged.
            this.Clear();
            this.AddFromDirectory(path);
        }

        /// <summary>
        /// Add certificates from a directory to the existing Certificate collection.
        /// </summary>
        /// <param name="path">
        /// Folder with <c>*.pfx</c> files in.
        /// </param>
        public void AddFromDirectory(string path)
        {
            try
            {
                DirectoryInfo dir = new DirectoryInfo(path);
                string pw = string.Empty;
                // The password is read on the UI thread, because it comes from the view model.
                MainWindow.Current.TryRunWithDispatcher((() =>
                {
                    pw = MainWindow.Current?.ViewModel?.OldCertificatePassword;
                    if (pw == null)
                    {
                        pw = !string.IsNullOrEmpty(MainWindow.Current?.ViewModel?.Package?.Manifest?.HashedKey)
                            ? MainWindow.Current?.ViewModel?.Package?.Manifest?.Key
                            : CryptoHelper.GetObfuscationKey();
                    }
                }));
                if (dir.Exists)
                {
                    // Only files ending in .pfx are loaded; one file that fails to open with the
                    // password throws and aborts the rest, since only DirectoryNotFoundException
                    // is caught.
                    foreach (FileInfo file in dir.GetFiles("*.pfx"))
                    {
                        var newcert = new DirectoryX509Certificate2(file.FullName, pw);
                        this.Add(newcert);
                    }
                }
            }
            catch (DirectoryNotFoundException)
            {
            }
        }

        /// <summary>
        /// Export all certificates to <c>*.pfx</c> files into a directory.
        /// </summary>
        /// <param name="folderName">
        /// Folder to export.
        /// </param>
        public void ExportAllTo(string folderName)
        {
            foreach (DirectoryX509Certificate2 cert in this)
            {
                // The verbatim string keeps both backslashes, giving a doubled separator before
                // the thumbprint file name; ExportToFile appends .pfx.
                cert.ExportToFile($@"{folderName}\\{cert.Thumbprint}");
            }
        }

        /// <summary>
        /// Finds by thumbprint
        /// </summary>
        /// <param name="findThumbprint">The certificate thumbprint to search.</param>
        /// <param name="store">
        /// The certificate store the certificate must be saved in. If <c>null</c>, any store matches.
        /// </param>
        /// <returns>
        /// Returning a certificate object with a specified thumbprint.
        /// </returns>
        public DirectoryX509Certificate2 Find(string findThumbprint, StoreName? store = null)
        {
            // Thumbprints must match exactly, case included; with a store given, certificates
            // whose store is unknown never match.
            return this.Cast<DirectoryX509Certificate2>()
                       .FirstOrDefault(cert => cert.Thumbprint?.Equals(findThumbprint, StringComparison.InvariantCulture) == true 
                                            && (store == null || cert.SavedStore?.Equals(store) == true));
        }

        /// <summary>
        /// Searching index by certificate.
        /// </summary>
        /// <param name="cert">
        /// Certificate to find.
        /// </param>
        /// <returns>
        /// Returning the position of the <see cref="DirectoryX509Certificate2"/>.
        /// </returns>
        public int IndexOf(DirectoryX509Certificate2 cert)
        {
            if (cert == null)
            {
                return -1;
            }

            for (int i = 0; i < this.Count; i++)
            {
                // Matching is by thumbprint only, so a copy without private key counts as the same
                // certificate here, unlike Equals.
                if (this[i].Thumbprint.Equals(cert.Thumbprint, StringComparison.InvariantCulture))
                {
                    return i;
                }
            }

            return -1;
        }
    }
}
