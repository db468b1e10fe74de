using System;
using Microsoft.Data.SqlClient;

namespace Obdenix.HUB.DataBase;

/// <summary>
/// The database went away while the Hub still had update scripts to apply, so the Hub does not start.
/// </summary>
public class DatabaseUnavailableAtStartupException : Exception
{
    public DatabaseUnavailableAtStartupException(string message, Exception innerException) : base(message, innerException)
    {
    }
}

public static class DatabaseExceptionExtensions
{
    /// <summary>
    /// True when the exception, or one it wraps, tells that the database could not be reached (a
    /// connection-level SQL error or a timeout) rather than that a statement failed.
    /// </summary>
    public static bool IsConnectionFailure(this Exception exception)
    {
        for (var current = exception; current != null; current = current.InnerException)
        {
            if (current is TimeoutException or SqlException { Class: >= 20 } or SqlException { Number: -2 or 2 or 53 or 4060 })
            {
                return true;
            }
        }

        return false;
    }
}
