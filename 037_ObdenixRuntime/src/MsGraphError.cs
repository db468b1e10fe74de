/*
 * Shapes of an error payload: a root wrapping code and message, and a separate inner-error type
 * with date and request ids.
 */
using System;

namespace Obdenix.Runtime;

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
