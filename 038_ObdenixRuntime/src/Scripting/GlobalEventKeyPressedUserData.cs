/*
 * Exposes a key press to scripts: Modifier and Key are read-only, while Handled can be set by the
 * script and is written through to the wrapped GlobalEventKeyPressedContext. As with the other
 * event wrappers, the member cache key is the class name.
 */
using MoonSharp.Interpreter.Interop;



namespace Obdenix.Runtime.Scripting
{
   
    internal class GlobalEventKeyPressedUserData : ComplexElementUserData<GlobalEventKeyPressedContext>
    {
        [MoonSharpVisible(true)]
        public VKeyModifiers Modifier
        {
            get
            {
                return Value.Modifier;
            }
        }

        [MoonSharpVisible(true)]
        public VKeys Key
        {
            get
            {
                return Value.Key;
            }
        }

        [MoonSharpVisible(true)]
        public bool Handled
        {
            get
            {
                return Value.Handled;
            }
            // Writing here changes the context object itself, so code holding that same context
            // reads the script's value from it.
            set
            {
                Value.Handled = value;
            }
        }

        public GlobalEventKeyPressedUserData(VKeyModifiers modifier, VKeys key)
            : this(new GlobalEventKeyPressedContext(modifier, key))
        {
        }

        public GlobalEventKeyPressedUserData(GlobalEventKeyPressedContext value)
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
