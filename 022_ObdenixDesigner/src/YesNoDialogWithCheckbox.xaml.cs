/*
 * Asks a yes/no question with an extra checkbox whose state is captured on either button, so
 * callers read CheckBoxValue alongside the dialog result.
 */
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer.Controls;

namespace Obdenix.Designer
{
	public partial class YesNoDialogWithCheckbox : ObdenixWindow
	{
		public bool CheckBoxValue { get; set; }

		public YesNoDialogWithCheckbox(string text, string checkBoxText, string okButtonText = null, string cancelButtonText = null)
		{
			InitializeComponent();
			GeneralText.Text = text;

			// Empty arguments keep the texts already on the controls.
			if (!checkBoxText.IsNullOrEmpty())
			{
				this.CheckBoxCheckBoxContent.Text = checkBoxText;
			}

			if (okButtonText.IsNotNullOrEmpty())
			{
				OkButton.Content = okButtonText;
			}

			if (cancelButtonText.IsNotNullOrEmpty())
			{
				CancelButton.Content = cancelButtonText;
			}
		}

		private void YesButton_Click(object sender, RoutedEventArgs e)
		{
			CheckBoxValue = CheckBoxCheckBox.IsChecked.Value;
			DialogResult = true;
		}

		private void NoButton_Click(object sender, RoutedEventArgs e)
		{
			// Captured for No as well, so the checkbox choice is kept whichever answer is given.
			CheckBoxValue = CheckBoxCheckBox.IsChecked.Value;
			DialogResult = false;
		}
	}
}
