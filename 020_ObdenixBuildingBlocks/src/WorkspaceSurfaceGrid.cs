/*
 * A Grid subclass with no members of its own, behaving exactly as Grid.
 */
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.BuildingBlocks;

public class WorkspaceSurfaceGrid : Grid
{
}
