/*
 * Shows the given ObdenixDescription entries in a grid and returns the one the user chooses. The
 * first row is selected when the dialog loads. A double-click or Enter raises the OK button's
 * Click event, so they lead to the same selection check. OK with no selected row shows a message
 * and keeps the dialog open.
 */
namespace Obdenix.Designer
{
  using Obdenix.Designer.Core;
  using System;
  using System.Windows;
  using System.Windows.Controls;

  public partial class SelectObdenixDialog
  {
    internal ObdenixDescription[] Obdenixs { get; set; }

    internal ObdenixDescription SelectedObdenix { get; set; }

    internal SelectObdenixDialog(ObdenixDescription[] obdeNixs)
    {
      this.TryRun(delegate
      {
        this.InitializeComponent();

        // A null argument becomes an empty array, so the grid binds to zero rows and the Length
        // check below holds.
        this.Obdenixs = obdeNixs ?? Array.Empty<ObdenixDescription>();
        this.ObdenixsGrid.ItemsSource = this.Obdenixs;
      });
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      this.TryRun(delegate
      {
        // With no rows nothing is preselected, and pressing OK would then show the selection
        // message.
        if (this.Obdenixs is not null && this.Obdenixs.Length > 0)
        {
          this.ObdenixsGrid.SelectRow(0);
        }
      });
    }

    private void OnObdenixsGridMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      // Raises the same Click routed event that a press of the OK button produces.
      this.TryRun(delegate { this.OkButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent)); });
    }

    private void OnObdenixsGridPreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
      this.TryRun(delegate
      {
        // The key is marked handled before the event is raised, so the grid does not process Enter
        // further.
        if (e.Key == System.Windows.Input.Key.Enter && e.OriginalSource is UIElement)
        {
          e.Handled = true;
          this.OkButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }
      });
    }

    private void OnOkButtonClick(object sender, RoutedEventArgs e)
    {
      this.TryRun(delegate
      {
        if (this.ObdenixsGrid.SelectedItem is null)
        {
          // The dialog stays open so the user can still select a row or cancel.
          Helpers.MessageBoxHelper.Show(this, ResourcesHelper.GetValue("SelectObdeNixDialog_PleaseFirstSelectAVisualizationToOpenInDesigner_"));
          return;
        }

        // SelectedObdenix is set only when the dialog closes with true.
        this.SelectedObdenix = this.ObdenixsGrid.SelectedItem as ObdenixDescription;
        this.DialogResult = true;
      });
    }

    private void OnCancelButtonClick(object sender, RoutedEventArgs e)
    {
      // SelectedObdenix stays unset on cancel.
      this.TryRun(delegate { this.DialogResult = false; });
    }
  }
}
