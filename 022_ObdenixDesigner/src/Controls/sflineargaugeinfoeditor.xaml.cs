namespace Obdenix.Designer.Controls
{
  /// <summary>
  /// Interaction logic for SfLinearGaugeInfoEditor.xaml
  /// </summary>
  public partial class SfLinearGaugeInfoEditor
  {
    /// <summary>
    /// Builds the XAML-declared panel; named elements stay null until this call runs.
    /// </summary>
    public SfLinearGaugeInfoEditor()
    {
      InitializeComponent();
    }
  }
}
