namespace Obdenix.Designer.DataModels;

/// <summary>
/// A manifest a package's JSON carries in the newer (V3) layout, beside or instead of
/// Manifest.xml. It holds the values of a <see cref="ManifestInfo"/>; when a package has one, it
/// replaces the package's manifest on open.
/// </summary>
public class PackageManifestV3 : ManifestInfo
{
    /// <summary>
    /// The manifest values as the Designer's <see cref="ManifestInfo"/> (all of them, the key
    /// included, which a clone would drop).
    /// </summary>
    public ManifestInfo ToManifestInfo()
    {
        return this;
    }
}
