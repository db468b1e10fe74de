/*
 * Code-behind for an editor section defined entirely in XAML; construction only loads that markup.
 */
using Obdenix.Designer.Controls;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer.Controls
{
    public partial class EditorAdvancedSection : UserControl
    {
        public EditorAdvancedSection()
        {
            InitializeComponent();
        }
    }
}
