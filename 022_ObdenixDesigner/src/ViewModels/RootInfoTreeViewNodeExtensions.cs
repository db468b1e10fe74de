using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Localization;

namespace Obdenix.Designer;

/// <summary>
/// Provides the package explorer node of a <see cref="ScreenInfo"/>: the screen with its
/// controls (grouped as on the screen) below it.
/// </summary>
internal static class ScreenInfoExtensions
{
	public static TreeViewNodeItem ToTreeViewNode(this ScreenInfo value)
	{
		TreeViewNodeItem node = new TreeViewNodeItem(value.Title, TreeViewNodeItemTypes.Screen)
		{
			IconName = "pb_icon_screen",
			Object = value
		};
		value.Controls.AddTreeViewItems(node, value.Groups);
		return node;
	}
}

/// <summary>
/// Provides the "Screens" root node of the package explorer with one node per screen, in the
/// order of the collection (the order DeleteScreen relies on).
/// </summary>
internal static class ScreenInfoCollectionExtensions
{
	public static TreeViewNodeItem ToTreeViewNode(this ScreenInfoCollection value, TreeViewNodeItem parent)
	{
		TreeViewRootNodeItem nodeScreens = new TreeViewRootNodeItem("Screens", TreeViewNodeItemTypes.ScreenRoot)
		{
			Parent = parent,
			IsExpanded = true
		};

		LocalizationManager.SetResourceValue(LocalizationManager.Property(nodeScreens, nodeScreens.GetType().GetProperty("Name")), "_General_Screens");

		if (value != null)
		{
			foreach (ScreenInfo screen in value)
			{
				var node = screen.ToTreeViewNode();
				node.Parent = nodeScreens;
				nodeScreens.Children.Add(node);
			}
		}

		return nodeScreens;
	}
}

/// <summary>
/// Provides the root node of the live tile editor's explorer: the tile with its controls below
/// it (live tiles have no control groups).
/// </summary>
internal static class LiveTileInfoExtensions
{
	public static TreeViewNodeItem ToTreeViewNode(this LiveTileInfo value)
	{
		TreeViewNodeItem node = new TreeViewNodeItem("Tile", TreeViewNodeItemTypes.LiveTile)
		{
			IsExpanded = true,
			Object = value
		};
		ControlInfoCollection controls = value.Controls;
		if (controls != null && controls.Count > 0)
		{
			controls.AddTreeViewItems(node);
		}
		else
		{
			node.IsSelected = true;
		}
		return node;
	}
}
