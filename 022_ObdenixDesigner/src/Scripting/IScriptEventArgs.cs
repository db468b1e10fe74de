/*
 * Declares a get-only ArgName string for script event arguments.
 */
namespace Obdenix.Designer.Scripting
{
    public interface IScriptEventArgs
    {
        #region Props

        string ArgName { get; }

        #endregion Props
    }
}
