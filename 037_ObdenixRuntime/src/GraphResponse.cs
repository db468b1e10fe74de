/*
 * Plain data types: a graph response as a content type with its text, and the query options of a
 * request.
 */
using System;

namespace Obdenix.Runtime;

public class GraphResponse
{
    public GraphContentType Type { get; set; }

    public string Content { get; set; }
}

public class RequestParameters
{
    public string Select { get; set; }
    public string OrderBy { get; set; }
    public string Filter { get; set; }
    public int Top = 0;
    public int Skip = 0;

    /// <summary>
    /// https://stackoverflow.com/questions/54852062/parsing-group-calendarview-fails-when-paging-using-skip-and-top
    /// </summary>
    public bool ConsistencyLevelEventual { get; set; }

    public override string ToString()
    {
        // Renders all options on one line; unset strings appear empty, and Top and Skip show 0 by
        // default.
        return $"select={Select} orderBy={OrderBy} filter={Filter} top={Top} skip={Skip} consistency={ConsistencyLevelEventual}";
    }
}
