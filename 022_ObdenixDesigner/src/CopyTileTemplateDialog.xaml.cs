/*
 * Lets the user copy one tile's template onto other tiles in the project. The constructor gathers
 * every TileInfo on every screen of the project package except the given tile, and lists them all
 * preselected. On OK, each ticked tile gets its own clone of the source template, with the cloned
 * controls rebound to that tile's list source and index. Cancel makes no changes.
 */
using Obdenix.Designer.Controls;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer;

internal partial class CopyTileTemplateDialog : ObdenixWindow
{
    public ObservableCollection<TileBinding> TileBindings { get; set; }

    private TileInfo _tile;

    public CopyTileTemplateDialog(TileInfo tile)
    {
        this.TryRun(() =>
        {
            InitializeComponent();

            _tile = tile;
            TileBindings = new ObservableCollection<TileBinding>();
            foreach (var screen in Core.ObdenixProject.Package.Screens)
            {
                var otherBindings = screen.Controls
                       .OfType<TileInfo>()
                       .Where(c => c != tile);
                foreach (var b in otherBindings)
                {
                    // Braces are trimmed from both ends of Source. For example, screen "Main",
                    // Source "{Speed}" and index 2 give " Main: Speed[2]".
                    var name = $" {screen.Title}: {b.Source.Trim('{').Trim('}')}[{b.SourceIndex}]";
                    if (b.Name.IsNotNullOrEmpty())
                        name += $" ({b.Name})";
                    TileBindings.Add(new TileBinding{ IsSelected = true, Name = name, Tile = b });
                }
            }
        });
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        this.TryRun(async () =>
        {
            TilesBox.ItemsSource = TileBindings;
        });
    }

    private void OnOKButtonClick(object sender, System.Windows.RoutedEventArgs e)
    {
        this.TryRun(() =>
        {
            var targets = TileBindings
                .Where(b => b.IsSelected)
                .ToArray();
            // With nothing ticked, an error is shown and the dialog stays open so the user can
            // pick a tile.
            if (targets.Length == 0)
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("CopyTileTemplateDialog_YouNeedToSelectAtLeastOneOtherTile_"));
                TilesBox.Focus();
                return;
            }

            foreach (var target in targets)
            {
                // Each target gets a separate clone, so later edits to one tile's template don't
                // affect the others.
                target.Tile.Template = _tile.Template.Clone() as TemplateInfo;
                var binding = BindingHelper.GetBinding(target.Tile.Source);
                foreach (var c in target.Tile.Template.Controls)
                {
                    // The list name is null when the target's binding source is not a
                    // ListElementInfo.
                    c.UpdateControlBindingForTemplate((binding.Source as ListElementInfo)?.Name, target.Tile.SourceIndex);
                }
            }

            DialogResult = true;
        });
    }

    private void OnCancelButtonClick(object sender, System.Windows.RoutedEventArgs e)
    {
        this.TryRun(() =>
        {
            DialogResult = false;
        });
    }

    public class TileBinding
    {
        public bool IsSelected { get; set; }
        public string Name { get; set; }
        public TileInfo Tile { get; set; }
    }
}
