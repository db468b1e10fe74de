/*
 * Represents one entry of an OPC UA address-space browser tree, separate from the TreeViewBaseItem
 * hierarchy. Create builds an entry from a ReferenceDescription, asking the session's type tree
 * whether an object is a folder or a variable is a property in order to choose the icon and node
 * type. When the context allows selecting several items, Create enables only the entries that are
 * valid for the browse type. CreatePlaceholder makes a "Loading..." child, and
 * GetNameAsPathNotation rebuilds a slash-separated path from the parent chain. The flag setters
 * raise PropertyChanged only when the value actually changes.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Opc.Ua;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Core
{
    [DebuggerDisplay("{Name}")]
    public class TreeViewObjectNode : INotifyPropertyChanged
    {
        /// <summary>
        /// IconSource turns these names into PNG paths; several constants point to the same image.
        /// </summary>
        public const string IconDefault = "document_cup_16";
        public const string IconFolder = "pb_icon_folder";
        public const string IconObject = "document_empty_16";
        public const string IconVariable = "document_cup_16";
        public const string IconProperty = "document_cup_16";
        public const string IconPlaceholder = "pb_icon_file";

        private bool _isMarked;
        private bool _isSelected;
		/// <summary>
		/// Starts true here, and both constructors set it to true again.
		/// </summary>
		private bool _isEnabled = true;	
        private bool _isExpanded;

        public ObservableCollection<TreeViewObjectNode> Children { get; } = new ObservableCollection<TreeViewObjectNode>();
        public TreeViewObjectNode Parent { get; set; }

        public bool IsMarked
        {
            get => _isMarked;
            set
            {
                if (_isMarked != value)
                {
                    _isMarked = value;
                    OnPropertyChanged();
                }
            }
        }
        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    OnPropertyChanged();
                }
            }
        }
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged();
                }
            }
        }
        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                if (_isExpanded != value)
                {
                    _isExpanded = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Type and NodeObject are internal, so only this assembly can read or set them.
        /// </summary>
        internal TreeViewObjectNodeTypes Type { get; set; }

        public string Name { get; set; }
        public ReferenceDescription Reference { get; set; }
        internal OpcUANodeObject NodeObject { get; set; }

        public string Icon { get; protected set; }

        /// <summary>
        /// For example, Icon "pb_icon_folder" resolves to
        /// "/Obdenix.Designer;component/Resources/Images/pb_icon_folder.png".
        /// </summary>
        public string IconSource => "/Obdenix.Designer;component/Resources/Images/" + this.Icon + ".png";

        internal TreeViewObjectNode(TreeViewObjectNode parent, string name, TreeViewObjectNodeTypes type)
        {
            Parent = parent;
            Name = name;
            Type = type;
            Icon = IconDefault;
            _isEnabled = true;
        }
        /// <summary>
        /// The reference goes through GetOrThrowIfNull before it is stored, and Name is taken from
        /// it through GetName.
        /// </summary>
        internal TreeViewObjectNode(TreeViewObjectNode parent, ReferenceDescription reference, string icon, TreeViewObjectNodeTypes type)
        {
            Parent = parent;
            Reference = reference.GetOrThrowIfNull(nameof(reference));
            Icon = icon;
            Type = type;
            Name = reference.GetName();
            _isEnabled = true;            
        }

        public string GetNameAsPathNotation()
        {
            // Walks up from this node, pushing each Name while the node has both a Parent and a
            // Reference, so popping yields the root-side names first; the topmost node, which has
            // no Parent, is left out. For example, a node "Temp" under "Boiler" under the root
            // gives "Boiler/Temp".
            Stack<string> path = new Stack<string>();
            if (this.Reference != null)
            {
                TreeViewObjectNode f = this;
                while (f.Parent != null && f.Reference != null)
                {
                    path.Push(f.Name);
                    f = f.Parent;
                }
            }
            // A node without a Reference, or with no Parent, falls back to its Name, or to
            // "Unknown" when Name is null.
            if (path.Count == 0)
            {
                return this.Name ?? "Unknown";
            }
            return string.Join("/", path.ToArray());
        }

        public static TreeViewObjectNode Create(TreeViewObjectNode parent, ReferenceDescription reference, OpcUaContext context)
        {
            INode dataTypeNode = context.Session.NodeCache.Find(reference.TypeDefinition);
            string icon = IconDefault;
            TreeViewObjectNodeTypes type = TreeViewObjectNodeTypes.Default;
            // Objects whose type definition derives from FolderType become folders and other
            // objects become plain objects. Variables of PropertyType become properties and other
            // variables become variables, both with the variable icon. Every other node class
            // keeps the default icon and type.
            switch (reference.NodeClass)
            {
                case NodeClass.Object:
                    if (context.Session.TypeTree.IsTypeOf(reference.TypeDefinition, ObjectTypeIds.FolderType))
                    {
                        icon = TreeViewObjectNode.IconFolder;
                        type = TreeViewObjectNodeTypes.Folder;
                    }
                    else
                    {
                        icon = TreeViewObjectNode.IconObject;
                        type = TreeViewObjectNodeTypes.Object;
                    }
                    break;
                case NodeClass.Variable:
                    if (context.Session.TypeTree.IsTypeOf(reference.TypeDefinition, VariableTypeIds.PropertyType))
                    {
                        icon = TreeViewObjectNode.IconVariable;
                        type = TreeViewObjectNodeTypes.Property;
                    }
                    else
                    {
                        icon = TreeViewObjectNode.IconVariable;
                        type = TreeViewObjectNodeTypes.Variable;
                    }
                    break;
                default:
                    break;
            }
            var item = new TreeViewObjectNode(parent, reference, icon, type);
            // In multi-select mode, entries that OpcUaHelper rejects for the current browse type
            // are disabled; otherwise every created entry stays enabled.
            if (context.MultipleActivated)
            {
                item.IsEnabled = OpcUaHelper.IsItemValidForBrowseType(context.BrowseType, reference, context);
            }
            return item;
        }

        /// <summary>
        /// The placeholder has no Reference, so its path notation is just its Name.
        /// </summary>
        public static TreeViewObjectNode CreatePlaceholder(TreeViewObjectNode parent)
        {
            return new TreeViewObjectNode(parent, "Loading...", TreeViewObjectNodeTypes.Placeholder);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the setters call this without
        /// arguments.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
