using System.Xml.Linq;
using Obdenix.Common.Core.Versioning;

namespace Obdenix.BuildingBlocks;

/// <summary>
/// The block editor as the Designer's script editor places it: the workspace surface, told which
/// editor control hosts it.
/// </summary>
public class BlocksEditor : WorkspaceSurface
{
	/// <summary>
	/// The script editor control that hosts this block editor.
	/// </summary>
	public object EditorControl { get; set; }

	/// <summary>
	/// Migrates a saved block element of a package, whatever Designer version created it; the
	/// surface's migrations check the block type, not the version.
	/// </summary>
	public static XElement UpdateBlockXmlElementBeforeLoading(XElement element, ProductVersion createdWithProductVersion)
	{
		return MigrateBlockXmlElement(element);
	}
}
