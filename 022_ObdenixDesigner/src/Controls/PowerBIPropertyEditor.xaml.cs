/*
 * Opens a dialog on the bound object, read as PowerBiTileInfo. After a confirmed close it raises a
 * property change on that object, so its listeners see the edits the dialog made on it. The
 * editor's own Value is never written.
 */
using System;
using System.Windows;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Views;

namespace Obdenix.Designer.Controls;

public partial class PowerBIPropertyEditor : StringPropertyEditor
{
    public PowerBIPropertyEditor()
    {
        InitializeComponent();
    }

    private void OnPowerBIElementButtonClick(object sender, RoutedEventArgs e)
    {
        Window.GetWindow(this).TryRunWithDispatcher(() =>
        {
            PowerBiTileInfo powerBiTileInfo = BoundedObject as PowerBiTileInfo;

            PowerBiDialog dialog = new PowerBiDialog(powerBiTileInfo)
            {
                Owner = MainWindow.Current
            };

            if (dialog.ShowDialog().GetValueOrDefault())
            {
                // ReportId takes precedence over TileId. If neither is set, no notification is
                // raised.
                if (!String.IsNullOrEmpty(powerBiTileInfo.ReportId))
                {
                    powerBiTileInfo.RaisePropertyChanged(nameof(powerBiTileInfo.ReportId));
                }
                else if (!String.IsNullOrEmpty(powerBiTileInfo.TileId))
                {
                    powerBiTileInfo.RaisePropertyChanged(nameof(powerBiTileInfo.TileId));
                }
            }
        });
    }
}
