/*
 * Converts a box's list variable into a table-shaped response. Column definitions become
 * BoxListVariableColumnResponse objects, and each row of cells is copied into a new list of
 * BoxListVariableItemResponse. Rows and cells keep the order they have in the model.
 */
using System.Collections.Generic;
using System.Linq;
using Obdenix.HUB.BoxConnection.Shared.Models;

namespace Obdenix.HUB.BLL.DTO.Response;

public class BoxListVariableResponse
{
    public BoxListVariableResponse(BoxListVariableModel m)
    {
        this.Name     = m.Name;
        this.CanWrite = m.CanWrite;
        // The model's Columns and Items must not be null, because Select and foreach throw on
        // null.
        this.Columns  = m.Columns.Select(a => new BoxListVariableColumnResponse(a)).ToList();

        this.Items = new List<List<BoxListVariableItemResponse>>();
        // Each row is rebuilt as a new list, so the response shares no list instance with the
        // model. An empty model gives an empty Items list.
        foreach (List<BoxListVariableItemModel> row in m.Items)
        {
            List<BoxListVariableItemResponse> newRow = new List<BoxListVariableItemResponse>();
            foreach (BoxListVariableItemModel item in row)
            {
                newRow.Add(new BoxListVariableItemResponse(item));
            }

            this.Items.Add(newRow);
        }
    }

    public string                                      Name     { get; set; }
    public bool                                        CanWrite { get; set; }
    public List<BoxListVariableColumnResponse>         Columns  { get; set; }
    public List<List<BoxListVariableItemResponse>>     Items    { get; set; }
}

public class BoxListVariableColumnResponse
{
    public BoxListVariableColumnResponse(BoxListVariableColumnModel m)
    {
        this.Name        = m.Name;
        this.ElementName = m.ElementName;
        this.Type        = m.Type;
    }


    public string Name        { get; set; }
    public string ElementName { get; set; }
    public string Type        { get; set; }
}

public class BoxListVariableItemResponse
{
    public BoxListVariableItemResponse(BoxListVariableItemModel m)
    {
        this.Column = m.Column;
        this.Value  = m.Value;
    }


    /// <summary>
    /// Column names the column this cell belongs to. Value is passed through as an untyped object.
    /// </summary>
    public string Column { get; set; }
    public object Value  { get; set; }
}
