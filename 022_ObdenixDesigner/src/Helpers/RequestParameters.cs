/*
 * Collects query options: select, order, filter, paging through the public Top and Skip fields,
 * and an eventual-consistency flag. ToString writes every option as key=value on one line,
 * including empty ones.
 */
namespace Obdenix.Designer.Helpers;

public class RequestParameters
{
    public string Select { get; set; }

    public string OrderBy { get; set; }

    public string Filter { get; set; }

    public int Top;

    public int Skip;
    
    public bool ConsistencyLevelEventual { get; set; }

    public override string ToString()
    {
        return $"select={Select} orderBy={OrderBy} filter={Filter} top={Top} skip={Skip} consistency={ConsistencyLevelEventual}";
    }
}
