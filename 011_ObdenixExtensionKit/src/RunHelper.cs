using System;

namespace Obdenix.ExtensionKit;

/// <summary>
/// Runs a call and returns its value in a Result, or its exception as the Result's errors.
/// </summary>
public static class RunHelper
{
    public static Result<TResult> Run<TResult>(Func<TResult> func)
    {
        try
        {
            return Result.FromValue(func());
        }
        catch (Exception exception)
        {
            return Result.FromError<TResult>(exception);
        }
    }
}
