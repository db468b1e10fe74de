using System;
using System.Data.SqlClient;

using System.IO;
using Obdenix.Common;

namespace Obdenix.Runtime
{
    public class DirectoryX509Certificate2Collection : System.Security.Cryptography.X509Certificates.X509Certificate2Collection
    {
        public DirectoryX509Certificate2Collection() : base() { }

        public DirectoryX509Certificate2Collection(string folderName) : this() => LoadFromDirectory(folderName);

        /// <summary>
        /// Clears the collection first so it ends up holding only this folder's certificates,
        /// whereas AddFromDirectory keeps the existing ones.
        /// </summary>
        public void LoadFromDirectory(string path)
        {
            this.Clear();
            AddFromDirectory(path);
        }

        public void AddFromDirectory(string path)
        {
            // A missing folder adds nothing and raises no error.
            if(!Directory.Exists(path)) {
                return;
            }
            var di = new DirectoryInfo(path);

            string obfuscationKey = string.Empty;

            obfuscationKey = CryptoHelper.GetObfuscationKey();

            // Every .pfx file is opened with the same key; a file that cannot be opened with it
            // throws, and the files before it stay added.
            foreach (var fi in di.GetFiles("*.pfx"))
            {
                var cert = new System.Security.Cryptography.X509Certificates.X509Certificate2(fi.FullName, obfuscationKey);
                this.Add(cert);
            }
        }

        public System.Security.Cryptography.X509Certificates.X509Certificate2 Find(string findThumbprint)
        {
            foreach (var cert in this)
            {
                // Exact, case-sensitive thumbprint match: the first match is returned, or null if
                // there is none.
                if (cert.Thumbprint.Equals(findThumbprint, StringComparison.InvariantCulture))
                    return cert;
            }
            return null;
        }
    }


}
