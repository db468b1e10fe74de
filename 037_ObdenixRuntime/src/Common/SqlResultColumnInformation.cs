namespace Obdenix.Common.SqlServerNative
{
    /// <summary>A column of an SQL result: its name and CLR type.</summary>
    public class SqlResultColumnInformation
    {
        public string Name { get; set; }

        public System.Type DataType { get; set; }
    }
}
