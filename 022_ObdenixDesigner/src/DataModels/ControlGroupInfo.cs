/*
 * Describes one node in a tree of control groups: its ID, parent ID, name, flags, nested child
 * groups, conditional-formatting text and an optional link to a component instance. Every property
 * is stored through the InfoObject SetProperty helpers, so each assignment raises a change
 * notification and sets HasChanges. Clone makes a new instance with its own copies of the child
 * groups and the explorer item. Validate reports a zero ID or a blank name.
 */
using System.Diagnostics;
using Newtonsoft.Json;
using Obdenix.Designer.Core;
using Obdenix.Designer.Extensions;
using Obdenix.Designer.Properties;

#nullable enable

namespace Obdenix.Designer.DataModels
{
    [DebuggerDisplay("{Name} ({ID}, {ParentID}})")]
    public class ControlGroupInfo : InfoObject
    {
        private int _id;
        private int _parentID;
        private string _name = null!;
        private bool _fixed;
        private bool _visibility;
        private ControlGroupInfoCollection _groups = null!;
        private PackageExplorerItemInfo? _packageExplorerItemInfo;
        private string? _conditionalFormatting;
        private string? _componentInstanceId;

        public int ID
        {
            get => _id;
            set => SetProperty(value, ref _id, nameof(ID));
        }

        public int ParentID
        {
            get => _parentID;
            set => SetProperty(value, ref _parentID, nameof(ParentID));
        }

        public string Name
        {
            get => _name;
            set => SetProperty(value, ref _name, nameof(Name));
        }

        public bool Fixed
        {
            get => _fixed;
            set => SetProperty(value, ref _fixed, nameof(Fixed));
        }

        public bool Visibility
        {
            get => _visibility;
            set => SetProperty(value, ref _visibility, nameof(Visibility));
        }

        /// <summary>
        /// This property is left out of JSON. The getter always returns true and the setter
        /// discards the value, so assigning it changes no state, Visibility included.
        /// </summary>
        [JsonIgnore]
        [ConditionalFormattingProperty]
        public bool IsVisible
        {
            get => true;
            set { }
        }

        public ControlGroupInfoCollection Groups
        {
            get => _groups;
            // The true argument subscribes this group to the collection's HasChanges
            // notifications. An insert, a removal or a nested edit in Groups therefore sets this
            // group's HasChanges too.
            set => SetProperty(value, ref _groups, nameof(Groups), true);
        }

        public PackageExplorerItemInfo? PackageExplorerItemInfo
        {
            get => _packageExplorerItemInfo;
            set => SetProperty(value, ref _packageExplorerItemInfo, nameof(PackageExplorerItemInfo));
        }

        public string? ConditionalFormatting
        {
            get => _conditionalFormatting;
            // A null assignment is stored as an empty string. The value can only be null before it
            // is first set, because the constructor never assigns it.
            set => SetProperty(value ?? string.Empty, ref _conditionalFormatting, nameof(ConditionalFormatting));
        }

        /// <summary>
        /// Null values are left out of the JSON, so a group with no component instance link is
        /// written without this key.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string? ComponentInstanceId
        {
            get => _componentInstanceId;
            set => SetProperty(value, ref _componentInstanceId, nameof(ComponentInstanceId));
        }

        /// <summary>
        /// These setter calls raise change notifications, so a new group reports HasChanges as true
        /// until SetUnchanged runs. InfoObjectCollection calls SetUnchanged when the group is
        /// inserted.
        /// </summary>
        public ControlGroupInfo()
        {
            Name = "Group";
            Visibility = true;
            Groups = new ControlGroupInfoCollection();
            PackageExplorerItemInfo = new PackageExplorerItemInfo();
        }

        protected override object CloneOverride()
        {
            return new ControlGroupInfo();
        }

        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<ControlGroupInfo>(c =>
            {
                // The clone keeps the source's ID and ParentID. These setters flag the clone as
                // changed, but base.CloneProperties then overwrites that flag with the source's
                // own flag.
                c.ID = ID;
                c.ParentID = ParentID;
                c.Name = Name;
                c.Fixed = Fixed;
                c.Visibility = Visibility;                
                c.PackageExplorerItemInfo = PackageExplorerItemInfo?.Clone() as PackageExplorerItemInfo;
                c.Groups = Groups?.Clone() as ControlGroupInfoCollection;
                c.ConditionalFormatting = ConditionalFormatting;
                c.ComponentInstanceId = ComponentInstanceId;
            }));
        }

        public override void Validate(ValidationResultCollection messages)
        {
            base.Validate(messages);
            if (ID == 0)
            {
                messages.AddError(ResourcesHelper.GetValue("ControlGroupInfo_IDNotValid"));
            }

            if (Name.IsNullOrWhiteSpace())
            {
                messages.AddError(ResourcesHelper.GetValue("ControlGroupInfo_NameNotDefined"));
            }
        }
    }
}
