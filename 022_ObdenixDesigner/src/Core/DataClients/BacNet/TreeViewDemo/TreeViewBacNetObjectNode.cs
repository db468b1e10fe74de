/*
 * Models one node of a BACnet object tree for data binding. Each node holds its parent, a Children
 * collection, a node type and an optional object reference. Name and the expanded, marked and
 * enabled flags raise PropertyChanged through SetField, but only when their value actually
 * changes. Create names a node from its reference and, unless the node type is Placeholder, gives
 * it one placeholder child labelled with the loading resource text.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Obdenix.Designer.Core.DataClients.BacNet.TreeViewDemo;

public class TreeViewBacNetObjectNode : INotifyPropertyChanged
{
    private bool _isExpanded;
    private bool _isMarked;
    private string _name;
    private bool _isEnabled;
    /// <summary>
    /// Kept out of JSON so serialization does not follow each child back up to the parent that
    /// already lists it in Children.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public TreeViewBacNetObjectNode Parent { get; }
    /// <summary>
    /// These members are set directly and raise no PropertyChanged.
    /// </summary>
    public bool IsSelected { get; set; }
    public ObservableCollection<TreeViewBacNetObjectNode> Children { get; set; } = new();

    public bool IsExpanded
    {
        get => _isExpanded;
        set => SetField(ref _isExpanded, value);
    }
    public bool IsMarked
    {
        get => _isMarked;
        set => SetField(ref _isMarked, value);
    }

    public BacNetDeviceNodeProperties? BacNetDeviceNodeProperties { get; set; }

    public bool IsEnabled
    {
        get => _isEnabled;
        set => SetField(ref _isEnabled, value);
    }

    public BacNetNodeType Type { get; }
    public string Name
    {
        get => _name;
        set => SetField(ref _name, value);
    }

    public BacNetObjectReference? Reference { get; }

    public TreeViewBacNetObjectNode(TreeViewBacNetObjectNode? parent, string name,
        BacNetNodeType type,
        BacNetObjectReference? reference = null)
    {
        Parent = parent;
        Name = name;
        Type = type;
        Reference = reference;
        // Setting this here fires PropertyChanged, but no handler can be attached yet.
        IsEnabled = true;
    }
    public static TreeViewBacNetObjectNode Create(TreeViewBacNetObjectNode parent, BacNetObjectReference reference, BacNetNodeType type)
    {

        var node = new TreeViewBacNetObjectNode(parent, reference.ObjectName, type, reference);

        // This tests reference.ObjectType, not the type argument. A Device reference is named by
        // TypeName whatever type is passed.
        if (reference.ObjectType == BacNetNodeType.Device)
        {
            node = new TreeViewBacNetObjectNode(parent, reference.TypeName, type, reference);

        }

        // Placeholder nodes get no child of their own, so placeholders never nest.
        if (type != BacNetNodeType.Placeholder)
        {

            node.Children.Add(CreatePlaceholder(node));
        }


        return node;
    }

    public static TreeViewBacNetObjectNode CreatePlaceholder(TreeViewBacNetObjectNode parent)
    {
        return new TreeViewBacNetObjectNode(parent, ResourcesHelper.GetValue("_General_Loading_"), BacNetNodeType.Placeholder, null);
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    protected bool SetField<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        // Equal values return false without notifying, so setting IsExpanded to true twice
        // notifies once.
        if (EqualityComparer<T>.Default.Equals(field, value)) return false;
        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }
}
