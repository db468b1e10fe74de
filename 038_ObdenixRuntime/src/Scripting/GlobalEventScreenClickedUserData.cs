/*
 * Passes a screen click's X and Y to scripts as read-only integers over a
 * GlobalEventScreenClickedContext. The two-integer constructor builds the context and defers to
 * the context constructor, which refreshes the member cache when it is not in use; the cache key
 * is the class name.
 */
using MoonSharp.Interpreter.Interop;

namespace Obdenix.Runtime.Scripting
{
    internal class GlobalEventScreenClickedUserData : ComplexElementUserData<GlobalEventScreenClickedContext>
    {
        [MoonSharpVisible(true)]
        public int X
        {
            get
            {
                return Value.X;
            }
        }

        [MoonSharpVisible(true)]
        public int Y
        {
            get
            {
                return Value.Y;
            }
        }

        public GlobalEventScreenClickedUserData(int x, int y)
            : this(new GlobalEventScreenClickedContext(x, y))
        {
        }
             
        public GlobalEventScreenClickedUserData(GlobalEventScreenClickedContext value)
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
