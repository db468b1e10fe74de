using Obdenix.Designer.Views.Administration.ManageBoxViews;
using Xunit;

namespace Obdenix.Designer.Tests;

/// <summary>
/// The box's data debugger preview turns a captured grid into the table it shows.
/// </summary>
public class DataDebuggerPreviewTests
{
    [Fact]
    public void A_grid_with_two_columns_of_the_same_name_is_shown_with_both()
    {
        var grid = new DataDebuggerGridCapture();
        grid.Columns.Add(new DataDebuggerGridColumnCapture { Name = "Id" });
        grid.Columns.Add(new DataDebuggerGridColumnCapture { Name = "Id" });
        grid.Rows.Add(new List<string> { "1", "2" });
        var preview = new DesignerDataDebuggerPreviewViewModel();

        preview.ApplyPreview(new DataDebuggerPreviewCapture { Grid = grid });

        Assert.Equal(2, preview.GridDataTable.Columns.Count);
        Assert.Equal(new object[] { "1", "2" }, preview.GridDataTable.Rows[0].ItemArray);
    }
}
