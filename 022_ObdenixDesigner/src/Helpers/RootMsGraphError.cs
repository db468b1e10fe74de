/*
 * Shapes of an error payload: a root holding an MsGraphError with code and message, plus a
 * separate MsGraphInnerError type with a date and two request identifiers.
 */
namespace Obdenix.Designer.Helpers;

public class RootMsGraphError
{
    public MsGraphError Error { get; set; }
}

public class MsGraphError
{
    public string Code { get; set; }

    public string Message { get; set; }
}

public class MsGraphInnerError
{
    public DateTime Date { get; set; }

    public string RequestId { get; set; }

    public string RequestClientId { get; set; }
}
