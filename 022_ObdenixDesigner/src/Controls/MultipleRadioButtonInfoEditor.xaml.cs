/*
 * Code-behind for the radio-button editor used when several controls are selected. Its constructor
 * builds the XAML layout, and MultipleControlEditorBase supplies the shared editor behaviour.
 */
using System.Windows;
using System.Windows.Controls;
using Obdenix.Common;
using Obdenix.Controls;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Controls
{
  /// <summary>
  /// Interaction logic for MultipleRadioButtonInfoEditor.xaml
  /// </summary>
  public partial class MultipleRadioButtonInfoEditor : MultipleControlEditorBase
  {
    public MultipleRadioButtonInfoEditor()
    {
      // InitializeComponent builds the element tree from the markup.
      InitializeComponent();
    }
  }
}
