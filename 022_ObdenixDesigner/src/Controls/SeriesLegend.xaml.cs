/*
 * Code-behind for a series legend panel; it only loads its XAML.
 */
namespace Obdenix.Designer.Controls
{
    public partial class SeriesLegend
    {
        public SeriesLegend()
        {
            InitializeComponent();
        }
    }
}
