/*
 * User control for chart multiselect parts; the constructor only loads its XAML-defined layout.
 */
using System.Windows.Controls;


namespace Obdenix.Designer.Controls
{
    public partial class SfChartMultiselectParts : UserControl
    {
        #region constructor

        public SfChartMultiselectParts()
        {
            InitializeComponent();
        }

        #endregion
    }
}
