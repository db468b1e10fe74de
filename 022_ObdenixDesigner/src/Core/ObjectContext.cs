using Obdenix.Common.Core;
using RuntimeObjectContext = Obdenix.Runtime.ObjectContext;

namespace Obdenix.Designer.Core;

/// <summary>
/// The Designer's view of the runtime's scoped object store (one store for both), with the
/// scopes the undo manager reads.
/// </summary>
internal static class ObjectContext
{
    public static T Get<T>() => RuntimeObjectContext.Get<T>();

    public static T Get<T>(string name) => RuntimeObjectContext.Get<T>(name);

    public static T Get<T>(string name, T defaultValue) => RuntimeObjectContext.Get(name, defaultValue);

    public static T GetCombined<T>(string name) => RuntimeObjectContext.GetCombined<T>(name);

    public static T GetCombined<T>(string name, T defaultValue) => RuntimeObjectContext.GetCombined(name, defaultValue);

    public static bool TryGet<T>(string name, out T value) => RuntimeObjectContext.TryGet(name, out value);

    public static void Set(object o) => RuntimeObjectContext.Set(o);

    public static void Set<T>(string name, T o) => RuntimeObjectContext.Set(name, o);

    public static IDisposable BeginScope(bool keepData = false) => RuntimeObjectContext.BeginScope(keepData);

    /// <summary>
    /// Property edits made until disposal are gathered in one
    /// <see cref="UpdatedMultipleControlPropertyAction"/> (read under
    /// <see cref="ObjectContextID.UndoCollectCPActions"/>), which then goes to the undo history
    /// as one step if it holds any.
    /// </summary>
    public static IDisposable BeginScopeWithUndoCollectControlPropertyAction(int screenIndex, bool keepData = false)
    {
        var scope = BeginScope(keepData);
        var action = new UpdatedMultipleControlPropertyAction(screenIndex);
        Set(ObjectContextID.UndoCollectCPActions, action);

        return new DisposableAction(() =>
        {
            scope.Dispose();
            if (action.ActionCount > 0)
            {
                App.UndoManager.Add(action);
            }
        });
    }

    /// <summary>
    /// Changes made until disposal create no undo actions.
    /// </summary>
    public static IDisposable BeginScopeWithNoUndoActionCreation()
    {
        var scope = BeginScope(true);
        Set(ObjectContextID.UndoNoActionCreation, true);
        return scope;
    }
}
