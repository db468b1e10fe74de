/*
 * Gives custom list implementations a common frame: derived classes supply the definition, columns
 * and items through abstract overrides, and may replace virtual hooks for checking, setup,
 * cleanup, function execution and dynamic functions. Every public operation wraps its work in Run,
 * which hands the delegate to RunHelper.Run and returns its Result. Before most overrides are
 * called, the incoming data passes through NormalizeData, which decodes masked property values
 * using the cached definition. GetDefinition must therefore have run once on an instance before
 * any masked values are decoded.
 */
using System;
using System.Linq;
using System.Reflection;

namespace Obdenix.ExtensionKit
{
    public abstract class CustomListBase : ICustomList, IExtensionReference
    {
        private ILoggingService _log;
        private CustomListDataService _data;

        /// <summary>
        /// Null until an icon string is found; a null result is not cached, so the lookup repeats
        /// on each call.
        /// </summary>
        private string _iconString;
        private CustomListDefinition _definition;

        #region Override Implementations

        protected abstract CustomListDefinition GetDefinitionOverride();
        protected abstract CustomListColumnCollection GetColumnsOverride(CustomListData data);
        protected abstract CustomListObjectElementCollection GetItemsOverride(CustomListData data);

        #endregion

        #region IExtensionReference Implementation

        public ExtensionBase Extension { get; set; }

        #endregion

        #region IExtensionReferenceProperties Implementation

        /// <summary>
        /// The ??= stores only a non-null logger, so a missing one is looked up again on the next
        /// access.
        /// </summary>
        public ILoggingService Log => _log ??= Extension?.Log;

        public CustomListDataService Data
        {
            get
            {
                // The wrapper is built once, when the extension first exposes a data service, and
                // is reused afterwards.
                if (_data is null && Extension.Data != null)
                {
                    _data = new CustomListDataService(Extension.Data);
                }

                return _data;
            }
        }

        #endregion

        public string GetIconString()
        {
            try
            {
                if (_iconString is null)
                {
                    // The first CustomListIconAttribute on the concrete runtime type names an
                    // embedded resource, which is looked up against that same type.
                    var iconAttribute = GetType().GetCustomAttributes<CustomListIconAttribute>().FirstOrDefault();
                    if(iconAttribute is not null && !string.IsNullOrWhiteSpace(iconAttribute.Key))
                    {
                        _iconString = ImageSourceHelper.GetImageStringFromEmbeddedResource(GetType(), iconAttribute.Key);
                    }
                }

                // Falls back to the derived class's hook when there is no attribute, the key is
                // blank, or the resource lookup gave null.
                if (_iconString is null)
                {
                    _iconString = GetIconStringOverride();
                }
            }
            catch (Exception ex)
            {
                // Failures are logged, not rethrown; the caller gets whatever was cached, possibly
                // null.
                Log?.Error("Unable to create custom list icon string.", ex);
            }

            return _iconString;
        }

        protected virtual string GetIconStringOverride() => null;

        public Result<CustomListDefinition> GetDefinition()
        {

            return Run(() =>
            {
                // Only a non-null definition is cached; a null one makes the override run again on
                // the next call.
                if (_definition is null)
                {
                    _definition = GetDefinitionOverride();

                    if (_definition is not null && _definition.Functions is not null && _definition.Functions.Count > 0)
                    {
                        // Functions declared in the definition are marked static, which sets them
                        // apart from those returned by GetDynamicFunctions; those are not marked
                        // here.
                        foreach (var f in _definition.Functions)
                        {
                            f.IsStatic = true;
                        }
                    }
                }

                return _definition;
            });

        }

        public Result<bool> CheckData(CustomListData data)
        {
            return Run(() =>
            {
                CheckDataOverride(NormalizeData(data));
                return true;
            });
        }

        protected virtual void CheckDataOverride(CustomListData data) { }

        public Result<CustomListColumnCollection> GetColumns(CustomListData data)
        {

            return Run(() =>
            {
                return GetColumnsOverride(NormalizeData(data));
            });

        }

        public Result<CustomListObjectElementCollection> GetItems(CustomListData data)
        {
            return Run(() =>
            {
                return GetItemsOverride(NormalizeData(data));
            });
        }

        public Result<CustomListExecuteReturnContext> ExecuteFunction(CustomListData data, CustomListExecuteParameterContext context)
        {
            return Run(() =>
            {
                // Order: normalize the data, normalize the parameter context, run the override,
                // then normalize its return context.
                return NormalizeExecuteReturnContext(ExecuteFunctionOverride(NormalizeData(data), NormalizeExecuteParameterContext(context)));
            });
        }

        protected virtual CustomListExecuteReturnContext ExecuteFunctionOverride(CustomListData data, CustomListExecuteParameterContext context) => new CustomListExecuteReturnContext();

        public Result<CustomListFunctionDefinitionCollection> GetDynamicFunctions(CustomListData data)
        {
            return Run(() =>
            {
                return GetDynamicFunctionsOverride(NormalizeData(data));
            });
        }

        protected virtual CustomListFunctionDefinitionCollection GetDynamicFunctionsOverride(CustomListData data) => new CustomListFunctionDefinitionCollection();

        public Result<bool> Setup(CustomListData data)
        {
            return Run(() =>
            {
                SetupOverride(NormalizeData(data));
                return true;
            });
        }

        protected virtual void SetupOverride(CustomListData data) { }

        public Result<bool> Cleanup(CustomListData data)
        {
            return Run(() =>
            {
                CleanupOverride(data);
                return true;
            });
        }

        protected virtual void CleanupOverride(CustomListData data) { }

        protected virtual CustomListData NormalizeData(CustomListData data)
        {
            // Runs only when the incoming data has properties and a cached definition lists
            // property defaults; otherwise the data is returned unchanged.
            if (data?.Properties?.Count > 0 && _definition?.PropertyInputDefaults?.Count > 0)
            {
                var properties = new KeyValueItemCollection();
                // Name lookups ignore case and return the first match, so names that differ only
                // in case all receive the first one's value, and Add drops blank names.
                foreach (var n in data.Properties.AllNames)
                {
                    var value = data.Properties[n];
                    var propertyDef = _definition?.PropertyInputDefaults[n];

                    if (propertyDef is not null)
                    {
                        // A property counts as masked if either its string type definition or the
                        // property definition itself is flagged; only those values go through
                        // PropertyHelper.Decode, and the rest are copied as they are.
                        if (((propertyDef.TypeDefinition as CustomListPropertyStringTypeDefinition)?.Masked ?? false) || propertyDef.Masked)
                        {
                            value = PropertyHelper.Decode(data.Properties[n]);
                        }
                    }

                    properties.Add(n, value);
                }

                // The rebuilt collection replaces Properties on the caller's own object, which is
                // also the object returned.
                data.Properties = properties;
            }

            return data;
        }

        /// <summary>
        /// Identity hooks that derived classes may override to adjust function input and output.
        /// </summary>
        protected virtual CustomListExecuteParameterContext NormalizeExecuteParameterContext(CustomListExecuteParameterContext context) => context;

        protected virtual CustomListExecuteReturnContext NormalizeExecuteReturnContext(CustomListExecuteReturnContext context) => context;

        private static Result<TResult> Run<TResult>(Func<TResult> func) => RunHelper.Run(func);
    }
}
