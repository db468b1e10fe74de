/*
 * Exposes Lua-callable factories that return a fresh WebNotifierOptions on each call, so a script
 * can change one instance without affecting others. The message presets keep every default, and
 * the error presets differ only by a red panel background.
 */
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Obdenix.Runtime.Scripting;

namespace Obdenix.Runtime.Web.Core
{
    /// <summary>
    /// Lua-side factory for notification options.
    /// </summary>
    internal sealed class WebNotifierOptionsUserData : DynamicUserData<object>
    {
        /// <summary>
        /// The wrapped object carries no state, and the factories read nothing from it.
        /// </summary>
        public WebNotifierOptionsUserData()
            : base(new object())
        {
        }

        [MoonSharpVisible(true)]
        public WebNotifierOptions ForMessages()
        {
            return new WebNotifierOptions();
        }

        [MoonSharpVisible(true)]
        public WebNotifierOptions ForMessages(double closeAfterMilliseconds)
        {
            // The overloads taking closeAfterMilliseconds set only that value on top of their
            // preset.
            return new WebNotifierOptions
            {
                CloseAfterMilliseconds = closeAfterMilliseconds
            };
        }

        [MoonSharpVisible(true)]
        public WebNotifierOptions ForErrorMessages()
        {
            return new WebNotifierOptions
            {
                PanelBackground = "Red"
            };
        }

        [MoonSharpVisible(true)]
        public WebNotifierOptions ForErrorMessages(double closeAfterMilliseconds)
        {
            return new WebNotifierOptions
            {
                PanelBackground = "Red",
                CloseAfterMilliseconds = closeAfterMilliseconds
            };
        }
    }
}
