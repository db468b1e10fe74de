namespace Obdenix.Common.Types
{
    public enum KeyboardLayout
    {
        None,
        English,
        German
    }
}
