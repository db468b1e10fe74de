/*
 * Typed view over the non-generic DynamicUserData base: Value casts the stored object to T, and
 * SetValue replaces it.
 */
using MoonSharp.Interpreter;

namespace Obdenix.Designer.Scripting
{
    public abstract class DynamicUserData<T> : DynamicUserData where T : class
    {
        public T Value => (T)base.Value;

        public DynamicUserData(T value) : base(value)
        {
        }

        public void SetValue(T value)
        {
            base.Value = value;
        }
    }
}
