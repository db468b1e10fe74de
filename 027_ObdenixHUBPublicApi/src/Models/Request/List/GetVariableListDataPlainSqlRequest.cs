/*
 * Carries a SQL text and the output format, json by default or csv.
 */
using Obdenix.HUB.Common;

namespace Obdenix.HUB.Public.Api.Models.Request.List
{
  public class GetVariableListDataPlainSqlRequest
  {
    [McpParameter("SQL", mandatory: true)]
    public string Sql { get; set; }

    [McpParameter("Output format: 'json' or 'csv'", mandatory: true)]
    public string Format { get; set; } = "json";
  }
}
