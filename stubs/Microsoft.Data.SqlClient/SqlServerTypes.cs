// Stand-in for SQL Server's data types behind Microsoft.Data.SqlClient: a column keeps the T-SQL type it was created
// with as its SQLite declared type ("nvarchar(255)", "bit", "datetime2"; an identity column is SQLite's
// INTEGER PRIMARY KEY AUTOINCREMENT and keeps its T-SQL type in a comment, "INTEGER /*bigint*/"), and a value read
// back gets the .NET type SqlClient gives that SQL Server type. sys.columns' type ids and byte lengths and
// INFORMATION_SCHEMA's names and lengths come from the same declared types.
using System.Globalization;
using System.Text.RegularExpressions;

namespace Microsoft.Data.SqlClient;

internal static class SqlServerTypes
{
    /// <summary>"nvarchar(255)" → ("nvarchar", 255); "nvarchar(max)" or "nvarchar(-1)" → ("nvarchar", -1); "decimal(18,2)" → ("decimal", 18).</summary>
    internal static (string Name, int? Length) Parse(string declared)
    {
        if (string.IsNullOrWhiteSpace(declared))
        {
            return (null, null);
        }

        var match = Regex.Match(declared.Trim(), @"^([A-Za-z_0-9 ]+?)\s*(?:\(\s*(-?\w+)\s*(?:,\s*\d+\s*)?\))?$");
        if (!match.Success)
        {
            return (declared.Trim().ToLowerInvariant(), null);
        }

        var name = match.Groups[1].Value.ToLowerInvariant() switch
        {
            "integer" => "int",
            "sysname" => "nvarchar",
            var n => n
        };
        var length = match.Groups[2].Success
            ? match.Groups[2].Value.Equals("max", StringComparison.OrdinalIgnoreCase) ? -1 : int.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture)
            : (int?)null;
        return (name, declared.Trim().Equals("sysname", StringComparison.OrdinalIgnoreCase) ? 128 : length);
    }

    internal static bool IsCharacter(string name) => name is "nvarchar" or "varchar" or "nchar" or "char" or "ntext" or "text" or "xml";

    /// <summary>The .NET type SqlClient reads a value of this SQL Server type as; null when the type is not known.</summary>
    internal static Type ClrType(string declared)
    {
        return Parse(declared).Name switch
        {
            "int" => typeof(int),
            "bigint" => typeof(long),
            "smallint" => typeof(short),
            "tinyint" => typeof(byte),
            "bit" => typeof(bool),
            "float" => typeof(double),
            "real" => typeof(float),
            "decimal" or "numeric" or "money" or "smallmoney" => typeof(decimal),
            "datetime" or "datetime2" or "smalldatetime" or "date" => typeof(DateTime),
            "datetimeoffset" => typeof(DateTimeOffset),
            "time" => typeof(TimeSpan),
            "uniqueidentifier" => typeof(Guid),
            "varbinary" or "binary" or "image" or "timestamp" or "rowversion" => typeof(byte[]),
            var n when IsCharacter(n) => typeof(string),
            _ => null
        };
    }

    /// <summary>A value as SQLite stores it (long, double, string, byte[]) as the .NET type of the SQL Server type.</summary>
    internal static object ToClr(object value, Type type)
    {
        if (value == null || value is DBNull || type == null || type.IsInstanceOfType(value))
        {
            return value ?? DBNull.Value;
        }

        var invariant = CultureInfo.InvariantCulture;
        if (type == typeof(bool))
        {
            return value is string s ? s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase) : Convert.ToDouble(value, invariant) != 0;
        }

        if (type == typeof(DateTime))
        {
            return value is string text ? DateTime.Parse(text, invariant, DateTimeStyles.RoundtripKind) : DateTime.FromOADate(Convert.ToDouble(value, invariant));
        }

        if (type == typeof(DateTimeOffset))
        {
            return DateTimeOffset.Parse(Convert.ToString(value, invariant), invariant);
        }

        if (type == typeof(TimeSpan))
        {
            return TimeSpan.Parse(Convert.ToString(value, invariant), invariant);
        }

        if (type == typeof(Guid))
        {
            return value is byte[] bytes ? new Guid(bytes) : Guid.Parse(Convert.ToString(value, invariant));
        }

        if (type == typeof(string))
        {
            return value is double d ? d.ToString("R", invariant) : Convert.ToString(value, invariant);
        }

        if (type == typeof(byte[]))
        {
            return value is string str ? System.Text.Encoding.UTF8.GetBytes(str) : value;
        }

        try
        {
            return Convert.ChangeType(value, type, invariant);
        }
        catch (Exception ex) when (ex is FormatException or InvalidCastException or OverflowException)
        {
            throw new SqlException($"Conversion failed when converting the value '{value}' to data type {type.Name}.", 245, ex);
        }
    }

    /// <summary>A parameter's or variable's value as SQL Server types it.</summary>
    internal static string TypeOfValue(object value) => value switch
    {
        string => "nvarchar",
        int or short or byte => "int",
        long => "bigint",
        bool => "bit",
        double or float => "float",
        decimal => "decimal",
        DateTime => "datetime",
        DateTimeOffset => "datetimeoffset",
        TimeSpan => "time",
        Guid => "uniqueidentifier",
        byte[] => "varbinary",
        _ => null
    };

    /// <summary>sys.types' ids of the types the HUB's tables use.</summary>
    internal static readonly (string Name, int Id, int MaxLength)[] Types =
    [
        ("image", 34, 16), ("text", 35, 16), ("uniqueidentifier", 36, 16), ("date", 40, 3), ("time", 41, 5),
        ("datetime2", 42, 8), ("datetimeoffset", 43, 10), ("tinyint", 48, 1), ("smallint", 52, 2), ("int", 56, 4),
        ("smalldatetime", 58, 4), ("real", 59, 4), ("money", 60, 8), ("datetime", 61, 8), ("float", 62, 8),
        ("ntext", 99, 16), ("bit", 104, 1), ("decimal", 106, 17), ("numeric", 108, 17), ("bigint", 127, 8),
        ("varbinary", 165, 8000), ("varchar", 167, 8000), ("binary", 173, 8000), ("char", 175, 8000),
        ("nvarchar", 231, 8000), ("nchar", 239, 8000)
    ];

    internal static long? TypeId(string declared)
    {
        var name = Parse(declared).Name;
        return Types.Where(t => t.Name == name).Select(t => (long?)t.Id).FirstOrDefault();
    }

    /// <summary>sys.columns.max_length: bytes, -1 for (max); nvarchar and nchar take two bytes a character.</summary>
    internal static long? MaxLength(string declared)
    {
        var (name, length) = Parse(declared);
        if (length is -1)
        {
            return -1;
        }

        if (length != null && name is "nvarchar" or "nchar" or "varchar" or "char" or "varbinary" or "binary")
        {
            return name is "nvarchar" or "nchar" ? length * 2 : length;
        }

        return Types.Where(t => t.Name == name).Select(t => (long?)t.MaxLength).FirstOrDefault();
    }

    /// <summary>INFORMATION_SCHEMA.COLUMNS.CHARACTER_MAXIMUM_LENGTH: characters, -1 for (max), null for other types.</summary>
    internal static long? CharacterLength(string declared)
    {
        var (name, length) = Parse(declared);
        return IsCharacter(name) ? length ?? 1 : null;
    }

    /// <summary>
    /// A default as SQL Server shows it (sys.default_constraints.definition, INFORMATION_SCHEMA.COLUMN_DEFAULT): a number
    /// in two pairs of parentheses, "((0))", a string in one, "(N'text')" in an nchar or nvarchar column, a function
    /// call in one, "(getdate())".
    /// </summary>
    internal static string DefaultDefinition(string expression, string declared)
    {
        if (expression == null)
        {
            return null;
        }

        var text = expression.Trim();
        while (text.StartsWith('(') && text.EndsWith(')') && Balanced(text[1..^1]))
        {
            text = text[1..^1].Trim();
        }

        if (Regex.IsMatch(text, @"^-?\d+(\.\d+)?([eE][-+]?\d+)?$"))
        {
            return $"(({text}))";
        }

        if (text.StartsWith('\'') && Parse(declared).Name is "nvarchar" or "nchar")
        {
            return $"(N{text})";
        }

        return $"({text})";
    }

    private static bool Balanced(string text)
    {
        var depth = 0;
        var quoted = false;
        foreach (var c in text)
        {
            if (c == '\'')
            {
                quoted = !quoted;
            }
            else if (!quoted && c == '(')
            {
                depth++;
            }
            else if (!quoted && c == ')' && --depth < 0)
            {
                return false;
            }
        }

        return depth == 0;
    }

    /// <summary>The T-SQL type an identity column keeps in the comment after SQLite's INTEGER, "/*bigint*/".</summary>
    internal static string IdentityType(string createTableSql, string column)
    {
        if (createTableSql == null)
        {
            return null;
        }

        var match = Regex.Match(createTableSql, "\"" + Regex.Escape(column.Replace("\"", "\"\"")) + "\"\\s+INTEGER\\s*/\\*(\\w+)\\*/", RegexOptions.IgnoreCase);
        return match.Success ? match.Groups[1].Value : null;
    }
}
