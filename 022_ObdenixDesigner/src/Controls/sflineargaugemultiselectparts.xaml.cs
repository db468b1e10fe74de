/*
 * User control for linear gauge multiselect parts; the constructor only loads its XAML-defined
 * layout and nothing else.
 */
using System.Windows.Controls;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Editors;


namespace Obdenix.Designer.Controls
{
    public partial class SfLinearGaugeMultiselectParts : UserControl
    {
        #region constructor

        public SfLinearGaugeMultiselectParts()
        {
            InitializeComponent();
        }
    }

    #endregion
}
