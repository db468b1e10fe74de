using System;
using System.Collections.Generic;
using System.Linq;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Scripting.Mocks;

internal class ContainerControlMock : FrameworkElementMock
{
    private readonly Dictionary<string, FrameworkElementMock> _controls;

    public ContainerControlMock()
    {
        _controls = new Dictionary<string, FrameworkElementMock>();
    }

    [MockMemberIgnore]
    [MockBlockMemberIgnore]
    public ContainerControlMock this[int index]
    {
        get
        {
            // With ItemsCount 3, indexes 0 to 2 return this same object and index 3 throws.
            if (index < ItemsCount)
                return this;
            throw new IndexOutOfRangeException();
        }
    }

    [MockMemberIgnore]
    [MockBlockMemberIgnore]
    public int ItemsCount { get; set; }

    [MockMemberIgnore]
    [MockBlockMemberIgnore]
    public ListElementColumnInfoCollection Columns { get; set; }

    [MoonSharpVisible(true)]
    public int GetIndex(object element)
    {
        return default;
    }

    [MoonSharpVisible(true)]
    public object GetItem(object element)
    {
        // Each column contributes one property through CreateProperty to a fresh
        // ObjectElementInfo. When Columns is null or empty, a
        // PropertyCollectionPassThroughUserData is returned instead.
        if (Columns != null && Columns.Count > 0)
        {
            var item = new ObjectElementInfo();
            foreach (var column in Columns)
                item.Properties.Add(column.CreateProperty());
            return new ObjectElementUserData(item, false);
        }
        return new PropertyCollectionPassThroughUserData();
    }

    public void AddChildControls(ControlInfo control)
    {
        ControlInfoCollection? childControls = null;
        // A control of any other type leaves childControls null, and nothing is added.
        if (control is TileView2Info tile)
            childControls = tile.Template.Controls;
        else if (control is ListView2Info listView)
            childControls = listView.Template.Controls;
        else if (control is LiveTileBoxInfo liveTileBox)
        {
            // Live tile boxes have several tiles, so their controls are merged into one list; when two
            // tiles share a child name, the first one is kept.
            childControls = [];
            foreach (var liveTile in liveTileBox.Tiles)
                childControls.AddRange(liveTile.Controls);
        }

        if (childControls is not null)
            foreach (var childControl in childControls)
            {
                // Passing true to GetCustomAttributes means an attribute declared on a base class
                // also counts. A child whose type has no such attribute is skipped.
                var associatedMockAttribute = childControl.GetType().GetCustomAttributes(typeof(AssociatedMockAttribute), true).Cast<AssociatedMockAttribute>().FirstOrDefault();
                var type = associatedMockAttribute?.MockType;
                if (type is not null)
                {
                    // Activator.CreateInstance needs a public parameterless constructor. The
                    // as-cast yields null for a type that is not a FrameworkElementMock, and that
                    // child is then skipped.
                    var mock = Activator.CreateInstance(type) as FrameworkElementMock;

                    //  only elements with component name can be accessed by script
                    if (mock is not null && childControl.Name.IsNotNullOrEmpty())
                        _controls.TryAdd(childControl.Name, mock);
                }
            }
    }

    public override DynValue GetDirectIndex(Script script, string index)
    {
        if (string.IsNullOrEmpty(index))
            return DynValue.Nil;

        // A name that was never added, like a null or empty index, yields Nil.
        _controls.TryGetValue(index, out var mock);
        if (mock is not null)
            return DynValue.FromObject(script, mock);
        return DynValue.Nil;
    }
}
