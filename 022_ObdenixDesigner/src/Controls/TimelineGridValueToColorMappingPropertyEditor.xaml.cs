/*
 * Opens a dialog for a timeline grid's value-to-color mapping and stores the result as a binding
 * string in Value. For a TimelineGridInfo, the binding on its Source supplies the list element
 * that is passed to the dialog as parent. Without that binding an error is shown and no dialog
 * opens.
 */
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Views;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Obdenix.Designer.Controls
{
  /// <summary>
  /// Interaction logic for TimelineGridValueToColorMappingPropertyEditor.xaml
  /// </summary>
  public partial class TimelineGridValueToColorMappingPropertyEditor : StringPropertyEditor
  {
    public TimelineGridValueToColorMappingPropertyEditor()
    {
      this.InitializeComponent();
    }

    private void OnOpenDialogButtonClick(object sender, RoutedEventArgs e)
    {
      Window window1 = Window.GetWindow(this);
      WindowExtensions.TryRunWithDispatcher(window1, (System.Action) (() =>
      {
        ListElementInfo parent = (ListElementInfo) null;
        if (this.BoundedObject is TimelineGridInfo boundedObject)
        {
          Binding binding = BindingHelper.GetBinding(boundedObject.Source);
          // A grid whose Source has no binding cannot be mapped, so the handler stops after the
          // error.
          if (binding == null)
          {
            MessageBoxHelper.ShowError(Window.GetWindow((DependencyObject) this), ResourcesHelper.GetValue("TimelineGridValueToColorMappingPropertyEditor_PleaseSelectASourceBeforeDefiningAMapping_"));
            return;
          }
          // If the binding source is not a ListElementInfo, parent stays null and the dialog still
          // opens. The same happens when the bound object is not a TimelineGridInfo.
          parent = binding.Source as ListElementInfo;
        }
        TimelineGridModelDialog gridModelDialog = new TimelineGridModelDialog(this.Value, parent)
        {
          Owner = (Window) MainWindow.Current
        };
        // A cancelled dialog, or a null result, leaves Value unchanged.
        if (!gridModelDialog.ShowDialog().GetValueOrDefault())
          return;
        this.Value = gridModelDialog.ViewModel.GetBindingString();
      }));
    }

  }
}
