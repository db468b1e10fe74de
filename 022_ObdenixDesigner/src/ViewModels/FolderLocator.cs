using System;
using System.IO;

namespace Obdenix.Designer.Core;

/// <summary>
/// Folders the Designer ships beside its program files.
/// </summary>
internal static class FolderLocator
{
    /// <summary>The Resources folder under the Designer's program folder (themes and the like).</summary>
    public static string ResourcesFolder => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources");
}
