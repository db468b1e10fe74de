/*
 * Gives scripts read-only access to the text of a key input event, wrapping a
 * GlobalEventKeyInputContext whose member cache key is the class name.
 */
using MoonSharp.Interpreter.Interop;

namespace Obdenix.Runtime.Scripting
{

    internal class GlobalEventKeyInputUserData : ComplexElementUserData<GlobalEventKeyInputContext>
    {
        [MoonSharpVisible(true)]
        public string Text
        {
            get
            {
                // A null text reaches scripts as an empty string.
                return Value.Text ?? string.Empty;
            }
        }

        public GlobalEventKeyInputUserData(string text)
            : this(new GlobalEventKeyInputContext(text))
        {
        }

        public GlobalEventKeyInputUserData(GlobalEventKeyInputContext value)
            : base(value)
        {
            if (CachedMembersUsed == false)
            {
                UpdateMemberCache();
            }
        }

        protected override string GetCacheKey()
        {
            return GetType().Name ?? "";
        }
    }

}
