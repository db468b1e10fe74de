/*
 * Base class for an extension run by an extension host. It exposes host services, serves the
 * extension itself as a service, and caches its definition, icon, custom lists and list
 * definitions after the first request. Subclasses supply the definition and may supply setup,
 * cleanup, icon and custom lists through the Override methods. Public entry points go through
 * RunHelper.Run, which returns a Result. Nothing in this class clears the caches, so later changes
 * in what the overrides return are not picked up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Obdenix.ExtensionKit;

public abstract class ExtensionBase : IExtension, IServiceProvider, IDisposable, ICustomListService
{
    #region Fields

    /// <summary>
    /// The service fields are filled from Host on first use; while Host has no such service they
    /// stay null and are queried again on each read.
    /// </summary>
    private ILoggingService _log;
    private IDataService _data;
    private string _parameters;
    private string _iconString;
    ExtensionDefinition _definition;
    CustomListDefinitionCollection _customListDefinitions;
    CustomListCollection _customLists;

    #endregion Fields

    #region Properties

    public IExtensionHost Host { get; }

    public ILoggingService Log => _log ??= Host?.GetService<ILoggingService>();

    public IDataService Data => _data ??= Host?.GetService<IDataService>();

    /// <summary>
    /// A null Host or startup info leaves _parameters null, so the lookup repeats on every read.
    /// </summary>
    public string Parameters =>
        _parameters != null
            ? _parameters
            : _parameters = Host?.GetService<ExtensionStartupInfo>()?.Parameters;

    #endregion Properties

    #region Constructors

    /// <summary>
    /// Without a host, Log, Data and Parameters are always null.
    /// </summary>
    public ExtensionBase()
    {
    }

    public ExtensionBase(IExtensionHost host) => Host = host;

    #endregion Constructors

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
    }

    #region IExtension

    /// <summary>
    /// Returns this extension for any type it can be assigned to, e.g. ICustomListService or
    /// IDisposable, and null otherwise.
    /// </summary>
    public virtual object GetService(Type serviceType) =>
        serviceType == null || serviceType.IsAssignableFrom(GetType()) == false ? null : this;

    public virtual T GetService<T>() where T : class => GetService(typeof(T)) as T;

    #region Definition and Icon

    public string GetIconString()
    {
        try
        {
            if (_iconString == null)
            {
                // The attribute key names an embedded resource in the subclass's assembly, whose
                // bytes become base64.
                var attr = GetType().GetCustomAttributes<ExtensionIconAttribute>().FirstOrDefault();
                if (attr != null && string.IsNullOrWhiteSpace(attr.Key) == false)
                {
                    _iconString = ImageSourceHelper.GetImageStringFromEmbeddedResource(GetType(), attr.Key);
                }
            }

            // With no attribute or a missing resource, GetIconStringOverride is asked; if that
            // returns null, the whole lookup runs again on the next call.
            if (_iconString == null)
            {
                _iconString = GetIconStringOverride();
            }
        }
        catch (Exception exception)
        {
            // Errors are logged and not rethrown; the cached value, possibly null, is returned.
            Log?.Error("Unable to create extension icon string.", exception);
        }

        return _iconString;
    }

    protected virtual string GetIconStringOverride() => null;

    #endregion Definition

    public Result<ExtensionDefinition> GetDefinition() =>
        Run(() => _definition ?? (_definition = GetDefinitionOverride()));

    protected abstract ExtensionDefinition GetDefinitionOverride();

    #endregion IExtension

    #region Setup and Cleanup

    public Result<bool> Setup()
    {
        return Run(() =>
        {
            SetupOverride();
            return true;
        });
    }

    protected virtual void SetupOverride()
    {
    }

    public Result<bool> Cleanup()
    {
        return Run(() =>
        {
            CleanupOverride();
            return true;
        });
    }

    protected virtual void CleanupOverride()
    {
    }

    #endregion Setup and Cleanup

    #region Custom List Service Implementation

    public Result<CustomListDefinitionCollection> GetCustomListDefinitions() => Run(
        () => _customListDefinitions ?? (_customListDefinitions = GetCustomListDefinitionsOverride()));

    protected virtual CustomListDefinitionCollection GetCustomListDefinitionsOverride()
    {
        var result = new CustomListDefinitionCollection();

        // A failed result from GetCustomLists or from a list's GetDefinition throws
        // DataErrorException. The exception reaches the Run around GetCustomListDefinitions.
        var customLists = GetCustomLists()?.GetOrThrowIfFailed()?.Value ?? new CustomListCollection();

        foreach (var customList in customLists)
        {
            var definition = customList?.GetDefinition()?.GetOrThrowIfFailed()?.Value;

            if (definition != null)
            {
                result.Add(definition);
            }
        }

        return result;
    }

    public Result<CustomListCollection> GetCustomLists() =>
        Run(() =>
        {
            if (_customLists == null)
            {
                // Each list is linked back to this extension before the collection is cached; a
                // null collection is not cached and is rebuilt on the next call.
                _customLists = GetCustomListsOverride();
                if (_customLists != null)
                {
                    foreach (var customList in _customLists)
                    {
                        customList.Extension = this;
                    }
                }
            }

            return _customLists;
        });

    protected virtual CustomListCollection GetCustomListsOverride() => new CustomListCollection();

    /// <summary>
    /// Reads only the cached lists, so it returns null until GetCustomLists has run once.
    /// </summary>
    public Result<ICustomList> GetCustomList(string id) => Run(() => _customLists?[id]);

    #endregion Custom List Service Implementation

    private Result<TResult> Run<TResult>(Func<TResult> func) => RunHelper.Run(func);
}
