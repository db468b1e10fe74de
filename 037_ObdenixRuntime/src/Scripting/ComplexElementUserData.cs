/*
 * Base for script wrappers around a class-typed object. ToString yields "UserData(name)", using
 * the DataElement type name when the value is one, else the runtime type's full name, or UNKNOWN
 * when Value is null.
 */
using System.Collections;
using MoonSharp.Interpreter;

namespace Obdenix.Runtime.Scripting
{
    /// <summary>
    /// Allows access to all members of the target CLR object.
    /// </summary>
    /// <typeparam name="T">Class type of CLR object.</typeparam>
    public abstract class ComplexElementUserData<T> : DynamicUserData<T> where T : class
    {
        //-----------------------------
        #region Constructors

        public ComplexElementUserData(T value) : this(value, null)
        {
        }

        public ComplexElementUserData(T value, string cacheKey) : base(value, cacheKey)
        {
        }

        public override string ToString()
        {
            if (Value is DataElement dataElement)
                return "UserData(" + dataElement.ToTypeName() + ")";

            return "UserData(" + (Value?.GetType().FullName ?? "UNKNOWN") + ")";
        }

        #endregion
        //-----------------------------
        #region Casting

        [MoonSharpUserDataMetamethod("__pairs"), MoonSharpUserDataMetamethod("__ipairs")]
        public virtual IEnumerator Pairs()
        {
            // Bound to both __pairs and __ipairs, so iterating such a wrapper from a script raises
            // NotSupportedException unless a subclass overrides Pairs.
            throw new System.NotSupportedException();
        }

        #endregion
    }
}
