/*
 * Shapes API responses as an error list, a warning list and an optional status code, with the
 * generic subclass adding a typed Data payload. GetDataValue lets code holding only the base type
 * read that payload by reflection.
 */
using Newtonsoft.Json;

namespace Obdenix.HUB.Web.Common.DTO;

public class ResponseResult<T> : ResponseResult
{
    public T Data { get; private set; }

    public ResponseResult(string error = default, List<string> errors = default, T data = default, int? statusCode = default) : base(error, errors, statusCode)
    {
        Data = data;
    }
}

public class ResponseResult
{
    /// <summary>
    /// Excluded from JSON; true only when Errors has at least one entry.
    /// </summary>
    [JsonIgnore]
    public bool HasErrors
    {
        get
        {
            if (Errors?.Count > 0)
            {
                return true;
            }
            return false;
        }
    }

    [JsonProperty("warnings")]
    public List<string> Warnings { get; } = new();

    [JsonProperty("errors")]
    public List<string> Errors { get; }

    public int? StatusCode { get; set; }

    /// <summary>
    /// A supplied errors list is kept as the same instance, so appending error also changes the
    /// caller's list; blank or whitespace error text is not added.
    /// </summary>
    public ResponseResult(string error = default, List<string> errors = default, int? statusCode = default)
    {
        StatusCode = statusCode;

        Errors = errors ?? new List<string>();

        if (!string.IsNullOrWhiteSpace(error))
        {
            Errors.Add(error);
        }
    }

    public object GetDataValue()
    {
        var type = GetType();

        // Only a runtime type that is a constructed ResponseResult<T> passes; a plain
        // ResponseResult returns null.
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(ResponseResult<>))
        {
            var dataProperty = type.GetProperty("Data");
            var dataValue = dataProperty?.GetValue(this);
            return dataValue;
        }

        return null;
    }
}
