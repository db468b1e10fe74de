using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer.Controls
{
  /// <summary>
  /// Interaction logic for RadioButtonInfoEditor.xaml
  /// </summary>
  public partial class RadioButtonInfoEditor : ControlEditorBase
  {
    /// <summary>
    /// Single radio button editor with no code-behind logic beyond loading its markup.
    /// </summary>
    public RadioButtonInfoEditor()
    {
      InitializeComponent();
    }
  }
}
