/*
 * Builds a tree of snippet nodes, each with a localizable name and description, display flags, an
 * optional BlockInfo, children and a parent link, and each able to produce text for the Lua script
 * box through GetLuaScriptBoxSnippet. LocalizableNodeItem keeps the name and description in two
 * LocalizableString objects that share one resource type, and raises PropertyChanged only when a
 * stored value actually changes. SnippetNodeItem adds the matched, visible, expanded and selected
 * flags and an icon whose IconSource is recomputed from IconName on every read. The subclasses
 * differ mainly in how the snippet text is built: a fixed string, an example that replaces a
 * before/after caret pair, or an empty string for block and first-level group nodes.
 */
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Media;

namespace Obdenix.Designer.Scripting;

[DebuggerDisplay("{Name}")]
internal abstract class LocalizableNodeItem : DependencyObject, INotifyPropertyChanged
{
    /// <summary>
    /// Each LocalizableString is keyed by its property name and holds the raw value; the resolved,
    /// localized text is only produced by GetName and GetDescription.
    /// </summary>
    private readonly LocalizableString _name = new LocalizableString(nameof(Name));
    private readonly LocalizableString _description = new LocalizableString(nameof(Description));
    /// <summary>
    /// Mirrors the resource type pushed into both LocalizableString fields, so the setter can skip
    /// work when the same type is assigned again.
    /// </summary>
    private Type? _resourceType;

    public LocalizableNodeItem(string name) : this(name, name)
    {
    }

    public LocalizableNodeItem(string name, string description)
    {
        // The non-short-circuit | makes both calls run, so each one may rewrite its own ref
        // argument; with || the description would be left untouched whenever the name already
        // needed a resource query.
        if (LocalizableHelper.IsResourceQueryNeeded(ref name, true) | LocalizableHelper.IsResourceQueryNeeded(ref description, false))
        {
            this.ResourceType = typeof(Resources);
        }

        this.Name = name.GetOrThrowIfNullOrWhiteSpace(nameof(name));
        // A null description is stored as an empty string, so Description never holds null after
        // construction.
        this.Description = description ?? String.Empty;
    }

    public Type? ResourceType
    {
        get { return _resourceType; }
        // Assigning the current type again does nothing; a new type is copied into both
        // LocalizableString objects before any event is raised, so listeners see the updated
        // values.
        set
        {
            if (_resourceType != value)
            {
                _resourceType = value;
                _name.ResourceType = value;
                _description.ResourceType = value;
                // Name and Description are announced too because their resolved text depends on
                // the resource type; LocalizedName and LocalizedDescription are not raised here.
                this.RaisePropertyChanged(nameof(ResourceType), nameof(Name), nameof(this.Description));
            }
        }
    }

    public string Name
    {
        get
        {
            // Returns the stored value, not the localized text; use GetName or LocalizedName for
            // that.
            return _name.Value;
        }
        set
        {
            if (_name.Value != value)
            {
                _name.Value = value;
                this.RaisePropertyChanged(nameof(Name));
            }
        }
    }

    public string Description
    {
        get
        {
            return _description.Value;
        }
        set
        {
            if (_description.Value != value)
            {
                _description.Value = value;
                this.RaisePropertyChanged(nameof(Description));
            }
        }
    }

    /// <summary>
    /// Read-only and computed on each read; no PropertyChanged is raised under this name by this
    /// class.
    /// </summary>
    public string LocalizedName
    {
        get { return this.GetName(); }
    }

    public string LocalizedDescription
    {
        get { return this.GetDescription(); }
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    public string GetName()
    {
        return _name.GetLocalizableValue(false);
    }

    public string GetDescription()
    {
        return _description.GetLocalizableValue(false);
    }

    public void RaisePropertyChanged(string propertyName)
    {
        this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Raises one event per name in the given order; the outer null check skips the loop entirely
    /// when nobody is subscribed.
    /// </summary>
    public void RaisePropertyChanged(params string[] propertyNames)
    {
        if (this.PropertyChanged != null)
        {
            foreach (var propertyName in propertyNames)
            {
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <summary>
    /// A null handler is ignored; otherwise it is called with this node as sender and empty event
    /// arguments.
    /// </summary>
    public void RaiseEventHandler(EventHandler handler)
    {
        handler?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Compares with EqualityComparer&lt;T&gt;.Default, so an equal value neither writes the field
    /// nor raises an event; for strings this is ordinal value equality.
    /// </summary>
    public virtual void SetProperty<T>(T value, ref T field, string propertyName)
    {
        if (!EqualityComparer<T>.Default.Equals(field, value))
        {
            field = value;
            this.RaisePropertyChanged(propertyName);
        }
    }

    /// <summary>
    /// Same rule as the single-name overload, but one change raises every listed name, used where a
    /// second property is derived from the field.
    /// </summary>
    public virtual void SetProperty<T>(T value, ref T field, params string[] propertyNames)
    {
        if (!EqualityComparer<T>.Default.Equals(field, value))
        {
            field = value;
            this.RaisePropertyChanged(propertyNames);
        }
    }
}

[DebuggerDisplay("{Name}")]
internal abstract class SnippetNodeItem : LocalizableNodeItem
{
    private bool _isMatched;
    private bool _isVisible;
    private bool _isExpanded;
    private bool _isSelected;
    private string? _iconName;

    /// <summary>
    /// Uses the name as description and makes the node available in both scopes.
    /// </summary>
    public SnippetNodeItem(string name) : this(name, name, SnippetScope.Both)
    {
    }

    public SnippetNodeItem(string name, SnippetScope scope) : this(name, name, scope)
    {
    }

    public SnippetNodeItem(string name, string description, SnippetScope scope) : base(name, description)
    {
        // New nodes start matched and visible, while IsExpanded and IsSelected keep their default
        // false.
        this.IsMatched = true;
        this.IsVisible = true;
        this.Scope = scope;
    }

    public bool IsMatched
    {
        get { return _isMatched; }
        set { this.SetProperty(value, ref _isMatched, nameof(IsMatched)); }
    }

    public bool IsVisible
    {
        get { return _isVisible; }
        set { this.SetProperty(value, ref _isVisible, nameof(IsVisible)); }
    }

    public bool IsExpanded
    {
        get { return _isExpanded; }
        set { this.SetProperty(value, ref _isExpanded, nameof(IsExpanded)); }
    }

    public bool IsSelected
    {
        get { return _isSelected; }
        set { this.SetProperty(value, ref _isSelected, nameof(IsSelected)); }
    }

    public string? IconName
    {
        get
        {
            return _iconName;
        }
        set
        {
            // IconSource is announced together with IconName because its value is derived from
            // IconName.
            this.SetProperty(value, ref _iconName, nameof(IconName), nameof(this.IconSource));
        }
    }

    public object? IconSource
    {
        get
        {
            // Calls the virtual GetIconSourceUri on each read, so subclasses decide how an icon
            // name becomes a source.
            return this.GetIconSourceUri();
        }
    }

    public BlockInfo? Block { get; set; }

    public ObservableCollection<SnippetNodeItem> Children { get; set; } = new ObservableCollection<SnippetNodeItem>();

    public bool NewBlockTree { get; set; }

    public string? Tag { get; set; }

    public SnippetScope Scope { get; set; }

    public SnippetNodeItem? ParentNode { get; set; }

    public abstract string GetLuaScriptBoxSnippet();

    protected virtual object? GetIconSourceUri()
    {
        // An IconName that is null, empty or whitespace yields no icon source; any other value is
        // returned unchanged.
        if (!this.IconName.IsNullOrWhiteSpace())
        {
            return this.IconName;
        }

        return null;
    }

    /// <summary>
    /// Virtual so subclasses can build block information instead of returning the stored Block.
    /// </summary>
    public virtual BlockInfo? GetBlockInfo()
    {
        return this.Block;
    }
}

internal class ExampleSnippetNodeItem : SnippetNodeItem
{
    /// <summary>
    /// With only a name, the name is reused as description; the scope defaults to the script box
    /// only.
    /// </summary>
    public ExampleSnippetNodeItem(string name, string snippet, SnippetScope scope = SnippetScope.ScriptBox) : this(name, name, snippet, scope)
    {
    }

    public ExampleSnippetNodeItem(string name, string description, string snippet, SnippetScope scope = SnippetScope.ScriptBox) : base(name, description, scope)
    {
        this.Snippet = snippet;
    }

    public string Snippet { get; set; }

    public override string GetLuaScriptBoxSnippet()
    {
        return this.Snippet;
    }
}

internal abstract class ReturningTypeSnippetNodeItem : SnippetNodeItem
{
    public ReturningTypeSnippetNodeItem(string name, string description, SnippetScope scope) : base(name, description, scope)
    {
    }

    protected override object? GetIconSourceUri()
    {
        string? customIconUrl = this.IconName;

        // An IconName starting with "/" is returned directly; any other value falls back to the
        // base rule.
        if (customIconUrl.IsNotNullOrEmpty() && customIconUrl.StartsWith("/"))
        {
            return customIconUrl;
        }

        return base.GetIconSourceUri();
    }

    /// <summary>
    /// The CLR type of the value this node produces; subclasses may return null.
    /// </summary>
    public abstract Type DataType { get; }
}

internal class PropertySnippetNodeItem : ReturningTypeSnippetNodeItem
{
    public PropertySnippetNodeItem(string name, string description, string snippet, SnippetScope scope = SnippetScope.Both) : base(name, description, scope)
    {
        this.Snippet = snippet;
    }

    public PropertySnippetNodeItem(string name, string description, string snippet, Type propertyType, SnippetScope scope = SnippetScope.Both) : base(name, description, scope)
    {
        this.Snippet = snippet;
        this.PropertyType = propertyType;
    }

    public string Snippet { get; set; }

    public Type? PropertyType { get; set; }

    public override Type DataType
    {
        // PropertyType is only set by the second constructor, so DataType is null when the first
        // one was used.
        get { return this.PropertyType; }
    }

    public override string GetLuaScriptBoxSnippet()
    {
        return this.Snippet;
    }
}

internal class MethodSnippetNodeItem : ReturningTypeSnippetNodeItem
{
    /// <summary>
    /// ReturnType.Void maps to null, so DataType is null for void methods; a ReturnType value not
    /// listed here makes the indexer throw KeyNotFoundException.
    /// </summary>
    private static Dictionary<ReturnType, Type> _returnTypeToClrTypeMap = new Dictionary<ReturnType, Type>()
    {
        { ReturnType.Void, null },
        { ReturnType.String, typeof(String) },
        { ReturnType.Number, typeof(Double) },
        { ReturnType.Boolean, typeof(Boolean) },
        { ReturnType.Color, typeof(Brush) },
        { ReturnType.LuaDate, typeof(DateTime) },
    };

    /// <summary>
    /// This overload leaves SnippetAfterCaret unset, which is harmless for the snippet because
    /// appending a null string to a StringBuilder adds nothing.
    /// </summary>
    public MethodSnippetNodeItem(string name, string description, string snippetBeforeCaret, string example = "", SnippetScope scope = SnippetScope.Both, ReturnType returnType = ReturnType.Void) : base(name, description, scope)
    {
        this.SnippetBeforeCaret = snippetBeforeCaret;
        this.Example = example;
        this.ReturnType = returnType;
    }

    public MethodSnippetNodeItem(string name, string description, string snippetBeforeCaret, string snippetAfterCaret, string example = "", SnippetScope scope = SnippetScope.Both, ReturnType returnType = ReturnType.Void) : base(name, description, scope)
    {
        this.SnippetBeforeCaret = snippetBeforeCaret;
        this.SnippetAfterCaret = snippetAfterCaret;
        this.Example = example;
        this.ReturnType = returnType;
    }

    public string SnippetBeforeCaret { get; set; }

    public string SnippetAfterCaret { get; set; }

    public string Example { get; set; }

    public ReturnType ReturnType { get; set; }

    public override Type DataType
    {
        get { return _returnTypeToClrTypeMap[this.ReturnType]; }
    }

    /// <summary>
    /// A non-empty Example replaces the caret pair entirely; otherwise both halves are joined, for
    /// example "print(" and ")" give "print()".
    /// </summary>
    public override string GetLuaScriptBoxSnippet()
    {
        StringBuilder builder = new StringBuilder();

        if (String.IsNullOrEmpty(this.Example))
        {
            builder.Append(this.SnippetBeforeCaret);
            builder.Append(this.SnippetAfterCaret);
        }
        else
        {
            builder.Append(this.Example);
        }

        return builder.ToString();
    }
}

internal class GroupSnippetNodeItem : SnippetNodeItem
{
    public GroupSnippetNodeItem(string name, string description, string snippet = "", SnippetScope scope = SnippetScope.Both) : base(name, description, scope)
    {
        this.Snippet = snippet;
    }

    public string Snippet { get; set; }

    public override string GetLuaScriptBoxSnippet()
    {
        return this.Snippet;
    }
}

internal class LuaFirstLevelSnippetNodeItem : GroupSnippetNodeItem
{
    public LuaFirstLevelSnippetNodeItem(string name) : this(name, name)
    {
    }

    public LuaFirstLevelSnippetNodeItem(string name, string description) : base(name, description, string.Empty, SnippetScope.ScriptBox)
    {
    }

    /// <summary>
    /// First-level Lua groups only organize the tree, so they never insert text whatever Snippet
    /// holds.
    /// </summary>
    public override string GetLuaScriptBoxSnippet()
    {
        return string.Empty;
    }
}

internal class BlockSubGroupSnippetNodeItem : GroupSnippetNodeItem
{
    public BlockSubGroupSnippetNodeItem(string name) : this(name, name)
    {
    }

    /// <summary>
    /// Passes null as snippet and marks the node as starting a new block tree.
    /// </summary>
    public BlockSubGroupSnippetNodeItem(string name, string description) : base(name, description, null, SnippetScope.ScriptBox)
    {
        this.NewBlockTree = true;
    }

    public override string GetLuaScriptBoxSnippet()
    {
        return string.Empty;
    }
}

internal class BlockMainGroupSnippetNodeItem : GroupSnippetNodeItem
{
    public BlockMainGroupSnippetNodeItem(string name, string backColor, string mainColor) : this(name, name, backColor, mainColor)
    {
    }

    /// <summary>
    /// Stores the two colors as given and, like sub-groups, starts a new block tree with a null
    /// snippet.
    /// </summary>
    public BlockMainGroupSnippetNodeItem(string name, string description, string backColor, string mainColor) : base(name, description, null, SnippetScope.ScriptBox)
    {
        this.BackColor = backColor;
        this.MainColor = mainColor;
        this.NewBlockTree = true;
    }

    public string BackColor { get; }
    public string MainColor { get; }

    public override string GetLuaScriptBoxSnippet()
    {
        return string.Empty;
    }
}

internal class LuaFolderGroupSnippetNodeItem : LuaGroupSnippetNodeItem
{
    public LuaFolderGroupSnippetNodeItem(string name, string description) : base(name, description, SnippetScope.ScriptBox)
    {
    }

    /// <summary>
    /// ExtraName is set only by this overload; the two-argument constructor leaves it null.
    /// </summary>
    public LuaFolderGroupSnippetNodeItem(string name, string extraName, string description) : base(name, description, SnippetScope.ScriptBox)
    {
        this.ExtraName = extraName;
    }

    public string ExtraName { get; }
}

internal class LuaMainGroupSnippetNodeItem : LuaGroupSnippetNodeItem
{
    public LuaMainGroupSnippetNodeItem(string name) : this(name, name)
    {
    }

    public LuaMainGroupSnippetNodeItem(string name, string description) : base(name, description, String.Empty, SnippetScope.ScriptBox)
    {
    }

    public LuaMainGroupSnippetNodeItem(string name, string description, SnippetScope scope) : base(name, description, String.Empty, scope)
    {
    }

    /// <summary>
    /// Here the third string becomes the plain Snippet, whereas the three-string
    /// LuaGroupSnippetNodeItem constructor treats it as SnippetBeforeCaret.
    /// </summary>
    public LuaMainGroupSnippetNodeItem(string name, string description, string snippet) : base(name, description, snippet, SnippetScope.ScriptBox)
    {
    }

    public LuaMainGroupSnippetNodeItem(string name, string description, string snippet, SnippetScope scope) : base(name, description, snippet, scope)
    {
    }
}

/// <summary>
/// Group nodes that can carry either a plain Snippet or a caret pair with an optional example; the
/// overloads that take no caret text leave SnippetBeforeCaret null.
/// </summary>
internal class LuaGroupSnippetNodeItem : GroupSnippetNodeItem
{
    public LuaGroupSnippetNodeItem(string name) : this(name, name, String.Empty, SnippetScope.Both)
    {
    }

    public LuaGroupSnippetNodeItem(string name, string description) : base(name, description, String.Empty, SnippetScope.Both)
    {
    }

    public LuaGroupSnippetNodeItem(string name, string description, SnippetScope scope) : base(name, description, String.Empty, scope)
    {
    }

    public LuaGroupSnippetNodeItem(string name, string description, string snippet, SnippetScope scope) : base(name, description, snippet, scope)
    {
    }

    /// <summary>
    /// Chains to the five-argument overload with an empty example and scope Both, so
    /// SnippetAfterCaret stays null.
    /// </summary>
    public LuaGroupSnippetNodeItem(string name, string description, string snippetBeforeCaret) : this(name, description, snippetBeforeCaret, String.Empty, SnippetScope.Both)
    {
    }

    public LuaGroupSnippetNodeItem(string name, string description, string snippetBeforeCaret, string example, SnippetScope scope) : base(name, description, String.Empty, scope)
    {
        this.SnippetBeforeCaret = snippetBeforeCaret;
        this.Example = example;
    }

    /// <summary>
    /// Chains to the full overload with an empty example, so the snippet is the two caret halves
    /// joined.
    /// </summary>
    public LuaGroupSnippetNodeItem(string name, string description, string snippetBeforeCaret, string snippetAfterCaret) : this(name, description, snippetBeforeCaret, snippetAfterCaret, String.Empty, SnippetScope.Both)
    {
    }

    public LuaGroupSnippetNodeItem(string name, string description, string snippetBeforeCaret, string snippetAfterCaret, string example) : this(name, description, snippetBeforeCaret, snippetAfterCaret, example, SnippetScope.Both)
    {
    }

    public LuaGroupSnippetNodeItem(string name, string description, string snippetBeforeCaret, string snippetAfterCaret, string example, SnippetScope scope) : base(name, description, String.Empty, scope)
    {
        this.SnippetBeforeCaret = snippetBeforeCaret;
        this.SnippetAfterCaret = snippetAfterCaret;
        this.Example = example;
    }

    public string SnippetBeforeCaret { get; set; }

    public string SnippetAfterCaret { get; set; }

    public string Example { get; set; }

    protected override object? GetIconSourceUri()
    {
        string? customIconUrl = this.IconName;

        if (customIconUrl.IsNotNullOrEmpty() && customIconUrl.StartsWith("/"))
        {
            return customIconUrl;
        }

        return base.GetIconSourceUri();
    }

    /// <summary>
    /// Without SnippetBeforeCaret the plain Snippet from the base class is used; with it, a
    /// non-empty Example wins over the joined caret halves.
    /// </summary>
    public override string GetLuaScriptBoxSnippet()
    {
        if (this.SnippetBeforeCaret.IsNullOrEmpty())
        {
            return base.GetLuaScriptBoxSnippet();
        }

        StringBuilder builder = new StringBuilder();

        if (string.IsNullOrEmpty(this.Example))
        {
            builder.Append(this.SnippetBeforeCaret);
            builder.Append(this.SnippetAfterCaret);
        }
        else
        {
            builder.Append(this.Example);
        }

        return builder.ToString();
    }
}

internal class CustomFunctionSnippetNodeItem : MethodSnippetNodeItem
{
    /// <summary>
    /// The four positional strings plus named scope and returnType match the overload without
    /// snippetAfterCaret, which C# prefers because it needs no defaulted parameter;
    /// functionWithParameters therefore becomes Example and, when non-empty, is the whole snippet,
    /// otherwise functionName alone is returned.
    /// </summary>
    public CustomFunctionSnippetNodeItem(string name, string description, string functionName, string functionWithParameters, ReturnType returnType = ReturnType.Void) : base(name, description, functionName, functionWithParameters, scope: SnippetScope.Both, returnType: returnType)
    {
    }
}

internal class BlockSnippetNodeItem : SnippetNodeItem
{
    public BlockSnippetNodeItem(string name) : this(name, name)
    {
    }

    public BlockSnippetNodeItem(string name, string description) : base(name, description, SnippetScope.ScriptBox)
    {
    }

    /// <summary>
    /// Block nodes insert nothing into the script box; they are used through their block
    /// information.
    /// </summary>
    public override string GetLuaScriptBoxSnippet()
    {
        return string.Empty;
    }

    /// <summary>
    /// A plain settable property, unrelated to the abstract DataType of
    /// ReturningTypeSnippetNodeItem because this class does not derive from it.
    /// </summary>
    public Type DataType { get; set; }
}

internal class BlockLocalVariableGroupSnippetNodeItem : BlockGroupSnippetNodeItem
{
    /// <summary>
    /// Adds no members; it only passes name and description to its base.
    /// </summary>
    public BlockLocalVariableGroupSnippetNodeItem(string name, string description) : base(name, description)
    {
    }
}

internal class BlockLocalVariableSnippetNodeItem : BlockGroupSnippetNodeItem
{
    public BlockLocalVariableSnippetNodeItem(string name, string description) : base(name, description)
    {
    }
}

internal class BlockMainLocalVariableGroupSnippetNodeItem : BlockMainGroupSnippetNodeItem
{
    /// <summary>
    /// Reuses the name as description and passes the colors through unchanged.
    /// </summary>
    public BlockMainLocalVariableGroupSnippetNodeItem(string name, string backColor, string mainColor) : base(name, name, backColor, mainColor)
    {
    }

    public BlockMainLocalVariableGroupSnippetNodeItem(string name, string description, string backColor, string mainColor) : base(name, description, backColor, mainColor)
    {
    }
}

internal class BlockSavedBlockSnippetNodeItem : BlockGroupSnippetNodeItem
{
    /// <summary>
    /// Uses the name as description as well.
    /// </summary>
    public BlockSavedBlockSnippetNodeItem(string name) : base(name, name)
    {
    }
}
