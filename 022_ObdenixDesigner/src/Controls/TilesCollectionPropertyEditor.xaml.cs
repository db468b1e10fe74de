/*
 * Summarises a LiveTileBoxInfo as a tile count and opens a dialog to edit its tiles. The edited
 * object is BoundedObject when set, with DataContext as the fallback.
 */
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Interaction logic for TilesCollectionPropertyEditor.xaml
    /// </summary>
    public partial class TilesCollectionPropertyEditor : StringPropertyEditor, IPropertyEditorValueTextReplacement
    {
        public TilesCollectionPropertyEditor()
        {
            this.InitializeComponent();
        }

        public string ValueText => this.GetTextValue();

        /// <summary>
        /// One tile gives "1 tile defined" and three give "3 tiles defined". Zero gives "0 tiles
        /// defined", and any other object gives empty text.
        /// </summary>
        private string GetTextValue() => (this.BoundedObject ?? (object)this.DataContext) is LiveTileBoxInfo boundedObject ? (boundedObject.Tiles.Count == 1 ? "1 tile defined" : 
            $"{boundedObject.Tiles.Count} tiles defined") : string.Empty;

        private void OnOpenDialogButtonClick(object sender, RoutedEventArgs e)
        {
            Window window1 = Window.GetWindow(this);
            WindowExtensions.TryRunWithDispatcher(window1, (System.Action)(() =>
            {
                // If neither source is a LiveTileBoxInfo, the dialog receives null.
                new EditLiveTileBoxDialog((this.BoundedObject ?? (object)this.DataContext) as LiveTileBoxInfo)
                {
                    Owner = (Window)MainWindow.Current
                }.ShowDialog();
            }));
        }

    }
}
