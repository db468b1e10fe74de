/*
 * Empty type whose instances serve as the wrapped value of each ScriptTimerUserData.
 */
namespace Obdenix.Designer.Scripting
{
    internal class ScriptTimerContext
    {
    }
}
