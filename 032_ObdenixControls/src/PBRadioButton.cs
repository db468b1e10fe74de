/*
 * Radio button whose look is driven by dependency properties read by its default style: the label
 * text, brushes for the circle's fill, border and checked mark in both states, and the label's
 * padding and position. Beyond the template lookup it adds one behavior, a key handler that checks
 * the button on Right, Up, Add or Enter. Through IIsTabable it reports its templated parent for
 * tab handling.
 */
using Obdenix.Controls.Helpers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Obdenix.Controls
{
    public class PBRadioButton : RadioButton, IIsTabable
    {
        #region Public Properties

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set
            {
                SetValue(TextProperty, value);
            }
        }

        /// <summary>
        /// Defaults to "Option", so a button with no Text set still shows that label.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text",
            typeof(string),
            typeof(PBRadioButton),
            new PropertyMetadata("Option"));

        public Brush CircleColorChecked
        {
            get { return (Brush)GetValue(CircleColorCheckedProperty); }
            set
            {
                SetValue(CircleColorCheckedProperty, value);
            }
        }

        public static readonly DependencyProperty CircleColorCheckedProperty = DependencyProperty.Register(
            "CircleColorChecked",
            typeof(Brush),
            typeof(PBRadioButton),
            new PropertyMetadata(Brushes.Black));

        public Brush CircleBackgroundColor
        {
            get { return (Brush)GetValue(CircleBackgroundColorProperty); }
            set
            {
                SetValue(CircleBackgroundColorProperty, value);
            }
        }

        public static readonly DependencyProperty CircleBackgroundColorProperty = DependencyProperty.Register(
            "CircleBackgroundColor",
            typeof(Brush),
            typeof(PBRadioButton),
            new PropertyMetadata(Brushes.White));

        public Brush CircleBackgroundColorChecked
        {
            get { return (Brush)GetValue(CircleBackgroundColorCheckedProperty); }
            set
            {
                SetValue(CircleBackgroundColorCheckedProperty, value);
            }
        }

        public static readonly DependencyProperty CircleBackgroundColorCheckedProperty = DependencyProperty.Register(
            "CircleBackgroundColorChecked",
            typeof(Brush),
            typeof(PBRadioButton),
            new PropertyMetadata(Brushes.White));

        public Brush CircleBorderBrush
        {
            get { return (Brush)GetValue(CircleBorderBrushProperty); }
            set
            {
                SetValue(CircleBorderBrushProperty, value);
            }
        }

        /// <summary>
        /// The default brush is built once at registration and is shared by every instance that
        /// does not set its own value.
        /// </summary>
        public static readonly DependencyProperty CircleBorderBrushProperty = DependencyProperty.Register(
            "CircleBorderBrush",
            typeof(Brush),
            typeof(PBRadioButton),
            new PropertyMetadata(new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF707070"))));

        public Brush CircleBorderBrushChecked
        {
            get { return (Brush)GetValue(CircleBorderBrushCheckedProperty); }
            set
            {
                SetValue(CircleBorderBrushCheckedProperty, value);
            }
        }

        /// <summary>
        /// Same shared default as the unchecked border, so the border looks the same in both states
        /// until one of them is set.
        /// </summary>
        public static readonly DependencyProperty CircleBorderBrushCheckedProperty = DependencyProperty.Register(
            "CircleBorderBrushChecked",
            typeof(Brush),
            typeof(PBRadioButton),
            new PropertyMetadata(new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF707070"))));


        public Thickness LabelPadding
        {
            get { return (Thickness)GetValue(LabelPaddingProperty); }
            set
            {
                SetValue(LabelPaddingProperty, value);
            }
        }

        /// <summary>
        /// Default of 10 on the left side only, which places the gap between the circle and a label
        /// at the default Right position.
        /// </summary>
        public static readonly DependencyProperty LabelPaddingProperty = DependencyProperty.Register(
            "LabelPadding",
            typeof(Thickness),
            typeof(PBRadioButton),
            new PropertyMetadata(new Thickness(10.0, 0.0, 0.0, 0.0)));

        public ControlLabelPlacement LabelPosition
        {
            get { return (ControlLabelPlacement)GetValue(LabelPositionProperty); }
            set
            {
                SetValue(LabelPositionProperty, value);
            }
        }

        /// <summary>
        /// Right by default; no code here reacts to a change, so the value only matters where the
        /// style reads it.
        /// </summary>
        public static readonly DependencyProperty LabelPositionProperty = DependencyProperty.Register(
            "LabelPosition",
            typeof(ControlLabelPlacement),
            typeof(PBRadioButton),
            new PropertyMetadata(ControlLabelPlacement.Right));


        protected Grid TemplateRoot { get; set; }

        #endregion

        #region Constructors

        public PBRadioButton()
        {
            // Points the control at its own default style instead of the RadioButton one, which is
            // where all these properties are used.
            DefaultStyleKey = typeof(PBRadioButton);
        }

        #endregion

        #region Public Methods

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Fetched by name and stays null if the template has no Grid called templateRoot.
            TemplateRoot = GetTemplateChild("templateRoot") as Grid;
            // The handler is attached when the template is applied, not in the constructor.
            PreviewKeyDown += PBRadioButton_PreviewKeyDown;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Right, Up, the keypad Add key and Enter all check this button, and marking the event
        /// handled keeps the keystroke from the ordinary KeyDown handlers. Other keys, including
        /// Left and Down, pass through unchanged.
        /// </summary>
        private void PBRadioButton_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Right || 
                e.Key == Key.Up || 
                e.Key == Key.Add || 
                e.Key == Key.Enter)
            {
                IsChecked = true;
                e.Handled = true;
            }
        }
        #endregion
        #region IIsTabable Implementaion

        /// <summary>
        /// Returns the control whose template contains this button, or null when the button is not
        /// inside another control's template or that parent is not a Control.
        /// </summary>
        public Control GetTabControl()
        {
            return TemplatedParent as Control;
        }

        #endregion
    }
}
