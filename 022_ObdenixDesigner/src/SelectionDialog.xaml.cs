/*
 * Lets the user pick one of several captions and reports the integer mapped to it. Buttons are
 * built from the dictionary keys when the window loads. A click stores the matching value in
 * Result and ends the dialog with a true result.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer.Controls;

namespace Obdenix.Designer
{
	public partial class SelectionDialog : ObdenixWindow
	{
		/// <summary>
		/// Maps each button caption to the value reported in Result; the caption is the lookup key
		/// on click.
		/// </summary>
		private readonly Dictionary<string, int> _buttonsDict;

		public int Result { get; private set; }

		public SelectionDialog(string text, Dictionary<string, int> buttons)
		{
			InitializeComponent();

			GeneralText.Text = text;

			_buttonsDict = buttons;
			// -1 means no choice and stays if the dialog closes without a button click.
			Result = -1;
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			// Nothing to choose from, so the dialog ends at once with a false result.
			if (_buttonsDict == null || _buttonsDict.Count <= 0)
			{
				DialogResult = false;
			}
			else
			{
				var lastButton = _buttonsDict.Keys.Last();
				foreach (var key in _buttonsDict.Keys)
				{
					var btn = new ValriMexButton();
					btn.Style = FindResource("FilledButtonStyle") as Style;
					btn.Content = key;
					// Every button but the last gets 10 of right spacing, e.g. keys
					// "Save","Discard" give Save a right margin of 10 and Discard none.
					btn.Margin = key.Equals(lastButton) ? new Thickness(0) : new Thickness(0, 0, 10, 0);

					btn.Click += Button_Click;

					ButtonsStackPanel.Children.Add(btn);
				}
			}
		}
		
		private void Button_Click(object sender, System.EventArgs e)
		{
			var clickedText = (sender as Button)?.Content as string;
			// Result is the value mapped to the clicked caption, or -1 for an empty caption.
			Result = string.IsNullOrEmpty(clickedText) ? -1 : _buttonsDict[clickedText];

			DialogResult = true;
		}
	}
}
