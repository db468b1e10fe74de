/*
 * Request models for box operations on list records, variables, screenshots and global functions.
 * Requests that only name a box bind BoxId from the query string, while the add, update, delete
 * and run requests carry no binding attribute and take their values from whatever source the
 * calling action binds. Every field in these classes is marked mandatory for McpParameter.
 */
using Microsoft.AspNetCore.Mvc;
using Obdenix.HUB.Common;

namespace Obdenix.HUB.Public.Api.Models.Request.Box
{
  public class AddBoxListRecordRequest
  {
    [McpParameter("Box ID", mandatory: true)]
    public string BoxId { get; set; }

    [McpParameter("List name", mandatory: true)]
    public string ListName { get; set; }

    /// <summary>
    /// Keys and value types are not constrained here; each value is left as object for the
    /// deserializer to fill.
    /// </summary>
    [McpParameter("Data", mandatory: true)]
    public Dictionary<string, object> Data { get; set; }
  }

  public class DeleteBoxListRecordRequest
  {
    [McpParameter("Box ID", mandatory: true)]
    public string BoxId { get; set; }

    [McpParameter("List name", mandatory: true)]
    public string ListName { get; set; }

    /// <summary>
    /// Selects the record by its number in the list; an omitted value binds as 0.
    /// </summary>
    [McpParameter("Row number", mandatory: true)]
    public int RowNumber { get; set; }
  }

  public class GetBoxListsRequest
  {
    [McpParameter("Box ID", mandatory: true)]
    [FromQuery(Name = "boxId")]
    public string BoxId { get; set; }
  }

  public class GetBoxVariablesRequest
  {
    [McpParameter("Box ID", mandatory: true)]
    [FromQuery(Name = "boxId")]
    public string BoxId { get; set; }
  }

  public class GetBoxScreenshotRequest
  {
    [McpParameter("Box ID", mandatory: true)]
    [FromQuery(Name = "boxId")]
    public string BoxId { get; set; }
  }

  public class GetGlobalFunctionRequest
  {
    [McpParameter("Box ID", mandatory: true)]
    [FromQuery(Name = "boxId")]
    public string BoxId { get; set; }
  }

  public class RunGlobalFunctionParameter
  {
    [McpParameter("Name", mandatory: true)]
    public string Name { get; set; }

    [McpParameter("Value", mandatory: true)]
    public object Value { get; set; }
  }

  public class RunGlobalFunctionRequest
  {
    [McpParameter("Box ID", mandatory: true)]
    public string BoxId { get; set; }

    [McpParameter("Function name", mandatory: true)]
    public string FunctionName { get; set; }

    /// <summary>
    /// Each entry pairs a parameter name with an untyped value, so the order and types of the
    /// arguments are left to the list's contents.
    /// </summary>
    [McpParameter("Parameters", mandatory: true)]
    public List<RunGlobalFunctionParameter> Parameters { get; set; }
  }

  public class UpdateBoxListRecordRequest
  {
    [McpParameter("Box ID", mandatory: true)]
    public string BoxId { get; set; }

    [McpParameter("List name", mandatory: true)]
    public string ListName { get; set; }

    [McpParameter("Row number", mandatory: true)]
    public int RowNumber { get; set; }

    [McpParameter("Data", mandatory: true)]
    public Dictionary<string, object> Data { get; set; }
  }

  public class UpdateBoxVariableRequest
  {
    [McpParameter("Box ID", mandatory: true)]
    public string BoxId { get; set; }

    [McpParameter("Variable name", mandatory: true)]
    public string VariableName { get; set; }

    /// <summary>
    /// Typed as object so a variable can take any JSON value.
    /// </summary>
    [McpParameter("Value", mandatory: true)]
    public object Value { get; set; }
  }
}
