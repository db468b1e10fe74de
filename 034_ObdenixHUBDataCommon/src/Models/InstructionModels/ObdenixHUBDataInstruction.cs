namespace Obdenix.HUB.Data.Common.Models.InstructionModels;

/// <summary>
/// One instruction on a named HUB data source; <typeparamref name="T"/> is its payload.
/// </summary>
public abstract class ObdenixHUBDataInstruction<T>
{
    protected ObdenixHUBDataInstruction(string dataSourceName)
    {
        if (string.IsNullOrWhiteSpace(dataSourceName))
        {
            throw new ArgumentException("Invalid data source name.");
        }

        DataSourceName = dataSourceName;
    }

    public string DataSourceName { get; set; }

    public T Data { get; set; }

    public virtual void Validate()
    {
        if (string.IsNullOrWhiteSpace(DataSourceName))
        {
            throw new InvalidOperationException("Data source name must not be null or whitespace.");
        }
    }
}
