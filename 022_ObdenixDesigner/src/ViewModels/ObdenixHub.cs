using System.Collections.Generic;
using Obdenix.Common.Core.Versioning;

namespace Obdenix.Designer.DataModels;

/// <summary>
/// A hub file (.pbhub): a package downloaded from the HUB together with where it came from
/// (<see cref="Origin"/>) and the hub's manifest values the package takes over.
/// </summary>
public class ObdenixHub
{
    public ObdenixHubOrigin Origin { get; set; }

    public ObdenixHubManifest Manifest { get; set; }
}

/// <summary>
/// Where a hub file was downloaded from: the hub entry (id, category, file, image, manuals) and
/// the account that published it.
/// </summary>
public class ObdenixHubOrigin
{
    public string Id { get; set; }

    public string Type { get; set; }

    public string File { get; set; }

    public string Image { get; set; }

    public bool IsDremio { get; set; }

    public string Manuals { get; set; }

    public ObdenixHubAccount Account { get; set; }
}

/// <summary>
/// The account a hub entry belongs to.
/// </summary>
public class ObdenixHubAccount
{
    public AccountTypes Type { get; set; }
}

/// <summary>
/// The kinds of hub account: user accounts publish templates, the others demo templates.
/// </summary>
public enum AccountTypes
{
    User,
    Demo
}

/// <summary>
/// The manifest values of a hub entry: the oldest Designer that may open it and its assets.
/// </summary>
public class ObdenixHubManifest
{
    public ProductVersion MinimumDesignerVersion { get; set; }

    public string AssetGroup { get; set; }

    public List<AssetManifestInfo> Assets { get; set; } = new List<AssetManifestInfo>();
}

/// <summary>
/// An asset a package is built from on the hub (a template it was created with).
/// </summary>
public class AssetManifestInfo
{
    public string Id { get; set; }
}
