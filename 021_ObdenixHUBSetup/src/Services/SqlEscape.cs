namespace Obdenix.HUB.Setup.Services
{
    using System.Text.RegularExpressions;

    /// <summary>
    /// Quoting for names that must stand in SQL text (database, login and user names cannot be
    /// parameters), and the rule a new login name has to meet.
    /// </summary>
    public static class SqlEscape
    {
        private static readonly Regex SafeLoginName = new Regex(@"^[A-Za-z_][A-Za-z0-9_]*$");

        /// <summary>Bracket-quotes an identifier, doubling any closing bracket, as T-SQL QUOTENAME does.</summary>
        public static string QuoteName(string name) => "[" + (name ?? string.Empty).Replace("]", "]]") + "]";

        /// <summary>A letter or underscore first, then only letters, digits and underscores.</summary>
        public static bool IsSafeLoginName(string name) => name != null && SafeLoginName.IsMatch(name);
    }
}
