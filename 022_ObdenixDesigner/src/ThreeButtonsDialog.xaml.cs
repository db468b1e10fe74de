/*
 * Shows text with up to three captioned buttons and returns which one was pressed. Options supply
 * the text, the captions and an optional callback; a blank caption keeps its button hidden. A
 * click reads the button number from its Tag, asks the callback whether to close, and only then
 * stores the number. Call wraps construction, positioning and the blocking ShowDialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Extensions;
using Obdenix.Localization;

namespace Obdenix.Designer
{
	public partial class ThreeButtonsDialog : ObdenixWindow
	{
		/// <summary>
		/// Stays -1 until a click is accepted, so closing the window another way makes Call return
		/// -1.
		/// </summary>
		public int ButtonClicked { get; protected set; } = -1;

		private ThreeButtonsDialogOptions _options;

		public ThreeButtonsDialog(ThreeButtonsDialogOptions options)
		{
			WindowExtensions.TryRun(this, () =>
			{
				InitializeComponent();

				LocalizationManager.SetResourceValue(LocalizationManager.Property(this, TitleProperty), "_General_ObdenixDesigner");

				// Null options fall back to defaults, giving the default text and a single OK
				// button.
				_options = options ?? new ThreeButtonsDialogOptions();
				GeneralText.Text = _options.Text ?? string.Empty;

				if (_options.Button1.IsNotNullOrWhiteSpace())
				{
					Buttion1.Content = _options.Button1;
					Buttion1.Visibility = Visibility.Visible;
				}

				if (_options.Button2.IsNotNullOrWhiteSpace())
				{
					Buttion2.Content = _options.Button2;
					Buttion2.Visibility = Visibility.Visible;
				}

				if (_options.Button3.IsNotNullOrWhiteSpace())
				{
					Buttion3.Content = _options.Button3;
					Buttion3.Visibility = Visibility.Visible;
				}
			});
		}

		private void OnButtonClick(object sender, RoutedEventArgs e)
		{
			WindowExtensions.TryRun(this, () =>
			{
				var buttonNumber = Convert.ToInt32((sender as Button).Tag);
				// The callback can return false to keep the dialog open after a click; with no
				// callback every click closes.
				var close = _options.ButtonClickOperation?.Invoke(this, buttonNumber) ?? true;

				if (close)
				{
					ButtonClicked = buttonNumber;
					DialogResult = true;
				}
			});
		}

		public static int Call(Window owner, ThreeButtonsDialogOptions options)
		{
			var dlg = new ThreeButtonsDialog(options);

			if (owner != null)
			{
				dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
				dlg.Owner = owner;
			}
			else
			{
				dlg.WindowStartupLocation = WindowStartupLocation.CenterScreen;
			}

			dlg.ShowDialog();

			// Read after ShowDialog returns, so it holds the click that closed the dialog.
			return dlg.ButtonClicked;
		}
	}

	public class ThreeButtonsDialogOptions
	{
		public string Text { get; set; }

		public string Button1 { get; set; }

		public string Button2 { get; set; }

		public string Button3 { get; set; }

		public Func<Window, int, bool> ButtonClickOperation { get; set; }

		/// <summary>
		/// Default text and a single OK caption; Button2 and Button3 stay null, so their buttons
		/// stay hidden.
		/// </summary>
		public ThreeButtonsDialogOptions()
		{
			Text = "I Love Obdenix";
			Button1 = "OK";
		}
	}
}
