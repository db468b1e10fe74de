/*
 * A modal dialog that shows text in a syntax-highlighting editor, with an optional read-only mode
 * and a menu that inserts variable markers. The constructor chooses the language: XQL gets a
 * custom XqlLanguage, and any other name must match a Syncfusion Languages member. The variable
 * menu is built once from the string, number and boolean data elements of the main window's
 * package. Clicking a menu item inserts "#[name]#" at the caret. OK and Cancel set DialogResult
 * for the caller.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Obdenix.Designer.Controls;
using Syncfusion.Windows.Edit;

// ReSharper disable AssignNullToNotNullAttribute

namespace Obdenix.Designer
{
	/// <summary>
	/// Interaction logic for SfSyntaxEditorEnlargedDialog.xaml
	/// </summary>
	public partial class SfSyntaxEditorEnlargedDialog : ObdenixWindow
	{
		internal List<MenuItem> Variables { get; set; }

		public SfSyntaxEditorEnlargedDialog()
		{
			this.InitializeComponent();
			this.Editor.EnterKeyBehavior = EnterKeyBehavior.Space;
		}

		internal SfSyntaxEditorEnlargedDialog(string originalString, string documentLanguage) : this(originalString, documentLanguage, false)
		{
		}

		internal SfSyntaxEditorEnlargedDialog(string originalString, string documentLanguage, bool isReadOnly) : this()
		{
			// Null text shows as an empty editor.
			this.Editor.Text = originalString ?? string.Empty;
			// documentLanguage must not be null. Only the XQL check ignores case.
			if (documentLanguage.Equals("XQL", StringComparison.OrdinalIgnoreCase))
			{
				this.Editor.DocumentLanguage = Syncfusion.Windows.Edit.Languages.Custom;
				this.Editor.CustomLanguage = new XqlLanguage(this.Editor);
			}
			else
			{
				// Enum.Parse is case-sensitive here and throws for a name that is not a Languages
				// member.
				this.Editor.DocumentLanguage = (Syncfusion.Windows.Edit.Languages)Enum.Parse(typeof(Syncfusion.Windows.Edit.Languages), documentLanguage);
			}

			if (isReadOnly)
			{
				this.Editor.IsReadOnly = true;
				// In read-only mode the text cannot be edited and only OK remains to close the
				// dialog.
				this.CancelButton.Visibility = Visibility.Collapsed;
				this.Title = ResourcesHelper.GetValue("SfSyntaxEditorEnlargedDialog_EditStatementDialog_ReadOnly");
			}

			// A menu is always created, but the button is hidden when the package has no string,
			// number or boolean elements.
			this.AddVarButton.Menu = new();
			this.Variables = this.FillVars();
			if (this.Variables.Count > 0)
			{
				this.AddVarButton.Menu.ItemsSource = this.Variables;
			}
			else
			{
				this.AddVarButton.Visibility = Visibility.Collapsed;
			}
		}

		private List<MenuItem> FillVars()
		{
			List<MenuItem> items = new List<MenuItem>();
			// Reads the current main window's package, so that window and its package must exist.
			// Elements of other kinds are skipped.
			foreach (var element in Designer.MainWindow.Current.ViewModel.Package.Data.Elements)
			{
				if (element is DataModels.ObdenixStringElementInfo str)
				{
					var itemVariable = new MenuItem()
					{
						Header = element.Name,
						Icon = "pb_datasource_string"
					};
					itemVariable.Click += this.AddVariable;
					items.Add(itemVariable);
				}
				else if (element is DataModels.ObdenixNumberElementInfo num)
				{
					var itemVariable = new MenuItem()
					{
						Header = element.Name,
						Icon = "pb_datasource_number"
					};
					itemVariable.Click += this.AddVariable;
					items.Add(itemVariable);
				}
				else if (element is DataModels.ObdenixBooleanElementInfo boolean)
				{
					var itemVariable = new MenuItem()
					{
						Header = element.Name,
						Icon = "pb_datasource_boolean"
					};
					itemVariable.Click += this.AddVariable;
					items.Add(itemVariable);
				}
			}
			return items;
		}

		private void AddVariable(object sender, RoutedEventArgs e)
		{
			if (sender is MenuItem item)
			{
				// LineNumber is 1-based, hence the -1 when indexing Lines. CursorIndex is used as
				// the column within that line.
				var cursorIndex = this.Editor.CursorIndex;
				var lineIndex = this.Editor.LineNumber;
				var varName = item.Header as string;
				var t = this.Editor.Lines[lineIndex - 1].Text.Insert(cursorIndex, "#[" + varName + "]#");
				this.Editor.Lines[lineIndex - 1].Text = t;
				// The caret moves past the marker by the name length plus 4 for "#[" and "]#". For
				// example, caret 3 and name Speed give 3 + 5 + 4 = 12.
				this.Editor.SelectLines(lineIndex, lineIndex, cursorIndex + varName.Length + 4, cursorIndex + varName.Length + 4);
				this.Editor.Focus();
			}
		}

		private void AddVarButtonClick(object sender, RoutedEventArgs e)
		{
			this.AddVarButton.Menu.IsOpen = true;
		}

		private void OKButton_OnClick(object sender, RoutedEventArgs e)
		{
			// Setting DialogResult closes a window opened with ShowDialog and passes the choice
			// back to the caller.
			this.DialogResult = true;
		}


		private void CancelButton_OnClick(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
		}
	}
}
