namespace Obdenix.Designer.ViewModels;

/// <summary>
/// Index of a root in <see cref="MainWindowViewModel.PackageExplorerItems"/>. The package
/// explorer has one (hidden) root; the scripts node is its third child.
/// </summary>
internal enum TreeViewRootNode
{
    Scripts = 0
}
