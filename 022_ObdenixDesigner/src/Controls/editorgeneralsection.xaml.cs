/*
 * Editor section that declares four bool dependency properties for its XAML and holds no other
 * logic. ShowTitleSubtitleSection and ShowHideLock default to true, while ShowPaddingSection and
 * ShowEnabled default to false. A host therefore needs to set only the flags that differ from
 * these defaults.
 */
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer.Controls
{
    public partial class EditorGeneralSection : UserControl
    {
        /// <summary>
        /// Defaults to true, so a host opts out by setting it to false.
        /// </summary>
        public static readonly DependencyProperty ShowTitleSubtitleSectionProperty = DependencyProperty.Register("ShowTitleSubtitleSection",
            typeof(bool),
            typeof(EditorGeneralSection),
            new UIPropertyMetadata(true));

        /// <summary>
        /// Defaults to true, so a host opts out by setting it to false.
        /// </summary>
        public static readonly DependencyProperty ShowHideLockProperty = DependencyProperty.Register("ShowHideLock",
            typeof(bool),
            typeof(EditorGeneralSection),
            new UIPropertyMetadata(true));

        /// <summary>
        /// Defaults to false, so a host opts in by setting it to true.
        /// </summary>
        public static readonly DependencyProperty ShowPaddingSectionProperty = DependencyProperty.Register("ShowPaddingSection",
            typeof(bool),
            typeof(EditorGeneralSection),
            new UIPropertyMetadata(false));

        /// <summary>
        /// Defaults to false, so a host opts in by setting it to true.
        /// </summary>
        public static readonly DependencyProperty ShowEnabledProperty = DependencyProperty.Register("ShowEnabled",
           typeof(bool),
           typeof(EditorGeneralSection),
           new UIPropertyMetadata(false));

        public bool ShowTitleSubtitleSection
        {
            get { return (bool)GetValue(ShowTitleSubtitleSectionProperty); }
            set { SetValue(ShowTitleSubtitleSectionProperty, value); }
        }

        public bool ShowHideLock
        {
            get { return (bool)GetValue(ShowHideLockProperty); }
            set { SetValue(ShowHideLockProperty, value); }
        }

        public bool ShowPaddingSection
        {
            get { return (bool)GetValue(ShowPaddingSectionProperty); }
            set { SetValue(ShowPaddingSectionProperty, value); }
        }

        public bool ShowEnabled
        {
            get { return (bool)GetValue(ShowEnabledProperty); }
            set { SetValue(ShowEnabledProperty, value); }
        }

        public EditorGeneralSection()
        {
            InitializeComponent();
        }
    }
}
