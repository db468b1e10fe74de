/*
 * Event argument passed to Edge1 refresh scripts under the argument name "e". Assigning
 * RefreshedColumns first clears all ten flags, then sets the flag for each listed column name. The
 * constructor seeds the columns IN0, IN1, OUT0 and Text, so exactly those four flags start out
 * true. Data returns one fixed record created with the object.
 */
using MoonSharp.Interpreter.Interop;

namespace Obdenix.Designer.Scripting;

internal class RefreshedEdge1ListElementInfoContext : IScriptEventArgs
{
    private string[] _refreshedColumns;
    private readonly RefreshedEdge1ListElementData _data;

    /// <summary>
    /// These assignments are overwritten almost at once, because assigning RefreshedColumns below
    /// clears and recomputes all ten flags.
    /// </summary>
    public RefreshedEdge1ListElementInfoContext()
    {
        Connection = false;
        Text = false;
        In0 = false;
        In1 = false;
        In2 = false;
        In3 = false;
        Out0 = false;
        Out1 = false;
        Out2 = false;
        Out3 = false;

        Name = "EdgeName";
        RefreshedColumns = new[] { "IN0", "IN1", "OUT0", "Text" };

        _data = new RefreshedEdge1ListElementData();
    }

    public string ArgName => "e";

    [MoonSharpVisible(true)]
    public string Name { get; }

    [MoonSharpVisible(false)]
    public string[] RefreshedColumns
    {
        get => _refreshedColumns;
        set
        {
            // The array must not be null. It is stored first and the flags are cleared, then the
            // foreach would throw on null.
            _refreshedColumns = value;
            Connection = false;
            Text = false;
            In0 = false;
            In1 = false;
            In2 = false;
            In3 = false;
            Out0 = false;
            Out1 = false;
            Out2 = false;
            Out3 = false;
            // Duplicate names just set the same flag again, and the column order does not matter.
            foreach (var item in _refreshedColumns)
            {
                switch (item)
                {
                    // The column name "Connected" drives the Connection flag. Matching is exact
                    // and case-sensitive, so names such as "in0", or unlisted names, are ignored.
                    case "Connected":
                        Connection = true;
                        break;
                    case "Text":
                        Text = true;
                        break;
                    case "IN0":
                        In0 = true;
                        break;
                    case "IN1":
                        In1 = true;
                        break;
                    case "IN2":
                        In2 = true;
                        break;
                    case "IN3":
                        In3 = true;
                        break;
                    case "OUT0":
                        Out0 = true;
                        break;
                    case "OUT1":
                        Out1 = true;
                        break;
                    case "OUT2":
                        Out2 = true;
                        break;
                    case "OUT3":
                        Out3 = true;
                        break;
                }
            }
        }
    }

    [MoonSharpVisible(true)]
    public bool Connection { get; set; }

    [MoonSharpVisible(true)]
    public bool Text { get; set; }

    [MoonSharpVisible(true)]
    public bool In0 { get; set; }

    [MoonSharpVisible(true)]
    public bool In1 { get; set; }

    [MoonSharpVisible(true)]
    public bool In2 { get; set; }

    [MoonSharpVisible(true)]
    public bool In3 { get; set; }

    [MoonSharpVisible(true)]
    public bool Out0 { get; set; }

    [MoonSharpVisible(true)]
    public bool Out1 { get; set; }

    [MoonSharpVisible(true)]
    public bool Out2 { get; set; }

    [MoonSharpVisible(true)]
    public bool Out3 { get; set; }

    /// <summary>
    /// Returns the one instance built in the constructor, whose values are all false or null.
    /// </summary>
    [MoonSharpVisible(true)]
    public RefreshedEdge1ListElementData Data => _data;
}
