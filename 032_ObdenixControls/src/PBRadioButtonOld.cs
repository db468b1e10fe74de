/*
 * Radio button styled through dependency properties for its label and circle brushes, which also
 * resizes the two columns of the template's templateRoot grid from the Text value. Changes to Text
 * run UpdateGridColumnsByOfTheGivenText, and OnApplyTemplate runs it again with the current Text,
 * because a change made before the template exists finds no grid and is skipped. A key handler
 * checks the button on Right, Up, Add or Enter, and IIsTabable reports the templated parent for
 * tab handling.
 */
using Obdenix.Controls.Helpers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Obdenix.Controls
{
    public class PBRadioButtonOld : RadioButton, IIsTabable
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
        /// Defaults to "Option", so the label column is given space even when Text is never set.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text",
            typeof(string),
            typeof(PBRadioButtonOld),
            new PropertyMetadata("Option", OnTextPropertyChanged));

        private static void OnTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PBRadioButtonOld)d).OnTextChanged((string)e.OldValue, (string)e.NewValue);
        }

        /// <summary>
        /// Called for every Text change, including ones made before the template is applied, when
        /// the column update finds no grid and does nothing.
        /// </summary>
        protected virtual void OnTextChanged(string oldValue, string newValue)
        {
			UpdateGridColumnsByOfTheGivenText(newValue);
		}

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
            typeof(PBRadioButtonOld),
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
            typeof(PBRadioButtonOld),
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
            typeof(PBRadioButtonOld),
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
            typeof(PBRadioButtonOld),
            new PropertyMetadata(new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF707070"))));

        public Brush CircleBorderBrushChecked
        {
            get { return (Brush)GetValue(CircleBorderBrushCheckedProperty); }
            set
            {
                SetValue(CircleBorderBrushCheckedProperty, value);
            }
        }

        public static readonly DependencyProperty CircleBorderBrushCheckedProperty = DependencyProperty.Register(
            "CircleBorderBrushChecked",
            typeof(Brush),
            typeof(PBRadioButtonOld),
            new PropertyMetadata(new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF707070"))));
        
        
        protected Grid TemplateRoot { get; set; }
        
        #endregion

        #region Constructors

        public PBRadioButtonOld()
        {
            DefaultStyleKey = typeof(PBRadioButtonOld);
        }

        #endregion

        #region Public Methods

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

			// Fetched by name; stays null if the template has no Grid called templateRoot, and the
			// column update then does nothing.
			TemplateRoot = GetTemplateChild("templateRoot") as Grid;

            // Applies the layout for the Text already set, since earlier changes could not reach
            // the grid.
            UpdateGridColumnsByOfTheGivenText(Text);

            // The key handler is attached when the template is applied, not in the constructor.
            PreviewKeyDown += PBRadioButtonOld_PreviewKeyDown;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Right, Up, the keypad Add key and Enter check this button, and the event is marked
        /// handled so the ordinary KeyDown handlers do not see it; other keys pass through.
        /// </summary>
        private void PBRadioButtonOld_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Right || 
                e.Key == System.Windows.Input.Key.Up || 
                e.Key == System.Windows.Input.Key.Add || 
                e.Key == System.Windows.Input.Key.Enter)
            {
                IsChecked = true;
                e.Handled = true;
            }
        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// Needs templateRoot to have at least two column definitions. With null or empty text the
        /// circle column takes all the space and the label column gets zero width; with text the
        /// columns split 2 to 10 by star sizing, so a 240 wide grid gives 40 to the circle and 200
        /// to the label.
        /// </summary>
        protected void UpdateGridColumnsByOfTheGivenText(string text)
		{
			if (TemplateRoot != null)
			{
				if (string.IsNullOrEmpty(text))
				{
					TemplateRoot.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
					TemplateRoot.ColumnDefinitions[1].Width = new GridLength(0);
				}
				else
				{
					TemplateRoot.ColumnDefinitions[0].Width = new GridLength(2, GridUnitType.Star);
					TemplateRoot.ColumnDefinitions[1].Width = new GridLength(10, GridUnitType.Star);
				}
			}
		}

		#endregion

		#region IIsTabable Implementaion

		/// <summary>
		/// Returns the control whose template contains this button, or null when there is none or
		/// it is not a Control.
		/// </summary>
		public Control GetTabControl() {
            return TemplatedParent as Control;
        }

        #endregion
    }
}
