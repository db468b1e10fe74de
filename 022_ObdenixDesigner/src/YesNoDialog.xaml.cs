/*
 * Asks a yes/no question. Both button handlers record that a choice was made before closing. Call
 * uses that flag to tell a real No from the user simply closing the window.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using Obdenix.Designer.Controls;

namespace Obdenix.Designer
{
	public partial class YesNoDialog : ObdenixWindow
	{
		/// <summary>
		/// True only after Yes or No has been clicked.
		/// </summary>
		public bool IsDialogResultSet { get; set; }

		public YesNoDialog(string text)
		{
			InitializeComponent();
			GeneralText.Text = text;
		}

		private void YesButton_Click(object sender, RoutedEventArgs e)
		{
			IsDialogResultSet = true;
			DialogResult = true;
			Close();
		}

		private void NoButton_Click(object sender, RoutedEventArgs e)
		{
			IsDialogResultSet = true;
			DialogResult = false;
			Close();
		}

		public static bool? Call(Window owner, string text, bool allowUserCancellation = false, bool isWarning = false)
		{
			var dlg = new YesNoDialog(text);

			if (isWarning)
			{
				dlg.IconImage.Source = new BitmapImage(new Uri("/Obdenix.Designer;component/Resources/Images/EmptyState/EmptyState_WarningDialog.png", UriKind.Relative));
			}

			if (owner != null)
			{
				dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
				dlg.Owner = owner;
			}
			else
			{
				dlg.WindowStartupLocation = WindowStartupLocation.CenterScreen;
			}

			var result = dlg.ShowDialog();

			// With allowUserCancellation, closing without clicking yields null; otherwise
			// ShowDialog's own result is returned unchanged.
			return !allowUserCancellation || dlg.IsDialogResultSet ? result : null;
		}
	}
}
