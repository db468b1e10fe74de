/*
 * Code-behind for a series marker panel; it only loads its XAML.
 */
namespace Obdenix.Designer.Controls
{
    public partial class SeriesMarker
    {
        public SeriesMarker()
        {
            InitializeComponent();
        }
    }
}
