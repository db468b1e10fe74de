namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// The check names that block inputs and outputs carry, so a String output only connects to an
    /// input that accepts "String". They are constants so they can also label switch cases.
    /// </summary>
    internal static class DataType
    {
        public const string String = "String";
        public const string Number = "Number";
        public const string Boolean = "Boolean";
        public const string Brush = "Brush";
        public const string Visibility = "Visibility";
    }
}
