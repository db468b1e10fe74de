/*
 * Editor section whose code-behind only declares two bool dependency properties, ShowCornerRadius
 * and UseGradientForBackground. Both default to false, and the section has no other logic.
 */
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Properties;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer.Controls
{
    public partial class EditorAppearanceSection : UserControl
    {
        /// <summary>
        /// As dependency properties, these flags can be set or bound by the host XAML on each use
        /// of the section.
        /// </summary>
        public static readonly DependencyProperty ShowCornerRadiusProperty = DependencyProperty.Register("ShowCornerRadius",
            typeof(bool),
            typeof(EditorAppearanceSection),
            new UIPropertyMetadata(false));

        public static readonly DependencyProperty UseGradientForBackgroundProperty = DependencyProperty.Register("UseGradientForBackground",
            typeof(bool),
            typeof(EditorAppearanceSection),
            new UIPropertyMetadata(false));

        public bool ShowCornerRadius
        {
            get { return (bool)GetValue(ShowCornerRadiusProperty); }
            set { SetValue(ShowCornerRadiusProperty, value); }
        }

        public bool UseGradientForBackground
        {
            get { return (bool)GetValue(UseGradientForBackgroundProperty); }
            set { SetValue(UseGradientForBackgroundProperty, value); }
        }

        public EditorAppearanceSection()
        {
            InitializeComponent();
        }
    }
}
