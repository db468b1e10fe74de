using System.Windows.Controls;

namespace Obdenix.Designer.Controls
{
  /// <summary>
  /// Interaction logic for SliderInfoEditor.xaml
  /// </summary>
  public partial class SliderInfoEditor
  {
    /// <summary>
    /// Builds the XAML-declared panel; named elements are null before this call.
    /// </summary>
    public SliderInfoEditor()
    {
      InitializeComponent();
    }
  }
}
