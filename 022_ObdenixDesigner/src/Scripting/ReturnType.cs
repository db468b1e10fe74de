/*
 * Lists script return types, with Void as the default 0 and LuaDate last at 5.
 */
namespace Obdenix.Designer.Scripting
{
    public enum ReturnType
    {
        Void,
        String,
        Number,
        Boolean,
        Color,
        LuaDate
    }
}
