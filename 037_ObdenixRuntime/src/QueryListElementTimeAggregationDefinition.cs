/*
 * Holds time aggregation settings as unparsed strings: interval, date formats and start time.
 */
namespace Obdenix.Runtime;

public class QueryListElementTimeAggregationDefinition
{
    public string IntervalInSeconds { get; set; }
    public string InputDateFormat { get; set; }
    public string OutputDateFormat { get; set; }

    public string StartTime { get; set; }
}
