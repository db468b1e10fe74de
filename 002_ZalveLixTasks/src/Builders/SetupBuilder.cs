using Microsoft.Win32;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;
using ZalveLix.Tasks.Services;
using ZalveLix.Tasks.Tasks.Archives;
using ZalveLix.Tasks.Tasks.Certificates;
using ZalveLix.Tasks.Tasks.Commands;
using ZalveLix.Tasks.Tasks.Config;
using ZalveLix.Tasks.Tasks.FileAssociations;
using ZalveLix.Tasks.Tasks.FileOperations;
using ZalveLix.Tasks.Tasks.Manifest;
using ZalveLix.Tasks.Tasks.Process;
using ZalveLix.Tasks.Tasks.Registry;
using ZalveLix.Tasks.Tasks.Services;
using ZalveLix.Tasks.Tasks.Shortcuts;
using ZalveLix.Tasks.Tasks.SystemOperations;
using System.Diagnostics;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Cryptography.X509Certificates;

namespace ZalveLix.Tasks.Builders;

/// <summary>
/// Fluent builder for creating setup workflows.
/// </summary>
public class SetupBuilder
{
    /// <summary>
    /// Every task-adding method delegates to this runner, so task order is the order of the builder
    /// calls.
    /// </summary>
    private readonly SetupTaskRunner _runner;

    /// <summary>
    /// Initializes a new instance of the <see cref="SetupBuilder"/> class.
    /// </summary>
    public SetupBuilder() : this(new TaskContext())
    {
    }

    /// <summary>
    /// Uninstall tasks placed before the tasks returned by <see cref="GetUninstallTasks"/>
    /// when <see cref="SaveUninstallManifest"/> persists the manifest.
    /// </summary>
    private readonly List<ISetupTask> _uninstallPrependTasks = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="SetupBuilder"/> class with an existing context.
    /// </summary>
    /// <param name="context">The task context to use.</param>
    public SetupBuilder(ITaskContext context)
    {
        // The context is passed in, not copied, so builders created from Context share one
        // variable store.
        _runner = new SetupTaskRunner(context);
    }

    /// <summary>
    /// Gets the underlying SetupTaskRunner.
    /// </summary>
    public SetupTaskRunner Runner => _runner;

    /// <summary>
    /// Gets the shared context.
    /// </summary>
    public ITaskContext Context => _runner.Context;

    // Variable tasks

    /// <summary>
    /// Sets a variable.
    /// </summary>
    /// <param name="name">Variable name.</param>
    /// <param name="value">Variable value.</param>
    /// <returns>The builder instance for chaining.</returns>
    public SetupBuilder SetVariable(string name, string value)
    {
        // Goes straight to the runner's SetVariable instead of queuing a task like the other
        // methods.
        _runner.SetVariable(name, value);
        return this;
    }

    // File operation tasks

    /// <summary>
    /// Deletes files from a directory.
    /// </summary>
    /// <param name="directory">Directory to search.</param>
    /// <param name="pattern">File name pattern (supports wildcards).</param>
    /// <param name="recursive">Whether to search recursively.</param>
    /// <returns>The builder instance for chaining.</returns>
    public SetupBuilder DeleteFiles(string directory, string pattern, bool recursive = false)
    {
        _runner.AddTask(new DeleteFilesTask(directory, pattern, recursive));
        return this;
    }

    /// <summary>
    /// Deletes a directory and all its contents.
    /// </summary>
    /// <param name="directory">Directory to delete.</param>
    /// <returns>The builder instance for chaining.</returns>
    public SetupBuilder DeleteDirectory(string directory)
    {
        _runner.AddTask(new DeleteDirectoryTask(directory));
        return this;
    }

    /// <summary>
    /// Renames a directory with error handling.
    /// </summary>
    /// <param name="sourceDir">Source directory path.</param>
    /// <param name="targetDir">Target directory path.</param>
    /// <param name="continueOnFailure">Whether to continue on failure.</param>
    /// <returns>The builder instance for chaining.</returns>
    public SetupBuilder RenameDirectory(string sourceDir, string targetDir, bool continueOnFailure = false)
    {
        _runner.AddTask(new RenameDirectoryTask(sourceDir, targetDir, continueOnFailure));
        return this;
    }

    /// <summary>
    /// Deletes a directory after a delay.
    /// </summary>
    /// <param name="directory">Directory to delete.</param>
    /// <param name="delaySeconds">Delay in seconds before deletion (default: 2).</param>
    /// <param name="deleteCurrentExecutable">Whether to delete current executable before directory deletion.</param>
    /// <returns>The builder instance for chaining.</returns>
    public SetupBuilder DeleteDirectoryDeferred(string directory, int delaySeconds = 2, bool deleteCurrentExecutable = false)
    {
        // Only the constructor takes the delay, so the executable flag is set through the
        // initializer.
        _runner.AddTask(new DeferredDeleteDirectoryTask(directory, delaySeconds)
        {
            DeleteCurrentExecutable = deleteCurrentExecutable
        });
        return this;
    }

    /// <summary>
    /// Copies a single file to a new location.
    /// </summary>
    /// <param name="sourceFilename">Source file path.</param>
    /// <param name="targetFilename">Target file path.</param>
    /// <param name="overwrite">Whether to overwrite existing files (default: true).</param>
    /// <returns>The builder instance for chaining.</returns>
    public SetupBuilder CopyFile(string sourceFilename, string targetFilename, bool overwrite = true)
    {
        // Each call builds its own one-file CopyFilesTask, so two CopyFile calls give two separate
        // tasks.
        _runner.AddTask(new CopyFilesTask
        {
            Overwrite = overwrite
        }.AddFile(sourceFilename, targetFilename));
        return this;
    }

    /// <summary>
    /// Copies files from directory to directory.
    /// </summary>
    /// <param name="sourceDirectory">Source directory.</param>
    /// <param name="targetDirectory">Target directory.</param>
    /// <param name="include">File search pattern (supports wildcards).</param>
    /// <param name="recursive">Whether to search recursively.</param>
    /// <param name="overwrite">Whether to overwrite existing files (default: true).</param>
    /// <returns>The builder instance for chaining.</returns>
    public SetupBuilder CopyFiles(string sourceDirectory, string targetDirectory, string? include = null, bool recursive = false, bool overwrite = true)
    {
        _runner.AddTask(new CopyFilesTask
        {
            Overwrite = overwrite
        }.AddFileCollection(sourceDirectory, targetDirectory, include, recursive));
        return this;
    }

    /// <summary>
    /// Creates a CopyFilesTask builder for complex copy scenarios.
    /// </summary>
    /// <param name="overwrite">Whether to overwrite existing files (default: true).</param>
    /// <returns>A CopyFilesTaskBuilder instance for chaining.</returns>
    public CopyFilesTaskBuilder CopyFiles(bool overwrite = true)
    {
        // The returned builder keeps this builder, so its chain can come back here.
        return new CopyFilesTaskBuilder(this, overwrite);
    }

    // Archive tasks

    /// <summary>
    /// Extracts a ZIP file to a directory.
    /// </summary>
    /// <param name="zipFilePath">Path to the ZIP file.</param>
    /// <param name="destinationDirectory">Directory to extract to.</param>
    /// <param name="overwrite">Whether to overwrite existing files.</param>
    /// <returns>The builder instance for chaining.</returns>
    public SetupBuilder ExtractZip(string zipFilePath, string destinationDirectory, bool overwrite = true)
    {
        _runner.AddTask(new ExtractZipTask(zipFilePath, destinationDirectory, overwrite));
        return this;
    }

    /// <summary>
    /// Extracts a ZIP archive from a stream factory.
    /// </summary>
    public SetupBuilder ExtractZipFromStream(Func<Stream> streamFactory, string destinationDirectory, bool overwrite = true, string? displayName = null)
    {
        var task = new ExtractZipFromStreamTask(streamFactory, destinationDirectory, overwrite) { DisplayName = displayName };
        _runner.AddTask(task);
        return this;
    }

    /// <summary>
    /// Extracts a ZIP archive embedded as an assembly resource.
    /// </summary>
    public SetupBuilder ExtractEmbeddedZip(Assembly assembly, string resourceName, string destinationDirectory, bool overwrite = true)
    {
        _runner.AddTask(ExtractZipFromStreamTask.FromEmbeddedResource(assembly, resourceName, destinationDirectory, overwrite));
        return this;
    }

    /// <summary>
    /// Extracts a 7z file to a directory.
    /// </summary>
    /// <param name="archivePath">Path to the .7z file.</param>
    /// <param name="destinationDirectory">Directory to extract to.</param>
    /// <param name="overwrite">Whether to overwrite existing files.</param>
    /// <returns>The builder instance for chaining.</returns>
    public SetupBuilder Extract7z(string archivePath, string destinationDirectory, bool overwrite = true)
    {
        _runner.AddTask(new Extract7zTask(archivePath, destinationDirectory, overwrite));
        return this;
    }

    /// <summary>
    /// Extracts a 7z file to a directory with delete option.
    /// </summary>
    /// <param name="archivePath">Path to the .7z file.</param>
    /// <param name="destinationDirectory">Directory to extract to.</param>
    /// <param name="overwrite">Whether to overwrite existing files.</param>
    /// <param name="deleteAfterExtract">Whether to delete the archive after extraction.</param>
    /// <returns>The builder instance for chaining.</returns>
    public SetupBuilder Extract7z(string archivePath, string destinationDirectory, bool overwrite, bool deleteAfterExtract)
    {
        // The initializer form is used so DeleteAfterExtract can be set, which the shorter
        // overload never sets.
        _runner.AddTask(new Extract7zTask
        {
            ArchivePath = archivePath,
            DestinationDirectory = destinationDirectory,
            Overwrite = overwrite,
            DeleteAfterExtract = deleteAfterExtract
        });
        return this;
    }

    /// <summary>
    /// Extracts a .7z archive from a stream factory (handy for embedded resources).
    /// </summary>
    public SetupBuilder Extract7zFromStream(Func<Stream> streamFactory, string destinationDirectory, bool overwrite = true, string? displayName = null)
    {
        var task = new Extract7zFromStreamTask(streamFactory, destinationDirectory, overwrite) { DisplayName = displayName };
        _runner.AddTask(task);
        return this;
    }

    /// <summary>
    /// Extracts a .7z archive embedded as an assembly resource.
    /// </summary>
    public SetupBuilder ExtractEmbedded7z(Assembly assembly, string resourceName, string destinationDirectory, bool overwrite = true)
    {
        _runner.AddTask(Extract7zFromStreamTask.FromEmbeddedResource(assembly, resourceName, destinationDirectory, overwrite));
        return this;
    }

    /// <summary>
    /// Extracts a ZIP file to a directory with delete option.
    /// </summary>
    /// <param name="zipFilePath">Path to the ZIP file.</param>
    /// <param name="destinationDirectory">Directory to extract to.</param>
    /// <param name="overwrite">Whether to overwrite existing files.</param>
    /// <param name="deleteAfterExtract">Whether to delete the ZIP file after extraction.</param>
    /// <returns>The builder instance for chaining.</returns>
    public SetupBuilder ExtractZip(string zipFilePath, string destinationDirectory, bool overwrite, bool deleteAfterExtract)
    {
        // The initializer form is used so DeleteAfterExtract can be set, which the shorter
        // overload never sets.
        _runner.AddTask(new ExtractZipTask
        {
            ZipFilePath = zipFilePath,
            DestinationDirectory = destinationDirectory,
            Overwrite = overwrite,
            DeleteAfterExtract = deleteAfterExtract
        });
        return this;
    }

    /// <summary>
    /// Creates an ExtractZipTask builder for complex extract scenarios.
    /// </summary>
    /// <param name="zipFilePath">Path to the ZIP file.</param>
    /// <returns>An ExtractZipTaskBuilder instance for chaining.</returns>
    public ExtractZipTaskBuilder ExtractZip(string zipFilePath)
    {
        return new ExtractZipTaskBuilder(this, zipFilePath);
    }

    /// <summary>
    /// Creates a ZIP archive from a directory.
    /// </summary>
    /// <param name="zipFilePath">Path where the ZIP file will be created.</param>
    /// <param name="sourceDirectory">Directory to compress.</param>
    /// <param name="includeBaseDirectory">Whether to include the base directory name in the archive (default: false).</param>
    /// <returns>The builder instance for chaining.</returns>
    public SetupBuilder CreateZip(string zipFilePath, string sourceDirectory, bool includeBaseDirectory = false)
    {
        _runner.AddTask(new CreateZipTask
        {
            ZipFilePath = zipFilePath,
            SourceDirectory = sourceDirectory,
            IncludeBaseDirectory = includeBaseDirectory
        });
        return this;
    }

    /// <summary>
    /// Creates a CreateZipTask builder for complex archive creation scenarios.
    /// </summary>
    /// <param name="zipFilePath">Path where the ZIP file will be created.</param>
    /// <returns>A CreateZipTaskBuilder instance for chaining.</returns>
    public CreateZipTaskBuilder CreateZip(string zipFilePath)
    {
        return new CreateZipTaskBuilder(this, zipFilePath);
    }

    /// <summary>
    /// Writes text content to a file.
    /// </summary>
    /// <param name="filePath">Path to the file.</param>
    /// <param name="content">Text content to write.</param>
    /// <param name="overwrite">Whether to overwrite if file exists (default: true).</param>
    /// <returns>The builder instance for chaining.</returns>
    public SetupBuilder WriteTextFile(string filePath, string content, bool overwrite = true)
    {
        _runner.AddTask(new WriteTextFileTask(filePath, content, overwrite));
        return this;
    }

    /// <summary>
    /// Appends text content to a file.
    /// </summary>
    /// <param name="filePath">Path to the file.</param>
    /// <param name="content">Text content to append.</param>
    /// <returns>The builder instance for chaining.</returns>
    public SetupBuilder AppendTextFile(string filePath, string content)
    {
        // Append is only set through the initializer, and this path passes no overwrite flag.
        _runner.AddTask(new WriteTextFileTask
        {
            FilePath = filePath,
            Content = content,
            Append = true
        });
        return this;
    }

    /// <summary>
    /// Sets file version and product version metadata.
    /// </summary>
    /// <param name="executablePath">Path to the executable file.</param>
    /// <param name="version">File version.</param>
    /// <param name="productVersion">Product version (defaults to version if not specified).</param>
    /// <returns>The builder instance for chaining.</returns>
    public SetupBuilder SetFileVersion(string executablePath, string version, string? productVersion = null)
    {
        _runner.AddTask(new SetFileVersionTask(executablePath, version, productVersion));
        return this;
    }

    // Registry tasks

    /// <summary>
    /// Writes a registry key.
    /// </summary>
    /// <param name="path">Registry key path.</param>
    /// <param name="key">Registry value name.</param>
    /// <param name="value">Registry value.</param>
    /// <param name="valueKind">Registry value kind (default: String).</param>
    /// <returns>The builder instance for chaining.</returns>
    public SetupBuilder WriteRegistryKey(string path, string key, string value, RegistryValueKind valueKind = RegistryValueKind.String)
    {
        _runner.AddTask(new WriteRegistryKeyTask(path, key, value, valueKind));
        return this;
    }

    /// <summary>
    /// Deletes a registry key.
    /// </summary>
    /// <param name="path">Registry key path.</param>
    /// <returns>The builder instance for chaining.</returns>
    public SetupBuilder DeleteRegistryKey(string path)
    {
        _runner.AddTask(new DeleteRegistryKeyTask(path));
        return this;
    }

    /// <summary>
    /// Reads a registry value into a variable.
    /// </summary>
    /// <param name="path">Registry key path.</param>
    /// <param name="key">Registry value name.</param>
    /// <param name="variableName">Variable name to store the value.</param>
    /// <param name="defaultValue">Default value if not found (optional).</param>
    /// <returns>The builder instance for chaining.</returns>
    public SetupBuilder ReadRegistryKey(string path, string key, string variableName, string? defaultValue = null)
    {
        _runner.AddTask(new ReadRegistryKeyTask(path, key, variableName, defaultValue));
        return this;
    }

    // Certificate tasks

    /// <summary>
    /// Adds a certificate to the LocalMachine Root certificate store.
    /// </summary>
    /// <param name="certificatePath">Path to the certificate file.</param>
    /// <returns>The builder instance for chaining.</returns>
    public SetupBuilder AddCertificateToAuthRootStore(string certificatePath)
    {
        _runner.AddTask(new AddCertificateToAuthRootStoreTask(certificatePath));
        return this;
    }

    /// <summary>
    /// Imports a certificate from a stream factory into the Root certificate store (LocalMachine).
    /// </summary>
    public SetupBuilder AddCertificateToAuthRootStoreFromStream(Func<Stream> streamFactory, string? displayName = null)
    {
        var task = new AddCertificateToAuthRootStoreFromStreamTask(streamFactory) { DisplayName = displayName };
        _runner.AddTask(task);
        return this;
    }

    /// <summary>
    /// Imports an embedded certificate resource into the Root certificate store (LocalMachine).
    /// </summary>
    public SetupBuilder AddEmbeddedCertificateToAuthRootStore(Assembly assembly, string resourceName)
    {
        _runner.AddTask(AddCertificateToAuthRootStoreFromStreamTask.FromEmbeddedResource(assembly, resourceName));
        return this;
    }

    /// <summary>
    /// Adds a certificate to the LocalMachine Intermediate certificate store.
    /// </summary>
    /// <param name="certificatePath">Path to the certificate file.</param>
    /// <returns>The builder instance for chaining.</returns>
    public SetupBuilder AddCertificateToIntermediateStore(string certificatePath)
    {
        _runner.AddTask(new AddCertificateToIntermediateStoreTask(certificatePath));
        return this;
    }

    /// <summary>
    /// Imports a certificate from a stream factory into the Intermediate certificate store (LocalMachine).
    /// </summary>
    public SetupBuilder AddCertificateToIntermediateStoreFromStream(Func<Stream> streamFactory, string? displayName = null)
    {
        var task = new AddCertificateToIntermediateStoreFromStreamTask(streamFactory) { DisplayName = displayName };
        _runner.AddTask(task);
        return this;
    }

    /// <summary>
    /// Imports an embedded certificate resource into the Intermediate certificate store (LocalMachine).
    /// </summary>
    public SetupBuilder AddEmbeddedCertificateToIntermediateStore(Assembly assembly, string resourceName)
    {
        _runner.AddTask(AddCertificateToIntermediateStoreFromStreamTask.FromEmbeddedResource(assembly, resourceName));
        return this;
    }

    /// <summary>
    /// Adds a certificate to the specified certificate store.
    /// </summary>
    /// <param name="certificatePath">Path to the certificate file.</param>
    /// <param name="storeName">Certificate store name.</param>
    /// <param name="storeLocation">Certificate store location (default: LocalMachine).</param>
    /// <returns>The builder instance for chaining.</returns>
    public SetupBuilder AddCertificate(string certificatePath, StoreName storeName, StoreLocation storeLocation = StoreLocation.LocalMachine)
    {
        _runner.AddTask(new AddCertificateTask(certificatePath, storeName, storeLocation));
        return this;
    }

    /// <summary>
    /// Imports a certificate from a stream factory into the specified certificate store (LocalMachine by default).
    /// </summary>
    public SetupBuilder AddCertificateFromStream(Func<Stream> streamFactory, StoreName storeName, StoreLocation storeLocation = StoreLocation.LocalMachine, string? displayName = null)
    {
        var task = new AddCertificateFromStreamTask(streamFactory, storeName, storeLocation) { DisplayName = displayName };
        _runner.AddTask(task);
        return this;
    }

    /// <summary>
    /// Imports an embedded certificate resource into the specified certificate store (LocalMachine by default).
    /// </summary>
    public SetupBuilder AddEmbeddedCertificate(Assembly assembly, string resourceName, StoreName storeName, StoreLocation storeLocation = StoreLocation.LocalMachine)
    {
        _runner.AddTask(AddCertificateFromStreamTask.FromEmbeddedResource(assembly, resourceName, storeName, storeLocation));
        return this;
    }

    // Certificate removal tasks

    /// <summary>
    /// Removes the certificate with the given thumbprint from the specified certificate store.
    /// </summary>
    public SetupBuilder RemoveCertificate(string thumbprint, StoreName storeName, StoreLocation storeLocation = StoreLocation.LocalMachine)
    {
        _runner.AddTask(new RemoveCertificateTask(thumbprint, storeName, storeLocation));
        return this;
    }

    // File association tasks

    /// <summary>
    /// Registers a file extension association.
    /// </summary>
    /// <param name="executablePath">Path to the executable.</param>
    /// <param name="extension">File extension (e.g., ".txt").</param>
    /// <param name="description">File type description.</param>
    /// <param name="progId">Programmatic identifier.</param>
    /// <param name="iconPath">Path to the icon (optional).</param>
    /// <returns>The builder instance for chaining.</returns>
    public SetupBuilder RegisterFileExtension(string executablePath, string extension, string description, string progId, string? iconPath = null)
    {
        _runner.AddTask(new RegisterFileExtensionTask(executablePath, extension, description, progId, iconPath));
        return this;
    }

    /// <summary>
    /// Unregisters a file extension association.
    /// </summary>
    /// <param name="extension">File extension (e.g., ".txt").</param>
    /// <param name="progId">Programmatic identifier.</param>
    /// <returns>The builder instance for chaining.</returns>
    public SetupBuilder UnregisterFileExtension(string extension, string progId)
    {
        _runner.AddTask(new UnregisterFileExtensionTask(extension, progId));
        return this;
    }

    // Shortcut tasks

    /// <summary>
    /// Creates a Start Menu shortcut.
    /// </summary>
    /// <param name="startMenuDir">Start Menu directory.</param>
    /// <param name="shortcutName">Shortcut name.</param>
    /// <param name="executablePath">Path to the executable.</param>
    /// <returns>The builder instance for chaining.</returns>
    public SetupBuilder CreateStartMenuEntry(string startMenuDir, string shortcutName, string executablePath)
    {
        _runner.AddTask(new CreateStartMenuEntryTask(startMenuDir, shortcutName, executablePath));
        return this;
    }

    /// <summary>
    /// Creates a desktop shortcut.
    /// </summary>
    /// <param name="shortcutName">Shortcut name.</param>
    /// <param name="executablePath">Path to the executable.</param>
    /// <param name="commonDesktop">Whether to use common desktop (default: true).</param>
    /// <returns>The builder instance for chaining.</returns>
    public SetupBuilder CreateDesktopShortcut(string shortcutName, string executablePath, bool commonDesktop = true)
    {
        _runner.AddTask(new CreateDesktopShortcutTask(shortcutName, executablePath, commonDesktop));
        return this;
    }

    /// <summary>
    /// Deletes a shortcut.
    /// </summary>
    /// <param name="shortcutPath">Full path to the shortcut file.</param>
    /// <returns>The builder instance for chaining.</returns>
    public SetupBuilder DeleteShortcut(string shortcutPath)
    {
        _runner.AddTask(new DeleteShortcutTask(shortcutPath));
        return this;
    }

    /// <summary>
    /// Deletes a shortcut with directory.
    /// </summary>
    /// <param name="directory">Directory containing the shortcut.</param>
    /// <param name="shortcutName">Shortcut name (without extension).</param>
    /// <returns>The builder instance for chaining.</returns>
    public SetupBuilder DeleteShortcut(string directory, string shortcutName)
    {
        _runner.AddTask(new DeleteShortcutTask(directory, shortcutName));
        return this;
    }

    // System operation tasks

    /// <summary>
    /// Disables 32/64 bit file system redirection.
    /// </summary>
    /// <returns>The builder instance for chaining.</returns>
    public SetupBuilder DisableFsRedirection()
    {
        _runner.AddTask(new DisableFsRedirectionTask());
        return this;
    }

    /// <summary>
    /// Enables 32/64 bit file system redirection.
    /// </summary>
    /// <returns>The builder instance for chaining.</returns>
    public SetupBuilder EnableFsRedirection()
    {
        _runner.AddTask(new EnableFsRedirectionTask());
        return this;
    }

    /// <summary>
    /// Creates an uninstaller by copying the current executable.
    /// </summary>
    /// <param name="uninstallerFilename">Target filename for the uninstaller.</param>
    /// <param name="sourceInstallerPath">Source path (optional, uses current executable if not specified).</param>
    /// <returns>The builder instance for chaining.</returns>
    public SetupBuilder CreateUninstaller(string uninstallerFilename, string? sourceInstallerPath = null)
    {
        _runner.AddTask(new CreateUninstallerTask(uninstallerFilename, sourceInstallerPath));
        return this;
    }

    // Service tasks

    /// <summary>
    /// Stops a Windows service.
    /// </summary>
    /// <param name="serviceName">Name of the service to stop.</param>
    /// <param name="timeoutSeconds">Maximum time to wait for service to stop (default: 30).</param>
    /// <returns>The builder instance for chaining.</returns>
    public SetupBuilder StopService(string serviceName, int timeoutSeconds = 30)
    {
        _runner.AddTask(new StopServiceTask(serviceName, timeoutSeconds));
        return this;
    }

    /// <summary>
    /// Starts a Windows service.
    /// </summary>
    /// <param name="serviceName">Name of the service to start.</param>
    /// <param name="timeoutSeconds">Maximum time to wait for service to start (default: 30).</param>
    /// <returns>The builder instance for chaining.</returns>
    public SetupBuilder StartService(string serviceName, int timeoutSeconds = 30)
    {
        _runner.AddTask(new StartServiceTask(serviceName, timeoutSeconds));
        return this;
    }

    /// <summary>
    /// Installs a Windows service.
    /// </summary>
    /// <param name="serviceName">Internal service name.</param>
    /// <param name="displayName">Display name shown in Windows.</param>
    /// <param name="binaryPath">Path to service executable.</param>
    /// <param name="startType">Service startup type (default: Auto).</param>
    /// <param name="account">Account to run service under (optional).</param>
    /// <param name="password">Account password (optional).</param>
    /// <returns>The builder instance for chaining.</returns>
    public SetupBuilder InstallService(
        string serviceName,
        string displayName,
        string binaryPath,
        ServiceStartType startType = ServiceStartType.Auto,
        string? account = null,
        string? password = null)
    {
        _runner.AddTask(new InstallServiceTask(serviceName, displayName, binaryPath, startType, account, password));
        return this;
    }

    /// <summary>
    /// Removes a Windows service.
    /// </summary>
    /// <param name="serviceName">Name of the service to remove.</param>
    /// <returns>The builder instance for chaining.</returns>
    public SetupBuilder RemoveService(string serviceName)
    {
        _runner.AddTask(new RemoveServiceTask(serviceName));
        return this;
    }

    /// <summary>
    /// Configures service failure recovery options.
    /// </summary>
    /// <param name="serviceName">Name of the service.</param>
    /// <param name="resetPeriod">Days after which to reset failure count (0 = never).</param>
    /// <param name="action1">First failure action.</param>
    /// <param name="delay1">Delay in seconds for first failure.</param>
    /// <param name="action2">Second failure action.</param>
    /// <param name="delay2">Delay in seconds for second failure.</param>
    /// <param name="action3">Third failure action.</param>
    /// <param name="delay3">Delay in seconds for third failure.</param>
    /// <returns>The builder instance for chaining.</returns>
    public SetupBuilder SetServiceFailure(
        string serviceName,
        int resetPeriod = 0,
        ServiceFailureAction action1 = ServiceFailureAction.Restart,
        int delay1 = 0,
        ServiceFailureAction action2 = ServiceFailureAction.Restart,
        int delay2 = 0,
        ServiceFailureAction action3 = ServiceFailureAction.Restart,
        int delay3 = 0)
    {
        _runner.AddTask(new SetServiceFailureTask(serviceName, resetPeriod, action1, delay1, action2, delay2, action3, delay3));
        return this;
    }

    // Process tasks

    /// <summary>
    /// Kills processes by name.
    /// </summary>
    /// <param name="processName">Name of the process to kill (without .exe extension).</param>
    /// <param name="waitForExit">Whether to wait for the process to exit.</param>
    /// <param name="timeoutSeconds">Maximum time to wait for process to exit (default: 10).</param>
    /// <returns>The builder instance for chaining.</returns>
    public SetupBuilder KillProcess(string processName, bool waitForExit = true, int timeoutSeconds = 10)
    {
        _runner.AddTask(new KillProcessTask(processName, waitForExit, timeoutSeconds));
        return this;
    }

    /// <summary>
    /// Registers an uninstall task that is placed before the collected uninstall tasks
    /// when <see cref="SaveUninstallManifest"/> persists the manifest.
    /// </summary>
    public SetupBuilder AddUninstallTask(ISetupTask task)
    {
        // These tasks never go to the runner, so they do not run during install. They reach a
        // manifest only if SaveUninstallManifest is called after this.
        _uninstallPrependTasks.Add(task);
        return this;
    }

    // Command tasks

    /// <summary>
    /// Executes a shell command or script.
    /// </summary>
    /// <param name="command">Command to execute (can be a full command line or PowerShell/bash script path).</param>
    /// <param name="arguments">Optional arguments to pass to the command.</param>
    /// <param name="workingDirectory">Optional working directory for the command execution.</param>
    /// <param name="waitForExit">Whether to wait for the command to complete (default: true).</param>
    /// <param name="timeoutSeconds">Maximum time to wait for command to complete (default: 300 seconds).</param>
    /// <returns>The builder instance for chaining.</returns>
    public SetupBuilder ExecuteCommand(string command, string? arguments = null, string? workingDirectory = null, bool waitForExit = true, int timeoutSeconds = 300)
    {
        _runner.AddTask(new ExecuteCommandTask(command, arguments, workingDirectory, waitForExit, timeoutSeconds));
        return this;
    }

    /// <summary>
    /// Executes an inline PowerShell script.
    /// </summary>
    public SetupBuilder ExecutePowerShell(string command, bool waitForExit = true, int timeoutSeconds = 300, string? displayName = null)
    {
        var task = new ExecutePowerShellTask(command, waitForExit, timeoutSeconds) { DisplayName = displayName };
        _runner.AddTask(task);
        return this;
    }

    /// <summary>
    /// Starts a process.
    /// </summary>
    /// <param name="fileName">Path to the executable.</param>
    /// <param name="arguments">Optional command-line arguments.</param>
    /// <param name="configureStartInfo">Optional action to configure ProcessStartInfo.</param>
    /// <returns>The builder instance for chaining.</returns>
    public SetupBuilder StartProcess(string fileName, string? arguments = null, Action<ProcessStartInfo>? configureStartInfo = null)
    {
        _runner.AddTask(new StartProcessTask(fileName, arguments, configureStartInfo));
        return this;
    }

    /// <summary>
    /// Starts a process in the active user session (enables running GUI applications after elevation).
    /// </summary>
    /// <param name="fileName">Path to the executable.</param>
    /// <param name="arguments">Optional command-line arguments.</param>
    /// <returns>The builder instance for chaining.</returns>
    public SetupBuilder StartProcessInUserSession(string fileName, string? arguments = null)
    {
        _runner.AddTask(new StartProcessInUserSessionTask(fileName, arguments));
        return this;
    }

    /// <summary>
    /// Creates a directory if it doesn't exist.
    /// </summary>
    /// <param name="path">Path to the directory to create.</param>
    /// <returns>The builder instance for chaining.</returns>
    public SetupBuilder CreateDirectory(string path)
    {
        _runner.AddTask(new CreateDirectoryTask(path));
        return this;
    }

    /// <summary>
    /// Copies a directory recursively.
    /// </summary>
    /// <param name="sourceDirectory">Source directory to copy.</param>
    /// <param name="targetDirectory">Target directory.</param>
    /// <param name="overwrite">Whether to overwrite existing files (default: true).</param>
    /// <returns>The builder instance for chaining.</returns>
    public SetupBuilder CopyDirectory(string sourceDirectory, string targetDirectory, bool overwrite = true)
    {
        _runner.AddTask(new CopyDirectoryTask(sourceDirectory, targetDirectory, overwrite));
        return this;
    }

    /// <summary>
    /// Grants directory permissions to a user or group.
    /// </summary>
    /// <param name="directory">Directory path.</param>
    /// <param name="userGroup">User or group name.</param>
    /// <param name="rights">File system rights to grant (default: FullControl).</param>
    /// <returns>The builder instance for chaining.</returns>
    public SetupBuilder GrantDirectoryPermissions(string directory, string userGroup, FileSystemRights rights = FileSystemRights.FullControl)
    {
        _runner.AddTask(new GrantDirectoryPermissionsTask(directory, userGroup, rights));
        return this;
    }

    /// <summary>
    /// Checks if a file exists and stores result in a variable.
    /// </summary>
    /// <param name="path">File path to check.</param>
    /// <param name="variableName">Variable name to store the result.</param>
    /// <returns>The builder instance for chaining.</returns>
    public SetupBuilder FileExists(string path, string variableName)
    {
        _runner.AddTask(new FileExistsTask(path, variableName));
        return this;
    }

    // Config tasks

    /// <summary>
    /// Writes an entry to a key=value configuration file.
    /// </summary>
    /// <param name="path">Configuration file path.</param>
    /// <param name="name">Configuration entry name.</param>
    /// <param name="value">Configuration entry value.</param>
    /// <param name="overwrite">Whether to overwrite if entry already exists (default: true).</param>
    /// <returns>The builder instance for chaining.</returns>
    public SetupBuilder WriteConfigEntry(string path, string name, string value, bool overwrite = true)
    {
        _runner.AddTask(new WriteConfigEntryTask(path, name, value, overwrite));
        return this;
    }

    // Conditional tasks

    /// <summary>
    /// Creates a conditional builder for if statements.
    /// </summary>
    /// <param name="variable">Variable name to check.</param>
    /// <returns>A ConditionalBuilder instance.</returns>
    public ConditionalBuilder If(string variable)
    {
        return new ConditionalBuilder(this, variable);
    }

    /// <summary>
    /// Adds a custom task.
    /// </summary>
    /// <param name="task">Task to add.</param>
    /// <returns>The builder instance for chaining.</returns>
    public SetupBuilder AddTask(ISetupTask task)
    {
        _runner.AddTask(task);
        return this;
    }

    #region Execution control

    /// <summary>
    /// Gets whether the setup is currently running.
    /// </summary>
    public bool IsRunning => _runner.IsRunning;

    /// <summary>
    /// Gets whether cancellation has been requested.
    /// </summary>
    public bool IsCancellationRequested => _runner.IsCancellationRequested;

    /// <summary>
    /// Event fired when the setup is cancelled.
    /// </summary>
    public event EventHandler? Cancelled
    {
        // Handlers attach to the runner's event, so removing one through the builder detaches it
        // from the runner.
        add => _runner.Cancelled += value;
        remove => _runner.Cancelled -= value;
    }

    /// <summary>
    /// Requests cancellation of the setup execution.
    /// </summary>
    public void Cancel() => _runner.Cancel();

    /// <summary>
    /// Executes all tasks asynchronously.
    /// </summary>
    /// <param name="progress">Optional progress reporter.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>A task representing the asynchronous operation.</returns>
    public Task ExecuteAsync(IProgress<Models.SetupProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        return _runner.ExecuteAsync(progress, cancellationToken);
    }

    /// <summary>
    /// Gets the uninstall tasks collected by the underlying runner.
    /// </summary>
    public List<ISetupTask> GetUninstallTasks() => _runner.GetUninstallTasks();

    /// <summary>
    /// Starts a fresh builder on the same context as this one and adds this builder's
    /// uninstall tasks, as returned by <see cref="GetUninstallTasks"/>.
    /// </summary>
    public SetupBuilder CreateUninstaller()
    {
        // Reuses this builder's context, so variables set here can be read by the uninstaller
        // tasks.
        var uninstaller = new SetupBuilder(Context);
        // Reads the runner's uninstall tasks at call time. Tasks added after this call are not
        // included.
        foreach (ISetupTask task in _runner.GetUninstallTasks())
        {
            uninstaller.AddTask(task);
        }
        return uninstaller;
    }

    /// <summary>
    /// Appends a SaveUninstallManifestTask to this builder that persists the tasks registered
    /// with <see cref="AddUninstallTask"/>, followed by the uninstall tasks collected at call time.
    /// </summary>
    public SetupBuilder SaveUninstallManifest(string manifestPath, string? appName = null, string? appVersion = null, string? installPath = null, bool deleteInstallDirectory = true)
    {
        // The prepended tasks come first and the collected uninstall tasks follow. A later
        // AddUninstallTask does not change this list.
        var tasks = new List<ISetupTask>(_uninstallPrependTasks);
        // The collected tasks are copied at call time. Uninstall tasks from steps added after this
        // call are left out of the manifest.
        tasks.AddRange(GetUninstallTasks());
        var save = new SaveUninstallManifestTask(manifestPath)
        {
            AppName = appName,
            DeleteInstallDirectory = deleteInstallDirectory,
            AppVersion = appVersion,
            InstallPath = installPath,
            UninstallTasks = tasks
        };
        // The save task is queued like any other task, so it runs after the steps added before it,
        // not at the end of the install.
        _runner.AddTask(save);
        return this;
    }

    /// <summary>
    /// Loads an uninstall manifest saved by <see cref="SaveUninstallManifest"/> into this builder:
    /// the saved variables are set and the saved tasks are added. Returns true when the manifest was loaded.
    /// </summary>
    public bool LoadUninstallManifest(string manifestPath)
    {
        // A null result means the manifest could not be loaded. The method returns before changing
        // the runner, so it never adds only part of the manifest.
        UninstallManifest? manifest = TaskSerializer.LoadFromFile(manifestPath);
        if (manifest is null)
        {
            return false;
        }

        // Variables are set before the tasks are added. Saved values replace any variables of the
        // same name already in this builder.
        foreach ((string key, string value) in manifest.Variables)
        {
            _runner.SetVariable(key, value);
        }

        // Loaded tasks are appended after any tasks already in this builder. Component tasks are
        // not added here.
        foreach (ISetupTask task in manifest.Tasks)
        {
            _runner.AddTask(task);
        }

        return true;
    }

    /// <summary>
    /// A fresh builder executing a previously saved uninstall manifest (variables + tasks), or
    /// null when the manifest could not be loaded. Call ExecuteAsync on the result to run
    /// the uninstall.
    /// </summary>
    public static SetupBuilder? FromUninstallManifest(string manifestPath)
    {
        UninstallManifest? manifest = TaskSerializer.LoadFromFile(manifestPath);
        // Passing null for the component ids adds only the top-level manifest tasks.
        return manifest is null ? null : FromUninstallManifest(manifest, null);
    }

    /// <summary>
    /// A fresh builder built from a manifest: variables are set and the manifest's tasks added;
    /// when <paramref name="selectedComponentIds"/> is given, the tasks of the required
    /// components and of the selected components are added as well.
    /// </summary>
    /// <param name="manifest">Loaded uninstall manifest.</param>
    /// <param name="selectedComponentIds">Component ids to include, or null to skip component tasks.</param>
    public static SetupBuilder FromUninstallManifest(UninstallManifest manifest, IEnumerable<string>? selectedComponentIds)
    {
        // A null manifest throws ArgumentNullException instead of returning null.
        ArgumentNullException.ThrowIfNull(manifest);

        // Uses a fresh TaskContext, unlike CreateUninstaller, so only the manifest's variables are
        // present.
        var builder = new SetupBuilder();
        foreach ((string key, string value) in manifest.Variables)
        {
            builder.SetVariable(key, value);
        }

        foreach (ISetupTask task in manifest.Tasks)
        {
            builder.AddTask(task);
        }

        // Component tasks are added only when an id list is given and the manifest has components.
        // An empty id list still adds the required components.
        if (selectedComponentIds is not null && manifest.Components.Count > 0)
        {
            // Ids are matched ordinally, so "Core" and "core" are different components. Duplicate
            // ids in the selection count once.
            var selected = new HashSet<string>(selectedComponentIds, StringComparer.Ordinal);
            // Components are added in manifest order, not selection order, and always after the
            // top-level tasks.
            foreach (UninstallComponent component in manifest.Components)
            {
                // Required components are included even when their id is not selected.
                if (component.Required || selected.Contains(component.Id))
                {
                    foreach (ISetupTask task in component.Tasks)
                    {
                        builder.AddTask(task);
                    }
                }
            }
        }

        return builder;
    }

    #endregion
}
