namespace Obdenix.Runtime.Web.Core;

// The constructors of the partial script types in WebObdenixTypes.cs. The types wrap no value of their own.

internal sealed partial class WebNameConstantsUserData
{
    public WebNameConstantsUserData(string[] names) : base(new object())
    {
        _names = names;
    }
}

internal sealed partial class WebTappedControlUserData
{
    public WebTappedControlUserData(int rowIndex, string sourceName, IReadOnlyDictionary<string, string> rowData) : base(new object())
    {
        RowIndex = rowIndex;
        SourceName = sourceName;
        RowData = rowData;
    }
}

internal sealed partial class WebDataRowColumn
{
    public WebDataRowColumn(WebDataRowLoadedEventArgs args) : base(new object())
    {
        _args = args;
    }
}

internal sealed partial class WebDataRowCell
{
    public WebDataRowCell(WebDataRowLoadedEventArgs args, bool foreground) : base(new object())
    {
        _args = args;
        _foreground = foreground;
    }
}
