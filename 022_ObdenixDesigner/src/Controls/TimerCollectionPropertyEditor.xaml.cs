/*
 * Opens the timers dialog for the collection in Value inside an ObjectContext scope that carries
 * the project package and the current screen index. After the dialog is accepted, the input box's
 * multibinding is pushed again so its summary text is refreshed. Value itself is not reassigned
 * here.
 */
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Obdenix.Designer.Controls
{
  /// <summary>
  /// Interaction logic for TimerCollectionPropertyEditor.xaml
  /// </summary>
  internal partial class TimerCollectionPropertyEditor : TimerCollectionPropertyEditorBase
  {
    public TimerCollectionPropertyEditor()
    {
      this.InitializeComponent();
    }

    private void OnOpenDialogButtonClick(object sender, RoutedEventArgs e)
    {
      Window window1 = Window.GetWindow((DependencyObject) this);
      WindowExtensions.TryRunWithDispatcher(window1, (System.Action) (() =>
      {
        // Values set inside this block belong to the scope that the using statement ends.
        using (ObjectContext.BeginScope(false))
        {
          ObjectContext.Set((object) ObdenixProject.Package);
          ObjectContext.Set("CurrentScreenIndex", (object) MainWindow.Current.ViewModel.CurrentScreenIndex);
          if (!new EditTimersDialog(this.Value)
          {
            Owner = (Window) MainWindow.Current
          }.ShowDialog().GetValueOrDefault())
            return;
          MultiBindingExpression multiBindingExpression = BindingOperations.GetMultiBindingExpression((DependencyObject) this.InputBox, TextBox.TextProperty);
          // Without a multibinding on the text there is nothing to refresh.
          if ((BindingExpressionBase) multiBindingExpression == null)
            return;
          multiBindingExpression.UpdateTarget();
        }
      }));
    }
  }
}
