/*
 * User control for slider multiselect parts; the constructor only loads its XAML-defined layout
 * and nothing else.
 */
using System.Windows.Controls;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Editors;


namespace Obdenix.Designer.Controls
{
    public partial class SliderMultiselectParts : UserControl
    {
        #region constructor

        public SliderMultiselectParts()
        {
            InitializeComponent();
        }
    }

    #endregion
}
