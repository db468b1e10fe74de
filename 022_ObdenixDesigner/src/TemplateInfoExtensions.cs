/*
 * Builds the design tree's root node for a template. The node is labelled "Tile" when the
 * TemplateDesignerAcTile context flag is set, which counts as false if absent, and "Template"
 * otherwise.
 */
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer;

/// <summary>
/// Provides extensions for a <see cref="TemplateInfo"/>.
/// </summary>
internal static class TemplateInfoExtensions
{
	public static TreeViewNodeItem ToTreeViewNode(this TemplateInfo value)
	{
		bool isTile = ObjectContext.Get(ObjectContextID.TemplateDesignerAcTile, false);
		TreeViewNodeItem node = new TreeViewNodeItem(isTile ? "Tile" : "Template", TreeViewNodeItemTypes.Template)
        {
            IsExpanded = true,
            Object = value
        };
        ControlInfoCollection controls = value.Controls;
		if (controls != null && controls.Count > 0)
		{
			controls.AddTreeViewItems(node, value.Groups);
		}
		else
		{
			// With no controls there are no child nodes, so the root itself is marked selected.
			node.IsSelected = true;
		}
		return node;
	}
}
