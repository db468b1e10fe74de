/*
 * Exposes a failed data source update to scripts as read-only DataSourceName and ErrorMessage
 * properties. The constructor refreshes the member cache when it is not in use, and the cache key
 * is the class name, so it does not vary with the wrapped values.
 */
using MoonSharp.Interpreter.Interop;



namespace Obdenix.Runtime.Scripting
{
    
    internal class GlobalEventDataSourceUpdateFailedUserData : ComplexElementUserData<GlobalEventDataSourceUpdateFailedContext>
    {
        [MoonSharpVisible(true)]
        public string DataSourceName
        {
            get
            {
                // Returns null when either the context or the name is null; no empty string is
                // substituted here.
                return Value?.DataSourceName;
            }
        }

        [MoonSharpVisible(true)]
        public string ErrorMessage
        {
            get
            {
                return Value?.ErrorMessage;
            }
        }

        public GlobalEventDataSourceUpdateFailedUserData(string dataSourceName, string errorMessage)
            : this(new GlobalEventDataSourceUpdateFailedContext(dataSourceName, errorMessage))
        {
        }

        public GlobalEventDataSourceUpdateFailedUserData(GlobalEventDataSourceUpdateFailedContext value)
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
