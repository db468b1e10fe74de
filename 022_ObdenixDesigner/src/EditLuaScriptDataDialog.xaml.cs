/*
 * Edits or creates a list data source whose rows come from a Lua script. The form holds a name,
 * the script, a reload interval in seconds and column definitions. Column edits go to a cloned
 * working list, and a second clone keeps the starting schema for comparison. Load Data writes the
 * form into Element only for the duration of the preview: it runs the script, reads its JSON array
 * into a DataTable and shows it, and an accepted preview is kept. OK validates the form, replaces
 * Element's columns and rebuilds its sample items from that preview or from generated demo values.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Localization;

namespace Obdenix.Designer
{
  public partial class EditLuaScriptDataDialog : HelpWindow
  {

    /// <summary>
    /// Set only when the user accepts the PreviewDialog; OK turns its first rows into Element's
    /// sample items.
    /// </summary>
    private DataTable _lastPreviewData;
    /// <summary>
    /// Working copy of the columns, bound to the grid; Element.Columns is only replaced with it on
    /// OK.
    /// </summary>
    private ListElementColumnInfoCollection _columns;
    /// <summary>
    /// Snapshot of the columns as they were when the dialog opened, used on OK to decide whether
    /// existing items still fit.
    /// </summary>
    private ListElementColumnInfoCollection _columnsOriginal;

    /// <summary>
    /// True only when the constructor received a non-null element; a new source gets its Element in
    /// OnLoaded instead.
    /// </summary>
    internal bool Editing { get; }

    internal LuaScriptListElementInfo Element { get; private set; }
    
    internal EditLuaScriptDataDialog()
    {
      InitializeComponent();
    }

    internal EditLuaScriptDataDialog(LuaScriptListElementInfo element)
      : this()
    {
      if (element != null)
      {
        LocalizationManager.SetResourceValue(LocalizationManager.Property(this, TitleProperty), "EditLuaScriptDataDialog_EditLuaScript");
        Editing = true;
        Element = element;
        // Two separate clones, so edits in the grid change neither Element.Columns nor the
        // snapshot until OK copies them over.
        _columns = element.Columns.Clone() as ListElementColumnInfoCollection;
        _columnsOriginal = element.Columns.Clone() as ListElementColumnInfoCollection;
      }
    }

    #region Event Handling

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      this.TryRun(() =>
      {
        if (Editing)
        {
          NameTextBox.Text = Element.Name;
          NameTextBox.IsEnabled = false;
          // The stored script is shown wrapped in #{ and }#; a null script appears as "#{}#".
          ScriptTextBox.Text = "#{" + (Element.Script ?? string.Empty) + "}#";
          // ReloadInterval is stored as a TimeSpan string and shown as whole seconds, e.g.
          // "00:01:30" shows 90; text that doesn't parse falls back to 90.
          if (TimeSpan.TryParse(Element.ReloadInterval, out var interval))
          {
            ReloadIntervalTextBox.Text = interval.TotalSeconds.ToString();
          }
          else
          {
            ReloadIntervalTextBox.Text = "90";
          }
        }
        else
        {
          // New
          Element = new LuaScriptListElementInfo();
          ReloadIntervalTextBox.Text = "90";
        }

        // Null when creating a new source (or if Clone returned another type); both lists are
        // created so OK always has a snapshot to compare against.
        if (_columns == null)
        {
          _columns = new ListElementColumnInfoCollection();
          _columnsOriginal = new ListElementColumnInfoCollection();
        }
        ListColumnsGrid.ItemsSource = _columns;
      });
    }

    private void OnOKButtonClick(object sender, RoutedEventArgs e)
    {
      this.TryRun(() =>
      {
        // When the name is rejected, the message depends on the trimmed length: fewer than 2
        // characters gets the "at least two" text, anything longer the invalid-characters text.
        if (ConvertHelper.ValidateAndCleanDataSourceName(NameTextBox.Text, out var cleanedName))
        {
          NameTextBox.Text = cleanedName;
        }
        else
        {
          MessageBoxHelper.Show(this, NameTextBox.Text.Trim().Length < 2
            ? ResourcesHelper.GetValue("_General_TheDataSourceNameIsInvalid_AtLeastTwoDigitsAreRequired_Pleas")
            : ResourcesHelper.GetValue("General_YouAreUsingAnInvalidDataSourceName_PleaseUseOnlyLettersAndNu"));
          return;
        }

        var data = ObdenixProject.Package.Data;
        // Duplicate names are checked only when creating, since the name box is disabled while
        // editing.
        if (!Editing && data.Elements[NameTextBox.Text] != null)
        {
          MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_TheDefinedObjectNameIsAlreadyDefined_"));
          return;
        }

        // The name, script and reload interval are written into Element only after the name checks
        // pass. Columns are copied over only after the form is valid.
        if (!FormToElement())
          return;

        // FormToElement has already rejected an empty column list, so the columns are copied here.
        if (_columns.Count > 0)
        {
          Element.Columns.Clear();
          foreach (var info in _columns)
          {
            Element.Columns.Add(info);
          }
        }

        // Existing items are kept only if the new schema matches the snapshot column by column, in
        // order, by name and data type. Example: [A:String, B:Number] against [A:String, B:String]
        // breaks at index 1, and 2 > 1 clears the items; a full match leaves index at 2, so they
        // are kept. Reordering columns counts as a change.
        if (Element.Items.Count > 0)
        {
          var needToClear = true;

          if (_columns.Count == _columnsOriginal.Count)
          {
            var index = 0;
            for (; index < _columns.Count; index++)
            {
              var columnInfo = _columns[index];
              var columnInfoOriginal = _columnsOriginal[index];
              if (!columnInfo.Name.Equals(columnInfoOriginal.Name) || columnInfo.DataType != columnInfoOriginal.DataType)
              {
                break;
              }
            }

            if (!(_columns.Count > index))
              needToClear = false;
          }

          if (needToClear)
          {
            // Remove old items as they don't fit the latest schema
            Element.Items.Clear();
          }
        }

        // Retrieve new items
        var setupItems = true;
        // An accepted preview always replaces the items: its first 5 rows become items (3 rows
        // give 3 items), each column value built via CreateProperty. Any failure clears the items
        // and leaves setupItems true, so demo items follow.
        if ((_lastPreviewData?.Rows.Count ?? 0) > 0)
        {
          try
          {
            Element.Items.Clear();

            var count = _lastPreviewData.Rows.Count >= 5 ? 5 : _lastPreviewData.Rows.Count;
            for (var i = 0; i < count; i++)
            {
              var objectElement = new ObjectElementInfo();
              var row = _lastPreviewData.Rows[i];
              foreach (var column in Element.Columns)
              {
                objectElement.AddOrIgnore(column.CreateProperty(row[column.Name], false));
              }

              Element.Items.Add(objectElement);
            }

            setupItems = false;
          }
          catch
          {
            // silently ignore corrupt data or empty/null values
            Element.Items.Clear();
          }
        }

        // Demo items are made only when no items remain, so items kept by an unchanged schema are
        // not replaced. Three items are built: string columns get "Name #1".."#3", number columns
        // 1..3, boolean columns false, and other types get no property.
        if (setupItems && Element.Items.Count == 0)
        {
          // fake demo items
          for (var i = 1; i <= 3; i++)
          {
            var objectElement = new ObjectElementInfo();

            foreach (var column in Element.Columns)
            {
              if (column.DataType == DataElementInfoTypes.String)
              {
                // i. e. first name column gets "First name #1", "First name #2", etc. (which is great for drop downs)
                objectElement.AddOrIgnore(new StringElementInfo(column.Name, $"{column.Name} #{i}"));
              }
              else if (column.DataType == DataElementInfoTypes.Number)
              {
                objectElement.AddOrIgnore(new NumberElementInfo(column.Name, i));
              }
              else if (column.DataType == DataElementInfoTypes.Boolean)
              {
                objectElement.AddOrIgnore(new BooleanElementInfo(column.Name, false));
              }
            }

            Element.Items.Add(objectElement);
          }
        }

        // Update Schema framework
        Element.UpdateWithNewItemsListForControlBinding();

        // Reached only after every check above passed; setting it closes the dialog.
        DialogResult = true;
      });

    }

    private void OnCancelButtonClick(object sender, RoutedEventArgs e)
    {
      DialogResult = false;
    }

    private void OnScriptResourceTextChanged(object sender, TextChangedEventArgs e)
    {
      // Load Data needs nothing but non-empty script text; the other fields are checked by
      // FormToElement when it is clicked.
      LoadDataButton.IsEnabled = ScriptTextBox.Text.Length > 0;
    }

    private void OnListColumnsGridSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      this.TryRun(() =>
      {
        DeleteButton.IsEnabled = ListColumnsGrid.SelectedIndex > -1;
      });
    }

    private void OnLoadDataButtonClick(object sender, RoutedEventArgs e)
    {
      this.TryRun(async () =>
      {
        // The script is written into Element before the preview runs, because GetPreviewData
        // evaluates Element.Script. The previous values are put back once the preview has run.
        var previousName = Element.Name;
        var previousScript = Element.Script;
        var previousReloadInterval = Element.ReloadInterval;
        // On failure FormToElement writes nothing, so returning here leaves Element untouched.
        if (!FormToElement())
          return;

        (DataTable Table, string QueryText) preview;
        try
        {
          preview = await GetPreviewData();
        }
        finally
        {
          Element.Name = previousName;
          Element.Script = previousScript;
          Element.ReloadInterval = previousReloadInterval;
        }

        var (data, queryText) = preview;
        // A preview without rows shows no dialog; a cancelled preview leaves the previously
        // accepted data in place.
        if (data != null && data.Rows.Count > 0)
        {
          var previewDialog = new PreviewDialog(data, queryText) { Owner = this };
          var result = previewDialog.ShowDialog();
          if (result ?? false)
          {
            _lastPreviewData = data;
          }
        }
      });
    }

    private void OnNewButtonClick(object sender, RoutedEventArgs e)
    {
      this.TryRun(() =>
      {
        // The values are set inside a scope that ends with this using block, which is where
        // NewColumnNameDialog is created and shown.
        using (ObjectContext.BeginScope(false))
        {
          ObjectContext.Set("Columns", _columns);
          ObjectContext.Set("ShowElementName", false);
          ObjectContext.Set("ShowElementType", true);

          var newColumnNameDialog = new NewColumnNameDialog() { Owner = this };
          if (newColumnNameDialog.ShowDialog() ?? false)
          {
            var columnName = newColumnNameDialog.ViewModel.ColumnName;
            // Both names come from ColumnName, so ElementName ends up equal to Name either way.
            var elementName = newColumnNameDialog.ViewModel.ColumnName;
            var info = new ListElementColumnInfo()
            {
              Name = columnName,
              ElementName = elementName.IsNullOrWhiteSpace() ? columnName : elementName,
              DataType = (DataElementInfoTypes)Enum.Parse(typeof(DataElementInfoTypes), newColumnNameDialog.ViewModel.ColumnElementType),
            };
            _columns.Add(info);
          }
        }
      });
    }

    private void OnDeleteButtonClick(object sender, RoutedEventArgs e)
    {
      this.TryRun(() =>
      {
        if (ListColumnsGrid.SelectedIndex > -1)
        {
          // The grid is bound to _columns, so its selected index addresses the same entry here.
          _columns.RemoveAt(ListColumnsGrid.SelectedIndex);
        }
      });
    }

    #endregion

    #region Script Execution

    /// <summary>
    /// Starts from an empty table and "No data." and fills both only when the script's JSON can be
    /// read.
    /// </summary>
    private async Task<(DataTable Table, string QueryText)> GetPreviewData()
    {
      var data = new DataTable();
      string queryText = "No data.";

      await this.TryRunAsync(async () =>
      {
        const int previewRowsCount = 200;

        // The result is cast with as, so a non-string result counts as empty and raises the
        // missing-JSON message.
        var json = ScriptHelper.EvalScript(Element.Script, null, null) as string;
        if (json.IsNullOrWhiteSpace())
        {
          throw new MessageException(ResourcesHelper.GetValue("EditLuaScriptDataDialog_UnableToRetrieveDataInTheCorrectJSONFormatForGivenScriptReso"));
        }

        data = new DataTable("RESULT");

        try
        {
          foreach (var column in _columns)
          {
            // Columns are added untyped; a repeated column name makes DataTable throw, reported as
            // invalid column definitions.
            data.Columns.Add(column.Name);
          }
        }
        catch (Exception ex)
        {
          throw new MessageException(ResourcesHelper.GetValue("_General_ColumnDefinitionsAreNotValid_"), ex);
        }

        try
        {
          // The script's result must be a top-level JSON array; an object or malformed text lands
          // in the outer catch.
          var jsonData = JArray.Parse(json);

          var counter = 0;
          for (var i = 0; i < jsonData.Count; i++)
          {
            // counter counts rows actually added, not elements scanned, so up to 200 readable rows
            // are taken and elements that fail are logged and skipped.
            if (counter >= previewRowsCount)
            {
              break;
            }

            try
            {
              dynamic value = jsonData[i];
              var row = data.NewRow();
              foreach (var column in _columns)
              {
                // A property missing from the element yields null instead of failing the row.
                row[column.Name] = value[column.Name]?.Value;
              }

              data.Rows.Add(row);
              counter++;
            }
            catch (Exception e)
            {
              LogHelper.Error(e);
            }
          }
          // Reported even if some elements were skipped by the inner catch.
          queryText = "Success!";
        }
        catch (Exception ex)
        {
          queryText = ResourcesHelper.GetValue("_General_Couldn_tParseAndProcessJSONDataRetrievedFromLuaScriptDataSou");
          throw new MessageException(ResourcesHelper.GetValue("_General_Couldn_tParseAndProcessJSONDataRetrievedFromLuaScriptDataSou"), ex);
        }
      });

      return (data, queryText);
    }

    /// <summary>
    /// Checks run in order (script present, integer interval, at least one column), and Element is
    /// written only when all pass. Example: "120" is stored as
    /// TimeSpan.FromSeconds(120).ToString(), i.e. "00:02:00"; the script text is passed through
    /// ScriptHelper.NormalizeCode first.
    /// </summary>
    private bool FormToElement()
    {
      if (ScriptTextBox.Text.Length == 0)
      {
        MessageBoxHelper.Show(this, ResourcesHelper.GetValue("EditLuaScriptDataDialog_ScriptForTheLuaScriptListDataTypeIsMissing_"));
        return false;
      }

      if (!int.TryParse(ReloadIntervalTextBox.Text, out int reloadInterval))
      {
        MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_InvalidReloadInterval_"));
        return false;
      }

      if (_columns.Count == 0)
      {
        MessageBoxHelper.Show(this, ResourcesHelper.GetValue("EditLuaScriptDataDialog_SpecifyColumn_"));
        return false;
      }

      Element.Name = NameTextBox.Text;
      Element.Script = ScriptHelper.NormalizeCode(ScriptTextBox.Text);
      Element.ReloadInterval = TimeSpan.FromSeconds(reloadInterval).ToString();
      return true;
    }
    #endregion
  }
}
