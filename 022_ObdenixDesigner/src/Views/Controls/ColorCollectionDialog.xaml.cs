using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Xceed.Wpf.Toolkit;

namespace Obdenix.Designer.Views.Controls
{
    public partial class ColorCollectionDialog : ObdenixWindow
    {
        /// <summary>
        /// Comma-separated colors in picker order; OK stores only the pickers that hold a color.
        /// </summary>
        public string Colors { get; set; }

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="value">Is used to preload the input</param>
        public ColorCollectionDialog(string value)
        {
            InitializeComponent();
            Colors = value;
            SetColors();
        }

        /// <summary>
        /// Parses the default string and sets the corresponding colors.
        /// </summary>
        private void SetColors()
        {
            // Null or empty leaves every picker at its XAML default, so only the first one is
            // enabled.
            if (string.IsNullOrEmpty(Colors))
            {
                return;
            }

            // Each entry must be a string ColorConverter accepts. More than the 25 pickers in the
            // grid overruns the list.
            string[] colorStrings = Colors.Split(',');
            List<ColorPicker> colorPickers = ColorGrid.Children.OfType<ColorPicker>().ToList();

            int counter = 0;
            foreach (string colorString in colorStrings)
            {
                // Setting a color raises SelectedColorChanged, which enables the next picker, so
                // loaded entries unlock the pickers in order.
                colorPickers[counter].SelectedColor = (Color)ColorConverter.ConvertFromString(colorString);
                counter++;
            }
        }

        /// <summary>
        /// Saves the color values for every non empty ColorPicker separated by a comma and closes the dialog.
        /// </summary>
        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                List<ColorPicker> colorPickers = ColorGrid.Children.OfType<ColorPicker>().ToList();
                Colors = string.Empty;

                var start = true;
                // Empty pickers are skipped, so gaps close up; Color.ToString() writes #AARRGGBB,
                // which SetColors can parse again.
                foreach (ColorPicker colorPicker in colorPickers.Where(p => p.SelectedColorText != string.Empty))
                {
                    if(!start)
                    {
                        Colors += ",";
                    }
                    Colors += colorPicker.SelectedColor;
                    start = false;
                }
                DialogResult = true;
            });
        }

        /// <summary>
        /// Cancels the dialog.
        /// </summary>
        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// Sets a default option by filling some of the ColorPicker with the corresponding colors.
        /// </summary>
        private void OnDefaultButtonClick(object sender, RoutedEventArgs e)
        {
            // Clearing first disables every picker after the first; setting the five defaults then
            // re-enables pickers 2 to 6 through the change handler.
            OnClearButtonClick(sender, e);
            List<ColorPicker> colorPickers = ColorGrid.Children.OfType<ColorPicker>().ToList();
            colorPickers[0].SelectedColor = (Color)ColorConverter.ConvertFromString("#FFF44336");
            colorPickers[1].SelectedColor = (Color)ColorConverter.ConvertFromString("#FF9C27B0");
            colorPickers[2].SelectedColor = (Color)ColorConverter.ConvertFromString("#FF3F51B5");
            colorPickers[3].SelectedColor = (Color)ColorConverter.ConvertFromString("#FF009688");
            colorPickers[4].SelectedColor = (Color)ColorConverter.ConvertFromString("#FFFFEB3B");
        }

        /// <summary>
        /// Resets all the values of the ColorPickers and disables all but the first one.
        /// </summary>
        private void OnClearButtonClick(object sender, RoutedEventArgs e)
        {
            List<ColorPicker> colorPickers = ColorGrid.Children.OfType<ColorPicker>().ToList();

            int counter = 0;
            foreach (ColorPicker colorPicker in colorPickers)
            {
                // Clearing a color also raises SelectedColorChanged and enables the next picker,
                // which is why the disable follows it in the same pass.
                colorPicker.SelectedColor = null;
                if (counter != 0)
                {
                    colorPicker.IsEnabled = false;
                }
                counter++;
            }
        }

        /// <summary>
        /// Enables the next ColorPicker, wich has the follow index.
        /// </summary>
        private void Color_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color?> e)
        {
            List<ColorPicker> colorPickers = ColorGrid.Children.OfType<ColorPicker>().ToList();
            // Index of the next picker; the last picker has none, so nothing is enabled after it.
            int senderIndex = colorPickers.IndexOf((ColorPicker)sender) + 1;
            if (colorPickers.Count > senderIndex)
            {
                colorPickers[senderIndex].IsEnabled = true;
            }
        }
    }
}
