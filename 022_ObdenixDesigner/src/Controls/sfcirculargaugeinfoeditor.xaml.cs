namespace Obdenix.Designer.Controls
{
  /// <summary>
  /// Interaction logic for SfCircularGaugeInfoEditor.xaml
  /// </summary>
  public partial class SfCircularGaugeInfoEditor
  {
    /// <summary>
    /// Builds the XAML-declared panel; named elements stay null until this call runs.
    /// </summary>
    public SfCircularGaugeInfoEditor()
    {
      InitializeComponent();
    }
  }
}
