/*
 * Collects a list name, a set of columns and, for some lists, an include-data flag before a list
 * is added to the hub. The constructor converts each incoming column into a hub data source column
 * and adds the same instance to both the full and the selected collections, so every column starts
 * out selected. The combo box shows the full collection and is bound to the selected one. The OK
 * handler checks the input and then closes with a true DialogResult, after which callers read
 * ListName, SelectedColumns, IncludeData and Items.
 */
using Obdenix.Designer.Controls;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.DataModels.Data;
using Obdenix.Designer.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Syncfusion.Windows.Tools.Controls;

namespace Obdenix.Designer
{
   /// <summary>
   /// Interaction logic for AddListToHubDialog.xaml
   /// </summary>
   internal partial class AddListToHubDialog : ObdenixWindow
   {
      /// <summary>
      /// Holds every converted column. These are the same instances held in _selectedColumns, so
      /// the selection matches them by reference.
      /// </summary>
      private readonly ObservableCollection<ObdenixHUBDataSourceColumn> _allColumns;
      private readonly ObservableCollection<ObdenixHUBDataSourceColumn> _selectedColumns;
      /// <summary>
      /// True when the source is already a hub list. This relabels the checkbox and skips the
      /// Id-column check on OK.
      /// </summary>
      private readonly bool _isHubList;

      public string ListName => NameBox.Text;
      public ObservableCollection<ObdenixHUBDataSourceColumn> SelectedColumns { get => _selectedColumns; }
      /// <summary>
      /// An indeterminate (null) check state reads as false.
      /// </summary>
      public bool IncludeData => IncludeDataCheckBox.IsChecked.GetValueOrDefault();
      /// <summary>
      /// Holds whatever the caller passed, which is null when the argument is omitted.
      /// </summary>
      public ObjectElementInfoCollection Items { get; }
      public AddListToHubDialog(string name, ListElementColumnInfoCollection columns, bool isVariableList = false, ObjectElementInfoCollection? items = null, bool isHubList = false)
      {
         InitializeComponent();
         NameBox.Text = name;
         Items = items;
         _isHubList = isHubList;
         // The checkbox is shown only for variable lists or hub lists. Hub lists relabel it to
         // refer to preview data.
         if (isVariableList || isHubList)
         {
            IncludeDataCheckBox.Visibility = Visibility.Visible;
            if (isHubList)
            {
               IncludeDataCheckBox.Content = ResourcesHelper.GetValue("AddListToHubDialog_IncludePreviewData");
            }
         }
         else
         {
            IncludeDataCheckBox.Visibility = Visibility.Collapsed;
         }

         _allColumns = new ObservableCollection<ObdenixHUBDataSourceColumn>();
         _selectedColumns = new ObservableCollection<ObdenixHUBDataSourceColumn>();
         foreach (var column in columns)
         {
            // Name prefers ElementName and falls back to Name when that is null. Number and
            // Boolean map across, and any other DataType becomes String.
            var newItem = new ObdenixHUBDataSourceColumn
            {
               Name = column.ElementName ?? column.Name,
               Type = column.DataType switch
               {
                  DataElementInfoTypes.Number => ListElementColumnInfoDataType.Number,
                  DataElementInfoTypes.Boolean => ListElementColumnInfoDataType.Boolean,
                  _ => ListElementColumnInfoDataType.String
               }
            };
            _allColumns.Add(newItem);
            _selectedColumns.Add(newItem);
         }

         ColumnsComboBox.ItemsSource = _allColumns;
         // Binding the selection to a collection that already holds every column makes all columns
         // initially chosen.
         ColumnsComboBox.SelectedItems = _selectedColumns;
      }


      private void OnOKButtonClick(object sender, RoutedEventArgs e)
      {
         this.TryRun(() =>
         {
            if (string.IsNullOrWhiteSpace(NameBox.Text))
            {
               MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_NameIsMissing_"));
               NameBox.Focus();
               return;
            }

            var selectedColumns = GetSelectedColumns();
            if (selectedColumns.Length == 0)
            {
               MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_AtLeastOneColumnMustBeSelected_"));
               ColumnsComboBox.Focus();
               return;
            }

            // Runs only when data is included for a list that is not a hub list. Declining the
            // warning returns and leaves the dialog open. Confirming it removes the first column
            // named Id in any letter case, such as "ID", from _selectedColumns.
            if (!_isHubList && IncludeData)
            {
               if (selectedColumns.Any(c => c.Name.Equals("Id", StringComparison.OrdinalIgnoreCase)))
               {
                  if (!MessageBoxHelper.ConfirmWarning(this, ResourcesHelper.GetValue("AddListToHubDialog_IdColumnWarning")))
                  {
                     return;
                  }
                  else
                  {
                     _selectedColumns.Remove(_selectedColumns.First(c => c.Name.Equals("Id", StringComparison.OrdinalIgnoreCase)));
                  }
               }
            }

            // Setting DialogResult closes a dialog that was opened with ShowDialog.
            DialogResult = true;
         });
      }

      /// <summary>
      /// A null SelectedItems yields an empty array, which OK reports as no column selected.
      /// </summary>
      public ObdenixHUBDataSourceColumn[] GetSelectedColumns() =>
          (ColumnsComboBox.SelectedItems?.Cast<ObdenixHUBDataSourceColumn>().ToArray()) ?? Array.Empty<ObdenixHUBDataSourceColumn>();


      private void OnCancelButtonClick(object sender, RoutedEventArgs e)
      {
         this.TryRun(() =>
         {
            DialogResult = false;
         });
      }
   }
}
