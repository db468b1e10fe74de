// Stand-in: the start page's template preview renders a package's "visual elements" through the
// package and resource controllers of another version of the product, which this Designer does not
// have (it draws screens with its own DesignerControl classes). The controllers here let that code
// run: asking for a visual element's renderer fails with NotSupportedException, which the preview
// code catches to show the placeholder image instead.
using System;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Helpers;

/// <summary>
/// Renders one kind of visual element into a designer control.
/// </summary>
internal interface IResourceController
{
}

/// <summary>
/// Hands out the renderer for a visual element of a package.
/// </summary>
internal class PackageController
{
    public static PackageController Current { get; } = new PackageController();

    public IResourceController GetResourceControllerForVisualElement(object visualElement)
    {
        throw new NotSupportedException($"No renderer for the visual element '{visualElement?.GetType().Name}'.");
    }
}

/// <summary>
/// Links the start page's hub templates to the screen designer.
/// </summary>
internal class HubController
{
    public static HubController Instance { get; } = new HubController();

    /// <summary>The screen designer templates are shown in.</summary>
    public Obdenix.Designer.Controls.Designer Designer { get; set; }

    /// <summary>The id of the hub template an asset of a package refers to.</summary>
    public string GetTemplateId(AssetManifestInfo asset)
    {
        return asset?.Id;
    }
}
