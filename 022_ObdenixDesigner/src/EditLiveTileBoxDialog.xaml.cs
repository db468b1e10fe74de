/*
 * Lets the user manage the live tiles of a LiveTileBoxInfo through a grid. The constructor wraps
 * the box in an EditLiveTileBoxDialogViewModel and sets it as DataContext. Each button handler
 * reads the grid's selected index and then either calls into that view model or opens an
 * EditLiveTileDialog sized to the box's Width and Height. Afterwards it restores the selection and
 * focus. Tiles from the child dialog are used only when that dialog returns true, and each handler
 * does its work inside TryRun.
 */
using Obdenix.Designer.Controls;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer
{
    /// <summary>
    /// Interaction logic for EditLiveTileBoxDialog.xaml
    /// </summary>
    public partial class EditLiveTileBoxDialog : ObdenixWindow
    {
        /// <summary>
        /// A plain cast of DataContext, so it is valid only while DataContext is still the view
        /// model set in the constructor.
        /// </summary>
        internal EditLiveTileBoxDialogViewModel ViewModel
        {
            get
            {
                return (EditLiveTileBoxDialogViewModel)DataContext;
            }
        }

        internal EditLiveTileBoxDialog(LiveTileBoxInfo tileBox)
        {
            this.TryRun(() =>
            {
                this.InitializeComponent();

                this.DataContext = new EditLiveTileBoxDialogViewModel(tileBox);
            });
        }



        private void OnNewButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                var dialog = new EditLiveTileDialog(ViewModel.TileBox.Width, ViewModel.TileBox.Height)
                {
                    Owner = this
                };
                if (dialog.ShowDialog() == true)
                {
                    ViewModel.TileBox.Tiles.Add(dialog.ViewModel.Tile);
                    // The new tile was appended, so the last index selects it.
                    this.LiveTilesGrid.SelectedIndex = ViewModel.TileBox.Tiles.Count - 1;
                }
            });
        }

        private void OnEditButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                var index = this.LiveTilesGrid.SelectedIndex;
                // An index of -1 means no row is selected, and the handler then does nothing.
                if (index > -1)
                {
                    var dialog = new EditLiveTileDialog(
                        ViewModel.TileBox.Width, ViewModel.TileBox.Height,
                        this.LiveTilesGrid.SelectedItem as LiveTileInfo)
                    {
                        Owner = this
                    };
                    if (dialog.ShowDialog() == true)
                    {
                        // Replaces the tile at the same position, and the selection is then set
                        // back to that index.
                        ViewModel.UpdateTile(index, dialog.ViewModel.Tile);
                        this.LiveTilesGrid.SelectedIndex = index;
                        this.LiveTilesGrid.Focus();
                    }
                }
            });
        }

        private void OnCopyButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                var index = this.LiveTilesGrid.SelectedIndex;
                if (index > -1)
                {
                    ViewModel.CopyTile(index);
                    // Selects the grid's last row after the copy.
                    this.LiveTilesGrid.SelectedIndex = this.LiveTilesGrid.Items.Count - 1;
                    this.LiveTilesGrid.Focus();
                }
            });
        }

        private void OnDeleteButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                var index = this.LiveTilesGrid.SelectedIndex;
                if (index > -1)
                {
                    ViewModel.DeleteTile(index);
                    // Moves the selection to the row above the deleted one, so deleting index 3
                    // selects 2, while deleting index 0 selects 0.
                    this.LiveTilesGrid.SelectedIndex = Math.Max(0, index - 1);
                    this.LiveTilesGrid.Focus();
                }
            });
        }

        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // Setting DialogResult closes the dialog with a true result, and any tile changes
                // were already made through the view model.
                this.DialogResult = true;
            });
        }
    }
}
