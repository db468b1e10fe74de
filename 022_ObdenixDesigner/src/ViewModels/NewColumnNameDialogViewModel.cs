/*
 * Backs a dialog that asks for a new list column's name, element name and element type, and checks
 * the name before it is accepted. Its display flags are read from ObjectContext at construction,
 * and Validate compares the name against the columns held there.
 */
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using System;
using System.Linq;

namespace Obdenix.Designer.ViewModels
{
  class NewColumnNameDialogViewModel : ViewModelBase
  {
    private string _columnName;
    private string _columnElementName;
    private string _columnElementType;


    public bool ShowElementName { get; protected set; }
    public bool ShowElementType { get; protected set; }

    public string ColumnName
    {
      get { return _columnName; }
      set
      {
        SetProperty(value, ref _columnName, nameof(ColumnName));
      }
    }

    public string ColumnElementName
    {
      get { return _columnElementName; }
      set
      {
        SetProperty(value, ref _columnElementName, nameof(ColumnElementName));
      }
    }

    public string ColumnElementType
    {
      get { return _columnElementType; }
      set
      {
        SetProperty(value, ref _columnElementType, nameof(ColumnElementType));
      }
    }

    public NewColumnNameDialogViewModel()
    {
      // The element name is shown unless the context says otherwise, the element type is hidden
      // unless requested, and the type defaults to String.
      this.ShowElementName = ObjectContext.Get<bool>("ShowElementName", true);
      this.ShowElementType = ObjectContext.Get<bool>("ShowElementType", false);
      this.ColumnElementType = "String";
    }

    public bool Validate(out string message)
    {
      message = null;
      // A blank name is reported first, and the duplicate check runs only when a name is present.
      if (StringExtensions.IsNullOrWhiteSpace(ColumnName))
      {
        message = ResourcesHelper.GetValue("_General_ColumnNameIsMissing_");
      }
      else
      {
        var columns = ObjectContext.Get<ListElementColumnInfoCollection>("Columns");
        // Duplicates are detected case-insensitively, so "Price" clashes with an existing "price".
        if (columns != null && columns.Count > 0 
          && columns.Any(c => c.Name.Equals(ColumnName, StringComparison.OrdinalIgnoreCase)))
        {
          message = ResourcesHelper.GetValue("NewColumnNameDialogViewModel_ColumnNameIsAlreadyDefined_");
        }
      }

      // True only when neither check set a message.
      return message == null;
    }

  }
}
