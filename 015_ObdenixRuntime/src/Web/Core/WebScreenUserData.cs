/*
 * Gives scripts access to the screens held in a ScreenStateStore. A list object looks screens up
 * by title or index, and each screen it finds is wrapped in an object that can activate it, check
 * for controls, expose its groups and controls, and read the row a tapped list control refers to.
 * Every lookup builds a new wrapper around the same store and screen state.
 */
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Obdenix.ExtensionKit;
using Obdenix.Runtime.Scripting;

namespace Obdenix.Runtime.Web.Core;

internal sealed class WebScreenListUserData : DynamicUserData<ScreenStateStore>
{
    public WebScreenListUserData(ScreenStateStore store) : base(store)
    {
    }

    /// <summary>
    /// An unknown title raises a script error instead of returning nil.
    /// </summary>
    protected override DynValue TryIndexUnknown(Script script, object? obj, string indexName)
    {
        var screen = Value.GetScreen(indexName);
        if (screen is null)
        {
            throw new ScriptRuntimeException("Screen title is not valid.");
        }

        return UserData.Create(new WebScreenUserData(Value, screen));
    }

    protected override DynValue TryIndexUnknown(Script script, double index)
    {
        // Convert.ToInt32 rounds to the nearest integer with ties to even, so 1.6 selects 2 and
        // 2.5 also selects 2. An index that GetScreen cannot resolve raises a script error.
        var screen = Value.GetScreen(Convert.ToInt32(index));
        if (screen is null)
        {
            throw new ScriptRuntimeException("Index value is out of range.");
        }

        return UserData.Create(new WebScreenUserData(Value, screen));
    }
}

internal sealed class WebScreenUserData : DynamicUserData<ScreenState>
{
    private readonly ScreenStateStore _store;

    public WebScreenUserData(ScreenStateStore store, ScreenState screen) : base(screen)
    {
        _store = store;
    }

    [MoonSharpVisible(true)]
    public void Activate()
    {
        _store.ActivateScreen(Value);
    }

    [MoonSharpVisible(true)]
    public bool Exists(string name)
    {
        return !string.IsNullOrEmpty(name) && Value.Controls.ContainsKey(name);
    }

    [MoonSharpVisible(true)]
    public DynValue GetCurrentViewControlItem(DynValue element)
    {
        // Only a tapped-control object with a non-negative row index has a current item.
        if (element?.UserData?.Object is not WebTappedControlUserData tapped || tapped.RowIndex < 0)
        {
            return DynValue.Nil;
        }

        // The first choice is the live item from the named list in application data, provided the
        // row index falls within its items.
        if (!string.IsNullOrEmpty(tapped.SourceName) &&
            RuntimeApplication.Current?.Data?[tapped.SourceName] is ListElement list &&
            list.Items is { } items &&
            tapped.RowIndex < items.Count &&
            items[tapped.RowIndex] is { } listItem)
        {
            return UserData.Create(new ObjectElementUserData(listItem));
        }

        // Otherwise the captured row data is rebuilt as an object of string elements, one per
        // name/value pair.
        if (tapped.RowData is { Count: > 0 } rowData)
        {
            var item = new ObjectElement();
            foreach (var (name, value) in rowData)
            {
                item.Add(new StringElement { Name = name, Value = value });
            }

            return UserData.Create(new ObjectElementUserData(item));
        }

        return DynValue.Nil;
    }

    [MoonSharpVisible(true)]
    public int GetCurrentViewControlIndex(DynValue element)
    {
        // An argument that is not a tapped control gives -1; a tapped one gives its RowIndex
        // unchanged, which may itself be negative.
        return element?.UserData?.Object is not WebTappedControlUserData tapped
            ? -1
            : tapped.RowIndex;
    }

    protected override DynValue TryIndexUnknown(Script script, object? obj, string indexName)
    {
        // 'groups' is checked before controls and 'title' after them, so a control named 'groups'
        // is never reached here and a control named 'title' is returned in place of the title. Any
        // other name returns null.
        if (indexName.Equals("groups", StringComparison.OrdinalIgnoreCase))
        {
            return UserData.Create(new WebGroupListUserData(_store, Value));
        }

        if (Value.Controls.TryGetValue(indexName, out var control))
        {
            return UserData.Create(new WebControlUserData(_store, Value, control));
        }

        return indexName.Equals("title", StringComparison.OrdinalIgnoreCase)
            ? DynValue.NewString(Value.Title)
            : null;
    }
}
