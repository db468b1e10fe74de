/*
 * Lets the user pick a data element from the open project's package and turns that choice into a
 * binding string for a designer property. A constructor fixes the wanted category, and optionally
 * the scalar type, and hides the controls that category cannot use. OnLoaded fills the single and
 * list combo boxes and preselects whatever the incoming text already binds to. The radio buttons
 * and combo boxes keep each other in step. OnOKButtonClick builds BindingString, checks it against
 * the wanted category and type, and closes the dialog only when that check passes.
 */
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer
{
	public partial class SelectDataDialog : Window
	{
		#region Fields

		/// <summary>
		/// Incoming binding text, parsed in OnLoaded to preselect the current choice; null is
		/// stored as empty.
		/// </summary>
		private readonly string _text;
		private readonly DataElementInfoCategories _category;
		/// <summary>
		/// Wanted scalar type; it stays null when the category constructor is called directly, and
		/// then the type check in OnOKButtonClick is skipped.
		/// </summary>
		private readonly DataElementInfoTypes? _type;
		private readonly bool _allowStringAssignment;
		private readonly bool _allowBooleanAssignment;

		#endregion Fields

		#region Properties

		/// <summary>
		/// The caller reads this after ShowDialog returns true; it is assigned before the checks,
		/// so it can also hold a value the dialog then refused.
		/// </summary>
		internal string BindingString { get; private set; }

		#endregion Properties

		#region Constructors

		internal SelectDataDialog(string text, DataElementInfoCategories category)
		{
			InitializeComponent();

			_text = text ?? string.Empty;
			_category = category;

			// Object keeps the list combo box and its column choice but no row box, while Tabular
			// keeps only the list combo box. Both hide the single-value grid and the list radio
			// button, so the list mode is entered through the combo box, whose selection handler
			// checks the hidden radio button.
			if (_category is DataElementInfoCategories.Tabular or DataElementInfoCategories.Object)
			{
				TabluarRowLabel.Visibility = Visibility.Collapsed;
				TabularRowTextBox.Visibility = Visibility.Collapsed;

				SingleGrid.Visibility = Visibility.Collapsed;
				TabularRadioButton.Visibility = Visibility.Collapsed;
				if (_category == DataElementInfoCategories.Tabular)
				{
					TabularColumnLabel.Visibility = Visibility.Collapsed;
					TabularColumnComboBox.Visibility = Visibility.Collapsed;
				}
			}
			else if (_category == DataElementInfoCategories.TabularOrPrimitive)
			{
				// A list and column can be chosen, but no row, because the result binds to the
				// whole column.
				TabluarRowLabel.Visibility = Visibility.Collapsed;
				TabularRowTextBox.Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Typed single-value binding; _allowBooleanAssignment stays false, so the type check in
		/// OnOKButtonClick always runs for dialogs built this way.
		/// </summary>
		internal SelectDataDialog(string text, DataElementInfoTypes type, bool allowStringAssignment)
			: this(text, DataElementInfoCategories.Single)
		{
			_type = type;
			_allowStringAssignment = allowStringAssignment;
			_allowBooleanAssignment = false;
		}

		/// <summary>
		/// Single-value binding of any kind: Number with both string and Boolean allowed is exactly
		/// the combination that skips the type check.
		/// </summary>
		internal SelectDataDialog(string text)
			: this(text, DataElementInfoCategories.Single)
		{
			_type = DataElementInfoTypes.Number;
			_allowStringAssignment = true;
			_allowBooleanAssignment = true;
		}

		#endregion Constructors

		#region Handlers

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			this.TryRun(() =>
			{
				var data = ObdenixProject.Package!.Data;
				// With no single elements in the package, the whole single option is disabled.
				SingleComboBox.ItemsSource = data.Elements.Where(i => i.GetElementCategory() == DataElementInfoCategories.Single).ToArray();
				if (SingleComboBox.Items.Count == 0)
				{
					SingleComboBox.IsEnabled = false;
					SingleRadioButton.IsEnabled = false;
				}

				if (_category is DataElementInfoCategories.Tabular or DataElementInfoCategories.TabularOrPrimitive)
				{
					TabularComboBox.ItemsSource = data.Elements.Where(i => i.GetElementCategory() == DataElementInfoCategories.Tabular).ToArray();
					if (TabularComboBox.Items.Count == 0)
					{
						TabularComboBox.IsEnabled = false;
						TabularRadioButton.IsEnabled = false;
					}
				}
				else if (_category == DataElementInfoCategories.Single)
				{
					TabularComboBox.ItemsSource = data.Elements.Where(i => i.GetElementCategory() == DataElementInfoCategories.Tabular).ToArray();
					if (TabularComboBox.Items.Count == 0)
					{
						TabularComboBox.IsEnabled = false;
						TabularRadioButton.IsEnabled = false;
					}
				}

				TabularComboBox.ItemsSource = data.Elements.Where(i => i.GetElementCategory() == DataElementInfoCategories.Tabular).ToArray();
				if (TabularComboBox.Items.Count == 0)
				{
					TabularComboBox.IsEnabled = false;
					TabularRadioButton.IsEnabled = false;
				}

				// When Parse yields null, nothing is preselected.
				var binding = DesignerBinding.Parse(_text);
				if (binding != null)
				{
					// If no element has that name, nothing is preselected.
					var selectedDataElement = data.Elements[binding.ElementName];
					if (selectedDataElement != null)
					{
						var category = selectedDataElement.GetElementCategory();
						if (category == DataElementInfoCategories.Single)
						{
							SingleRadioButton.IsChecked = true;
							SingleComboBox.SelectedItem = selectedDataElement;
						}
						else if (category == DataElementInfoCategories.Tabular)
						{
							TabularRadioButton.IsChecked = true;
							// Setting SelectedItem raises OnTabularComboBoxSelectionChanged, which
							// fills the column list before Path is written into the column box.
							TabularComboBox.SelectedItem = selectedDataElement;
							TabularColumnComboBox.Text = binding.Path;

							// An index of -1 or below means the binding names no row, so the row
							// box keeps its text.
							if (binding.Index > -1)
							{
								if (selectedDataElement is ListElementInfo list)
								{
									var selectedDataElementInfoSelectedColumn = list.Columns[binding.Path ?? string.Empty];
									TabularRowTextBox.Text = binding.Index.ToString()!;
								}
							}
						}
					}
				}
			});
		}

		private void OnSingleRadioButtonChecked(object sender, RoutedEventArgs e)
		{
			// Checking the radio button with nothing chosen picks the first element; a single
			// value has no column or row, so those inputs are disabled.
			if (SingleRadioButton.IsChecked == true
				&& SingleComboBox.SelectedIndex < 0)
			{
				SingleComboBox.SelectedIndex = 0;
			}

			TabularColumnComboBox.IsEnabled = false;
			TabularRowTextBox.IsEnabled = false;
		}

		private void OnTabularRadioButtonChecked(object sender, RoutedEventArgs e)
		{
			if (TabularRadioButton.IsChecked == true
				&& TabularComboBox.SelectedIndex < 0)
			{
				TabularComboBox.SelectedIndex = 0;
			}

			TabularColumnComboBox.IsEnabled = true;
			TabularRowTextBox.IsEnabled = true;
		}

		private void OnSingleComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// A pick in either combo box switches the mode to match it, so the radio buttons
			// follow the combo boxes as well as the other way round.
			SingleRadioButton.IsChecked = true;
		}

		private void OnTabularComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			TabularRadioButton.IsChecked = true;

			var selectedElement = TabularComboBox.SelectedItem as ListElementInfo;
			// The cast relies on each list element being a ListElementInfo; with no columns the
			// column box is disabled.
			TabularColumnComboBox.ItemsSource = selectedElement!.Columns.ToArray();
			TabularColumnComboBox.IsEnabled = TabularColumnComboBox.Items.Count > 0;
			// A single value must name a column, so for Single the first column is preselected;
			// other categories leave that choice to the user.
			if (_category is DataElementInfoCategories.Single
				&& TabularColumnComboBox.SelectedIndex < 0)
			{
				TabularColumnComboBox.SelectedIndex = 0;
			}
		}

		private void OnOKButtonClick(object sender, RoutedEventArgs e)
		{
			this.TryRun(() =>
			{
				var resultCategory = DataElementInfoCategories.Tabular;
				DataElementInfoTypes? resultType = null;

				if (SingleRadioButton.IsChecked == true)
				{
					var selectedElement = SingleComboBox.SelectedItem as DataElementInfo;

					// Doubled braces in the pattern are literal, so an element named Speed gives
					// {Speed}.
					this.BindingString = "{{{0}}}".ReplaceWith(selectedElement.Name);
					resultCategory = DataElementInfoCategories.Single;
					// The element's own type feeds the type check further down.
					resultType = selectedElement.GetElementType();
				}
				else if (TabularRadioButton.IsChecked == true)
				{
					var selectedName = (TabularComboBox.SelectedItem as DataElementInfo).Name;
					// An empty row box counts as row 0; non-numeric text makes int.Parse throw
					// inside TryRun.
					var selectedIndex = int.Parse(TabularRowTextBox.Text.Length == 0 ? "0" : TabularRowTextBox.Text);

					if (_category == DataElementInfoCategories.Object)
					{
						// Row 2 of a list named Orders gives {Orders[2]}.
						this.BindingString = "{{{0}[{1}]}}".ReplaceWith(selectedName, selectedIndex);
						resultCategory = DataElementInfoCategories.Object;
					}
					else if (_category == DataElementInfoCategories.Tabular)
					{
						if (selectedIndex < 0)
						{
							MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_TheLowestValidNumberIs_0_", "0"));
							return;
						}

						this.BindingString = "{{{0}}}".ReplaceWith(selectedName);
						resultCategory = DataElementInfoCategories.Tabular;
					}
					else if (_category == DataElementInfoCategories.TabularOrPrimitive)
					{
						var selectedColumn = TabularColumnComboBox.SelectedItem as ListElementColumnInfo;
						if (selectedColumn == null)
						{
							MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_PleaseSelectAColumn_"));
							return;
						}

						// The accessor's form comes from DesignerBinding.FormatColumnAccessor; the
						// result still counts as Tabular because it spans all rows.
						this.BindingString = "{{{0}{1}}}".ReplaceWith(selectedName, DesignerBinding.FormatColumnAccessor(selectedColumn.Name));
						resultCategory = DataElementInfoCategories.Tabular;
					}
					else if (_category == DataElementInfoCategories.Single)
					{
						var selectedColumn = TabularColumnComboBox.SelectedItem as ListElementColumnInfo;
						// The row is checked before the column, so a negative row is reported
						// first.
						if (selectedIndex < 0)
						{
							MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_TheLowestValidNumberIs_0_", "0"));
							return;
						}
						if (selectedColumn == null)
						{
							MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_PleaseSelectAColumn_"));
							return;
						}

						this.BindingString = "{{{0}[{1}]{2}}}".ReplaceWith(selectedName, selectedIndex, DesignerBinding.FormatColumnAccessor(selectedColumn.Name));
						resultCategory = DataElementInfoCategories.Single;
						// The type check compares the column's data type, not the list's.
						resultType = selectedColumn.DataType;
					}
				}
				else
				{
					// With neither radio button checked, the user is asked to choose and the
					// dialog stays open.
					resultCategory = DataElementInfoCategories.Tabular;
					MessageBoxHelper.Show(this, ResourcesHelper.GetValue("SelectDataDialog_PleaseFirstSelectAnObject_"));
					return;
				}

				// TabularOrPrimitive accepts whatever was built; every other category must get
				// back exactly its own category. For example, choosing a single element while the
				// dialog wants Object shows the object message.
				if (_category != DataElementInfoCategories.TabularOrPrimitive)
				{
					if (resultCategory != _category)
					{
						if (_category == DataElementInfoCategories.Single)
						{
							MessageBoxHelper.Show(this, ResourcesHelper.GetValue("SelectDataDialog_YouNeedToDefineASingleValueToBindToSelectedProperty_"));
							return;
						}

						if (_category == DataElementInfoCategories.Object)
						{
							MessageBoxHelper.Show(this, ResourcesHelper.GetValue("SelectDataDialog_YouNeedToDefineAnObjectValueToBindToSelectedProperty_"));
							return;
						}

						if (_category == DataElementInfoCategories.Tabular)
						{
							MessageBoxHelper.Show(this, ResourcesHelper.GetValue("SelectDataDialog_YouNeedToDefineAList_tabular_ValueToBindToSelectedProperty_"));
						}
						// Returning without setting DialogResult keeps the dialog open for another
						// choice.
						return;
					}
					else if (_category == DataElementInfoCategories.Single
						&& _type.HasValue)
					{
						// A type matches if it equals _type, or is String while strings are
						// allowed. With _type Boolean and strings allowed, a String column passes
						// and a Number column fails with the "type or string" message.
						if (_type != DataElementInfoTypes.Number
							|| _allowStringAssignment == false
							|| _allowBooleanAssignment == false)
						{
							if (resultType != null
								&& (resultType == _type
									|| resultType == DataElementInfoTypes.String
									&& _allowStringAssignment))
							{
								// Ok
							}
							else
							{
								if (_allowStringAssignment == false)
								{
									MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_YouNeedToDefineASingleValueOfType_0_ToBindToSelectedProperty", _type.ToString()!));
								}
								else
								{
									MessageBoxHelper.Show(this, ResourcesHelper.GetValue("SelectDataDialog_YouNeedToDefineAScalarValueOfType_0_OrStringToBeBoundToTheSe", _type.ToString()!));
								}
								return;
							}
						}
					}
				}

				// Setting DialogResult closes the modal window and makes ShowDialog return true.
				this.DialogResult = true;
			});
		}

		private void OnCancelButtonClick(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
		}

		#endregion Handlers
	}
}
