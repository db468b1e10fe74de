using System;
using System.Collections.Generic;
using System.Linq;

namespace Obdenix.Designer.Helpers;

/// <summary>
/// A component an extension needs on this machine (as its store entry lists it under
/// "ComDependency").
/// </summary>
internal class Dependency
{
    public Dependency(bool isRequired, string displayName)
    {
        IsRequired = isRequired;
        DisplayName = displayName;
    }

    /// <summary>Whether the extension does not work without it.</summary>
    public bool IsRequired { get; }

    public string DisplayName { get; }
}

/// <summary>
/// An extension folder in the extension repository: installed from the store or taken from a
/// package (then <see cref="TemporaryFileName"/> is its zip and <see cref="Sha256Hash"/> the zip's
/// hash).
/// </summary>
internal class ExtensionFolderObject
{
    public ExtensionFolderObject(string folderName, string folderPath, bool isInstalled)
    {
        FolderName = folderName;
        FolderPath = folderPath;
        IsInstalled = isInstalled;
    }

    public string FolderName { get; }

    public string FolderPath { get; }

    public bool IsInstalled { get; }

    public string TemporaryFileName { get; set; }

    public string Sha256Hash { get; set; }

    public List<Dependency> Dependencies { get; } = new List<Dependency>();
}

/// <summary>
/// The extension folders installed in this session, so their dependencies can be reported.
/// </summary>
internal static class ExtensionList
{
    private static readonly List<ExtensionFolderObject> _extensionFolders = new List<ExtensionFolderObject>();

    public static IReadOnlyList<ExtensionFolderObject> ExtensionFolders => _extensionFolders;

    /// <summary>Adds the folder, replacing an earlier entry of the same name.</summary>
    public static void AddExtensionFolderObject(ExtensionFolderObject extensionFolder)
    {
        _extensionFolders.RemoveAll(f => string.Equals(f.FolderName, extensionFolder.FolderName, StringComparison.OrdinalIgnoreCase));
        _extensionFolders.Add(extensionFolder);
    }

    /// <summary>The folder of the extension with this ID; null when none was installed.</summary>
    public static ExtensionFolderObject Find(string extensionID)
    {
        return _extensionFolders.FirstOrDefault(f => string.Equals(f.FolderName, extensionID, StringComparison.OrdinalIgnoreCase));
    }
}
