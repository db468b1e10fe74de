/*
 * Lets the user edit a XAML data template as text, optionally start from a predefined template,
 * check that the text parses, preview it and accept it. The constructor fills the text box and the
 * predefined-template combo box. The Update button copies the chosen template's text into the
 * editor. OK stores the text in DataTemplate and closes with a true result only when XamlHelper
 * can build a data template from it. Preview wraps the text in a Grid that carries the project
 * styles and binds it to the source's first item.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer
{
	/// <summary>
	///   Interaction logic for SelectTemplateDialog.xaml
	/// </summary>
	public partial class SelectTemplateDialog
	{
		#region Private Members

		/// <summary>
		/// Optional list whose first item becomes the preview's DataContext; null is allowed and
		/// only disables that binding.
		/// </summary>
		private readonly ListElementInfo _source;

		#endregion

		#region Ctors

		/// <summary>
		///   Constructor
		/// </summary>
		///
		internal SelectTemplateDialog()
			: this(string.Empty, null, null)
		{
		}

		/// <summary>
		///   Constructor
		/// </summary>
		///
		internal SelectTemplateDialog(string template)
			: this(template, null, null)
		{
		}

		/// <summary>
		///   Constructor
		/// </summary>
		///
		internal SelectTemplateDialog(string template, IDictionary<string, string> predefinedTemplates, ListElementInfo source)
		{
			InitializeComponent();
			this._source = source;

			// A null template is shown as empty text, and Validate stays disabled while the text
			// is empty, matching OnXAMLTextBoxChanged.
			TemplateTextBox.Text = template ?? string.Empty;
			ValidateButton.IsEnabled = (TemplateTextBox.Text.Length > 0);

			this.PredefinedTemplates = predefinedTemplates;

			// With no predefined templates, the combo box and its label are hidden and disabled.
			if ((this.PredefinedTemplates == null) || (this.PredefinedTemplates.Count == 0))
			{
				this.PredefinedTemplatesComboBox.IsEnabled = false;
				this.PredefinedTemplatesLabel.Visibility = Visibility.Collapsed;
				this.PredefinedTemplatesComboBox.Visibility = Visibility.Collapsed;
			}
			else
			{
				// The combo box items are the dictionary's key/value pairs, which
				// OnUpdateButtonClick relies on when it casts SelectedValue.
				this.PredefinedTemplatesComboBox.ItemsSource = this.PredefinedTemplates;
				this.PredefinedTemplatesComboBox.SelectedIndex = 0;
			}
		}

		#endregion

		#region Internals

		internal string DataTemplate { get; private set; }

		internal TemplateInfo ItemTemplate { get; private set; }

		#endregion

		#region Properties

		/// <summary>
		///   Gets the predefined templates, keyed by their display name.
		/// </summary>
		internal IDictionary<string, string> PredefinedTemplates { get; }

		#endregion

		#region Private Methods and EventHandlers

		private void OnXAMLTextBoxChanged(object sender, TextChangedEventArgs e)
		{
			this.TryRun(() =>
			{
				this.ValidateButton.IsEnabled = (TemplateTextBox.Text.Length > 0);
			});
		}

		private void OnValidateButtonClick(object sender, RoutedEventArgs e)
		{
			this.TryRun(() =>
			{
				// The created template is discarded; only success and the failure reason are used.
				if (XamlHelper.TryCreateDataTemplateFromXaml(TemplateTextBox.Text, out _, out string failedReason))
				{
					MessageBoxHelper.Show(this, ResourcesHelper.GetValue("SelectTemplateDialog_TheXAMLIsSeemsToBeValid_"));
				}
				else
				{
					MessageBoxHelper.ShowWarning(this, ResourcesHelper.GetValue("_General_TheXAMLIsNotValidOrContainsUWPSpecificComponents_Message_0_", failedReason));
				}
			});
		}

		private void OnUpdateButtonClick(object sender, RoutedEventArgs e)
		{
			this.TryRun(() =>
			{
				if (this.PredefinedTemplatesComboBox.SelectedIndex >= 0)
				{
					// A null template value becomes empty text, which then disables Validate
					// through the text-changed handler.
					this.TemplateTextBox.Text = ((KeyValuePair<string, string>)this.PredefinedTemplatesComboBox.SelectedValue).Value ?? string.Empty;
				}
			});
		}

		private void OnPredefinedTemplatesComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			this.TryRun(() =>
			{
				if (this.PredefinedTemplatesComboBox.SelectedIndex >= 0)
				{
					// The Update button is enabled here but never disabled again.
					this.UpdateButton.IsEnabled = true;
				}
			});
		}

		private void OnOKButtonClick(object sender, RoutedEventArgs e)
		{
			this.TryRun(() =>
			{
				// This is the same parse check as Validate, so an invalid template keeps the
				// dialog open with a warning.
				if (XamlHelper.TryCreateDataTemplateFromXaml(TemplateTextBox.Text, out _, out string failedReason))
				{
					// DataTemplate is set before DialogResult so the caller can read it once the
					// dialog closes with true.
					this.DataTemplate = TemplateTextBox.Text;
					this.DialogResult = true;
				}
				else
				{
					MessageBoxHelper.ShowWarning(this, ResourcesHelper.GetValue("_General_TheXAMLIsNotValidOrContainsUWPSpecificComponents_Message_0_", failedReason));
				}
			});
		}

		private void OnCancelButtonClick(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
		}

		private void OnPreviewButtonClick(object sender, RoutedEventArgs e)
		{
			// Blank text leaves any earlier preview in place.
			if (string.IsNullOrWhiteSpace(TemplateTextBox.Text))
			{
				return;
			}
			this.Layoutgrid.Children.Clear();
			try
			{
				new System.Text.ASCIIEncoding().GetBytes(TemplateTextBox.Text);
				var stringContent = XamlHelper.AdjustXamlToDesktop((TemplateTextBox.Text ?? string.Empty));
				var styleString = Core.ObdenixProject.Package.Styles.ToXaml();
				// The wrapper declares the WPF presentation and x namespaces and puts the project
				// styles in Grid.Resources, so the template text needs neither.
				Grid g = (Grid)XamlReader.Parse(@"<Grid xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"" xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml""><Grid.Resources>" + styleString + "</Grid.Resources>" + stringContent + "</Grid>");
				// Without source items, the preview's bindings have no DataContext set here.
				if (this._source != null && this._source.Items.Count > 0)
				{
					g.DataContext = this._source.Items[0];
				}
				Grid.SetColumn(g, 0);
				Grid.SetRow(g, 0);
				this.Layoutgrid.Children.Add(g);
			}
			catch (Exception ex)
			{
				// Any failure while parsing or building the preview replaces it with the exception
				// message, wrapped at the top-left of cell 0,0.
				this.Layoutgrid.Children.Clear();
				TextBlock tb = new TextBlock { Text = ex.Message, VerticalAlignment = VerticalAlignment.Top, HorizontalAlignment = HorizontalAlignment.Left, TextWrapping = TextWrapping.Wrap };
				Grid.SetColumn(tb, 0);
				Grid.SetRow(tb, 0);
				this.Layoutgrid.Children.Add(tb);
			}
		}
		#endregion
	}
}
