using System;
using System.Linq;

namespace Obdenix.HUB.Setup.Services;

/// <summary>
/// Validates SQL Server login passwords against the server's own password policy (min 8
/// chars, 3 of 4 character classes, password must not contain the login name) so a
/// password we <b>create</b> a login with is one SQL Server will accept.
/// </summary>
internal static class SqlPasswordPolicy
{
    public const int MinLength = 8;

    /// <summary>
    /// Returns <c>true</c> when <paramref name="password"/> is acceptable for a SQL Server
    /// login named <paramref name="loginName"/>; otherwise <c>false</c> with a
    /// human-readable reason in <paramref name="error"/>.
    /// </summary>
    public static bool IsValid(string? password, string? loginName, out string? error)
    {
        error = null;
        // A null password is treated as empty, so it fails the length check instead of throwing.
        password ??= string.Empty;

        if (password.Length < MinLength)
        {
            error = $"Password must be at least {MinLength} characters long (SQL Server password policy).";
            return false;
        }

        int classes = 0;
        if (password.Any(char.IsUpper))       classes++;
        if (password.Any(char.IsLower))       classes++;
        if (password.Any(char.IsDigit))       classes++;
        // Any character that is neither letter nor digit counts as a symbol, including spaces and
        // non-ASCII punctuation.
        if (password.Any(c => !char.IsLetterOrDigit(c))) classes++;
        if (classes < 3)
        {
            error = "Password must contain at least three of: uppercase letters, lowercase letters, digits, and symbols (SQL Server password policy).";
            return false;
        }

        // Login names shorter than 3 characters are not checked, so "sa" may appear inside the
        // password. The match ignores case: login "hubapi" rejects "MyHUBAPI2024!".
        if (!string.IsNullOrEmpty(loginName) && loginName.Length >= 3 &&
            password.IndexOf(loginName, StringComparison.OrdinalIgnoreCase) >= 0)
        {
            error = "Password must not contain the login name.";
            return false;
        }

        return true;
    }
}
