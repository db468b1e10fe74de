/*
 * Code-behind for a series sorting panel; it only loads its XAML.
 */
namespace Obdenix.Designer.Controls
{
    public partial class SeriesSorting
    {
        public SeriesSorting()
        {
            InitializeComponent();
        }
    }
}
