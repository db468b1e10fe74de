/*
 * Code-behind for a series label panel that exposes three boolean dependency properties, all true
 * by default. When the template is applied, it limits its format editor to number and time span
 * formats.
 */
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer.Controls
{
    public partial class SeriesLabel
    {

        /// <summary>
        /// Registered with plain PropertyMetadata, so setting it carries no layout or rendering
        /// flags of its own.
        /// </summary>
        public static readonly DependencyProperty ShowAdornmentPositionProperty = DependencyProperty.Register(nameof(ShowAdornmentPosition),
            typeof(bool),
            typeof(SeriesLabel),
            new PropertyMetadata(true));
        public bool ShowAdornmentPosition
        {
            get => (bool)GetValue(ShowAdornmentPositionProperty);
            set => SetValue(ShowAdornmentPositionProperty, value);
        }

        public static readonly DependencyProperty ShowNullCheckboxProperty = DependencyProperty.Register(nameof(ShowNullCheckbox),
            typeof(bool),
            typeof(SeriesLabel),
            new PropertyMetadata(true));
        public bool ShowNullCheckbox
        {
            get => (bool)GetValue(ShowNullCheckboxProperty);
            set => SetValue(ShowNullCheckboxProperty, value);
        }

        public static readonly DependencyProperty ShowLabelProperty = DependencyProperty.Register(nameof(ShowLabel),
            typeof(bool),
            typeof(SeriesLabel),
            new PropertyMetadata(true));
        public bool ShowLabel
        {
            get => (bool)GetValue(ShowLabelProperty);
            set => SetValue(ShowLabelProperty, value);
        }

        public SeriesLabel()
        {
            InitializeComponent();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Runs after base.OnApplyTemplate, so the format editor's selection box offers
            // NumberAndTimeSpan choices each time the template is applied.
            FormatPropertyEditor.FormatSelectionBox.FormatType = FormatSelectionTypes.NumberAndTimeSpan;
        }
    }
}
