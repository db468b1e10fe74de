using System.Collections.ObjectModel;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;

namespace Obdenix.ManagementService.CertificateManagement; 

/// <summary>
/// Holds one shared in-memory copy of the certificate file, split into hub and visualization lists.
/// Changes stay in memory until CertificatePushChangesAsync writes them out.
/// </summary>
public class CertificateManagementService
{
    
    /// <summary>
    /// Serializes only first-time setup. The null check that triggers setup runs outside it, so two
    /// callers can both run setup, and the second re-reads the file.
    /// </summary>
    private static readonly SemaphoreSlim _certificateFileSemaphore = new SemaphoreSlim(1, 1);
    /// <summary>
    /// Guards only add and remove. Reads, pushes and migrations touch the lists without it.
    /// </summary>
    private static readonly SemaphoreSlim _certificateListSemaphore = new SemaphoreSlim(1, 1);
    private static PersistCertificatesCollection? _certificates;
    private static FileInfo? _certificatesFile;
    private static readonly string _certificatesFileName = "certificates.json";
    
    /// <summary>
    /// Stores all information about the certificates in a separate file.
    /// This file is used to communicate with the hub service.
    /// </summary>
    private static async Task InitializeCertificatesAsync()
    {
        try
        {

            await _certificateFileSemaphore.WaitAsync().ConfigureAwait(false);

            var filePath = Path.Combine(StringConstants.ObdenixUserLocalStateDir, _certificatesFileName);
            var certificateFile = new FileInfo(filePath);
            if (!certificateFile.Exists)
            {
                // Creates an empty file so the read below finds zero characters and takes the
                // new-file branch.
                await using (File.Create(filePath))
                {
                    
                }

                certificateFile = new FileInfo(filePath);
            }

            _certificatesFile = certificateFile;
            // Runs inside the file semaphore. The push it may trigger sees the file and collection
            // already set, so it does not re-enter setup and cannot deadlock on the non-reentrant
            // semaphore.
            await FetchCertificatesAsync().ConfigureAwait(false);
        }
        finally
        {

            _certificateFileSemaphore.Release();
        }
    }

    /// <summary>
    /// Adds a certificate (to be fully installed at a later time by the obdenix hub service)
    /// </summary>
    public static async Task AddCertificateToListAsync(byte[] newCertificateBytes, string storeName, CertificateOrigin origin)
    {
        // Parsing happens before setup, so invalid bytes throw before the file is touched.
        var newCertificate = new X509Certificate2(newCertificateBytes);
        await ExecuteCertificateOperationAsync(async () =>
        {
            if (newCertificate.Thumbprint.IsNullOrEmpty())
            {
                throw new Exception("Thumbprint for certificate missing");
            }

            try
            {
                    
                await _certificateListSemaphore.WaitAsync().ConfigureAwait(false);

                var listToChange = GetList(origin);

                // A duplicate means the same thumbprint in the same store. Store names compare
                // case-insensitively, but thumbprints compare by exact string.
                var existing = listToChange.Any(p => p.Thumbprint == newCertificate.Thumbprint
                                                     && p.StoreName.Equals(storeName, StringComparison.OrdinalIgnoreCase));

                if (existing)
                {
                    throw new Exception("The certificate is already installed");
                }

                var newElement = new Certificate
                {
                    StoreName = storeName,
                    Issuer = newCertificate.Issuer,
                    Subject = newCertificate.Subject,
                    NotAfter = newCertificate.NotAfter,
                    NotBefore = newCertificate.NotBefore,
                    Thumbprint = newCertificate.Thumbprint,
                };
            
                listToChange.Add(newElement);
            }
            finally
            {
                _certificateListSemaphore.Release();
            }

        }).ConfigureAwait(false);

    }

    /// <summary>
    /// Removes a certificate (to be fully removed at a later time by the obdenix hub service)
    /// </summary>
    public static async Task RemoveCertificateFromListAsync(string thumbprint, CertificateOrigin origin)
    {
        await ExecuteCertificateOperationAsync(async () =>
        {
            if (thumbprint.IsNullOrEmpty())
            {
                throw new Exception("Thumbprint for certificate missing");
            }
				
            try
            {
                await _certificateListSemaphore.WaitAsync().ConfigureAwait(false);
                var fullList = GetList( origin);
                var certificate = fullList.FirstOrDefault(p => p.Thumbprint.Equals(thumbprint, StringComparison.OrdinalIgnoreCase));
                // When no entry matches, certificate is null and Remove returns false, so removing
                // an unknown thumbprint is a silent no-op.
                fullList.Remove(certificate);
            }
            finally
            {
                _certificateListSemaphore.Release();
            }

        }).ConfigureAwait(false);
    }

    /// <summary>
    /// Returns the current list of certificates
    /// </summary>
    public static async Task<IList<Certificate>> CertificatesGetAllAsync(CertificateOrigin origin)
    {
        // Hub and visualization results are read-only views over the live lists, so they reflect
        // later adds and removes. The combined result is a snapshot.
        return await ExecuteCertificateOperationAsync<IList<Certificate>>(async () =>
        {
            return origin switch
            {
                CertificateOrigin.ObdenixHub => _certificates!.HubCertificates.AsReadOnly(),
                CertificateOrigin.Visualization => _certificates!.VisualizationCertificates.AsReadOnly(),
                _ => GetCombinedCertificates(),
            };
        }).ConfigureAwait(false);
    }

    /// <summary>
    /// Pushes the changes to the physical file in the local state folder
    /// </summary>
    public static async Task CertificatePushChangesAsync()
    {
        await ExecuteCertificateOperationAsync(async () =>
        {
            // Writes the whole collection in the new two-list layout, replacing the file contents.
            await System.IO.File.WriteAllTextAsync(_certificatesFile!.FullName, JsonConvert.SerializeObject(_certificates, Formatting.Indented)).ConfigureAwait(false);
        }).ConfigureAwait(false);
    }
    
    /// <summary>
    /// Checks whether the given certificate is installed for the visualization management
    /// </summary>
    public static bool IsVisualizationCertificateAsync(string thumbprint)
    {
        // Blocks synchronously on the task despite the Async name. First use can also trigger file
        // setup here.
        return ExecuteCertificateOperationAsync<bool>(async () =>
        {
            var visualizationCertificatesList = _certificates!.VisualizationCertificates;
            return visualizationCertificatesList.Any(c => c.Thumbprint.Equals(thumbprint, StringComparison.InvariantCulture));
        }).Result;
    }

    /// <summary>
    /// Determines whether the given certificate can be removed.
    /// </summary>
    
    public static async Task<bool> CanRemoveCertificateAsync(CertificateOrigin origin, string thumbprint, StoreName storeName)
    { 
        return await ExecuteCertificateOperationAsync<bool>(async () =>
        {
            // Stored store names are compared against the enum's numeric value as text, so
            // StoreName.My is matched as "5", not as "My".
            var storeNameString = ((int)storeName).ToString();

            var isInHubList = _certificates!.HubCertificates.Any(
                c => c.Thumbprint.Equals(thumbprint) && c.StoreName.Equals(storeNameString));

            // A visualization certificate may be removed only if the hub does not list the same
            // thumbprint in the same store, so hub entries take precedence. Any other origin can
            // never remove.
            return origin switch
            {
                CertificateOrigin.ObdenixHub => isInHubList,
                CertificateOrigin.Visualization => _certificates!.VisualizationCertificates.Any(
                    c => c.Thumbprint.Equals(thumbprint) && c.StoreName.Equals(storeNameString)) &&  !isInHubList,
                _ => false,
            };
        }).ConfigureAwait(false);
    }

    /// <summary>
    /// Executes a specified operation (delegate).
    /// Ensures the certificate file and collection are initialized before execution.
    /// </summary>
    /// <param name="operation">The operation to execute, expected to modify or access certificate data.</param>
    private static async Task ExecuteCertificateOperationAsync(Func<Task>? operation)
    {
        if (operation == null)
        {
            return;
        }
        
        // The lazy setup runs on the first call to any operation. A null operation returns before
        // setup.
        if (_certificatesFile == null || _certificates == null)
        {
            await InitializeCertificatesAsync().ConfigureAwait(false);
        }

        await operation().ConfigureAwait(false);
    }

    /// <summary>
    /// Executes a specified operation (delegate),
    /// with support for operations that return a value. Ensures the certificate file and collection
    /// are initialized before execution.
    /// </summary>
    /// <typeparam name="T">The type of the value returned by the operation.</typeparam>
    /// <param name="operation">The operation to execute, expected to return a value and possibly modify certificate data.</param>
    /// <returns>The result of the executed operation.</returns>
    private static async Task<T?> ExecuteCertificateOperationAsync<T>(Func<Task<T?>>? operation)
    {
        if (operation == null)
        {
            return default;
        }

        if (_certificatesFile == null || _certificates == null)
        {
            await InitializeCertificatesAsync().ConfigureAwait(false);
        }

        return await operation().ConfigureAwait(false);
    }
    
    private static async Task FetchCertificatesAsync()
    {
        var content = await File.ReadAllTextAsync(_certificatesFile!.FullName).ConfigureAwait(false);

        // An empty file is a fresh install, so an empty two-list collection is written back at
        // once.
        if (content.IsNullOrEmpty())
        {
            _certificates = new PersistCertificatesCollection();
            await CertificatePushChangesAsync().ConfigureAwait(false);
            return;
        }
        else if (content.StartsWith('[') && content.EndsWith(']'))
        {
            var oldCertificates = JsonConvert.DeserializeObject<List<Certificate>>(content) ?? new List<Certificate>();
            _certificates = new PersistCertificatesCollection();
            _certificates.HubCertificates = oldCertificates;   
            await CertificatePushChangesAsync().ConfigureAwait(false);
        }
        else
        {
            // The new layout is read as is. A literal "null" in the file leaves the collection
            // null, so setup runs again on the next call.
            _certificates = JsonConvert.DeserializeObject<PersistCertificatesCollection>(content);
        }
    }

    /// <summary>
    /// Returns the list of certificates corresponding to the specified origin.
    /// </summary>
    /// <param name="origin">The origin context indicating which certificate list to retrieve.</param>
    /// <returns>A list of certificates based on the specified origin.</returns>
    private static IList<Certificate> GetList(CertificateOrigin origin)
    {
        // Any origin other than hub or visualization yields a read-only combined copy, so an add
        // or remove with that origin throws from the collection.
        return origin switch
        {
            CertificateOrigin.ObdenixHub => _certificates!.HubCertificates,
            CertificateOrigin.Visualization => _certificates!.VisualizationCertificates,
            _ => GetCombinedCertificates()
        };
    }

    /// <summary>
    /// Combines the Obdenix Hub and visualization certificates.
    /// </summary>
    /// <returns>A read-only collection containing the combined certificates.</returns>
    private static IList<Certificate> GetCombinedCertificates()
    {
        var certificates = new List<Certificate>();
        certificates.AddRange(_certificates!.HubCertificates);
        certificates.AddRange(_certificates!.VisualizationCertificates);
        return new ReadOnlyCollection<Certificate>(certificates);
    }

    /// <summary>
    /// This method writes the hub certificates back in the old model of one big list of certificates
    /// </summary>
    public static async Task CreateOldCertificateFileAsync()
    {
        await ExecuteCertificateOperationAsync(async () =>
        {
            // Writes only the hub list as a bare array, in the old layout. The visualization
            // entries are dropped from the file but stay in memory.
            await System.IO.File.WriteAllTextAsync(_certificatesFile!.FullName, 
                JsonConvert.SerializeObject(_certificates!.HubCertificates, Formatting.Indented)).ConfigureAwait(false);
        }).ConfigureAwait(false);
    }

    /// <summary>
    /// This method copies the old model of one big list of certificates in a new object with two lists
    /// This is a migration for the two certificate usages: for managementservices and for obdenix hub service 
    /// </summary>
    public static async Task CreateNewCertificateFileAsync()
    {
        await ExecuteCertificateOperationAsync(async () =>
        {
            // Replaces the visualization list with the server's list instead of merging, then
            // writes the two-list layout.
            var visualizationCertificates = await Program.ManagementServer.GetVisualizationCertificatesAsync().ConfigureAwait(false);
            _certificates!.VisualizationCertificates = visualizationCertificates;
            await System.IO.File.WriteAllTextAsync(_certificatesFile!.FullName, 
                JsonConvert.SerializeObject(_certificates, Formatting.Indented)).ConfigureAwait(false);
        }).ConfigureAwait(false);
    }
}
