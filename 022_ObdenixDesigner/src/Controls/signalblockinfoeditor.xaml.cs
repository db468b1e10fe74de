namespace Obdenix.Designer.Controls
{
  /// <summary>
  /// Interaction logic for SignalBlockInfoEditor.xaml
  /// </summary>
  public partial class SignalBlockInfoEditor
  {
    /// <summary>
    /// Builds the XAML-declared panel; named elements stay null until this call runs.
    /// </summary>
    public SignalBlockInfoEditor()
    {
      InitializeComponent();
    }
  }
}
