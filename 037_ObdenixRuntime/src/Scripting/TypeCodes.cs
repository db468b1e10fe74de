namespace Obdenix.Runtime.Scripting
{
    /// <summary>Full names of the CLR types a query result column can have.</summary>
    public static class TypeCodes
    {
        public const string BOOLEAN = "System.Boolean";
        public const string DECIMAL = "System.Decimal";
        public const string DOUBLE = "System.Double";
        public const string INT16 = "System.Int16";
        public const string INT32 = "System.Int32";
    }
}
