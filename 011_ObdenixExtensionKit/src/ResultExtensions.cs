/*
 * Status helpers for Result. A result fails only when it has at least one error, so warnings alone
 * still count as success, and a null result counts as succeeded.
 */
namespace Obdenix.ExtensionKit;

public static class ResultExtensions
{
    public static bool Failed(this Result result) => (result?.Errors?.Count ?? 0) > 0;

    public static bool Succeeded(this Result result) => (result?.Errors?.Count ?? 0) == 0;

    public static bool HasErrors(this Result result) => result.Failed();

    public static bool HasWarnings(this Result result) => (result?.Warnings?.Count ?? 0) > 0;

    public static bool HasMessages(this Result result) => result.HasErrors() || result.HasWarnings();

    /// <summary>
    /// Throws DataErrorException carrying both errors and warnings; GetOrThrowIfFailed returns the
    /// same result so callers can chain to Value.
    /// </summary>
    public static void ThrowIfFailed(this Result result)
    {
        if (result != null && result.Failed())
        {
            throw new DataErrorException(result.Errors, result.Warnings);
        }
    }

    public static Result GetOrThrowIfFailed(this Result result)
    {
        result.ThrowIfFailed();
        return result;
    }

    public static Result<TResult> GetOrThrowIfFailed<TResult>(this Result<TResult> result)
    {
        result.ThrowIfFailed();
        return result;
    }
}
