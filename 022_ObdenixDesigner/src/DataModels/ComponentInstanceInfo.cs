using Obdenix.Designer.Core;
using Obdenix.Designer.Properties;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// Component instance - links layout instance to template component
    /// </summary>
    public class ComponentInstanceInfo : InfoObject
    {
        private string _instanceId;
        private string _componentId;
        private int _screenGroupId;
        private int _screenIndex;
        private Dictionary<string, string> _controlIdMap;
        private Dictionary<int, int> _groupIdMap;
        private HashSet<string> _overriddenProperties;
        private bool _hasZOrderOverride;
        private List<string> _removedMasterControlIds;

        /// <summary>
        /// Unique instance ID - generated when the instance is created
        /// </summary>
        public string InstanceId
        {
            get { return _instanceId; }
            set { SetProperty(value, ref _instanceId, "InstanceId"); }
        }

        /// <summary>
        /// Reference to source Component
        /// </summary>
        public string ComponentId
        {
            get { return _componentId; }
            set { SetProperty(value, ref _componentId, "ComponentId"); }
        }

        /// <summary>
        /// Group ID that this component instance's group will be assigned
        /// </summary>
        public int ScreenGroupId
        {
            get { return _screenGroupId; }
            set { SetProperty(value, ref _screenGroupId, "ScreenGroupId"); }
        }

        /// <summary>
        /// Z-order index of this instance's group
        /// </summary>
        public int ScreenIndex
        {
            get { return _screenIndex; }
            set { SetProperty(value, ref _screenIndex, "ScreenIndex"); }
        }

        /// <summary>
        /// Maps original component control IDs to new instance control IDs
        /// OriginalControlId -> InstanceControlId
        /// </summary>
        public Dictionary<string, string> ControlIdMap
        {
            get { return _controlIdMap; }
            set { SetProperty(value, ref _controlIdMap, "ControlIdMap"); }
        }

        /// <summary>
        /// Maps original component group IDs to new instance group IDs
        /// OriginalGroupId -> InstanceGroupId
        /// </summary>
        public Dictionary<int, int> GroupIdMap
        {
            get { return _groupIdMap; }
            set { SetProperty(value, ref _groupIdMap, "GroupIdMap"); }
        }

        /// <summary>
        /// Instance properties that user explicitly changed (won't inherit from component)
        /// </summary>
        public HashSet<string> OverriddenProperties
        {
            get { return _overriddenProperties; }
            set { SetProperty(value, ref _overriddenProperties, "OverriddenProperties"); }
        }

        /// <summary>
        /// True if user has explicitly changed the instance's Z-order
        /// </summary>
        public bool HasZOrderOverride
        {
            get { return _hasZOrderOverride; }
            set { SetProperty(value, ref _hasZOrderOverride, "HasZOrderOverride"); }
        }

        /// <summary>
        /// Control IDs from the master component that were explicitly removed from this instance
        /// </summary>
        public List<string> RemovedMasterControlIds
        {
            get { return _removedMasterControlIds; }
            set { SetProperty(value, ref _removedMasterControlIds, "RemovedMasterControlIds"); }
        }

        public ComponentInstanceInfo()
        {
            // A fresh 32-character hex ID is assigned here, but clones overwrite it with the
            // source's ID, so a copy keeps the same InstanceId.
            InstanceId = Guid.NewGuid().ToString("N");
            ControlIdMap = new Dictionary<string, string>();
            GroupIdMap = new Dictionary<int, int>();
            OverriddenProperties = new HashSet<string>();
            RemovedMasterControlIds = new List<string>();
            // The setters above each marked the object as changed; resetting here makes a newly
            // built instance start out unchanged.
            SetUnchanged();
        }

        protected override object CloneOverride()
        {
            return new ComponentInstanceInfo();
        }

        protected override object CloneProperties(object clone)
        {
            // Only the parameterless constructor created the clone, so every field it set,
            // including the new InstanceId, is replaced here with the source's values.
            return base.CloneProperties(clone.As<ComponentInstanceInfo>(c =>
            {
                c.InstanceId = InstanceId;
                c.ComponentId = ComponentId;
                c.ScreenGroupId = ScreenGroupId;
                c.ScreenIndex = ScreenIndex;
                // The collections are copied rather than shared, so editing a clone's maps or sets
                // leaves the source untouched. The string and int entries need no deeper copy.
                c.ControlIdMap = new Dictionary<string, string>(ControlIdMap);
                c.GroupIdMap = new Dictionary<int, int>(GroupIdMap);
                c.OverriddenProperties = new HashSet<string>(OverriddenProperties);
                c.HasZOrderOverride = HasZOrderOverride;
                c.RemovedMasterControlIds = new List<string>(RemovedMasterControlIds);
            }));
        }

        public override void Validate(ValidationResultCollection messages)
        {
            base.Validate(messages);

            // With the constructor's value this check can only fail when InstanceId was set to
            // null or blank afterwards, for example by deserialization.
            if (InstanceId.IsNullOrWhiteSpace())
                messages.AddError("ComponentInstanceInfo: InstanceId is not valid.");

            if (ComponentId.IsNullOrWhiteSpace())
                messages.AddError("ComponentInstanceInfo: ComponentId is not defined.");
        }
    }

    public class ComponentInstanceInfoCollection : InfoObjectCollection<ComponentInstanceInfo>
    {
        public ComponentInstanceInfo GetByInstanceId(string instanceId)
        {
            // Returns null when no instance has the ID. Equality is ordinal and case-sensitive.
            return this.FirstOrDefault(c => c.InstanceId == instanceId);
        }

        public IEnumerable<ComponentInstanceInfo> GetByComponentId(string componentId)
        {
            // Returns a lazily evaluated sequence that reflects the collection at the time it is
            // enumerated, and is empty when nothing matches.
            return this.Where(c => c.ComponentId == componentId);
        }

        public ComponentInstanceInfo GetByGroupId(int groupId)
        {
            // Returns the first match only. Nothing here stops two instances from sharing a
            // ScreenGroupId.
            return this.FirstOrDefault(c => c.ScreenGroupId == groupId);
        }

        protected override object CloneOverride()
        {
            var ret = new ComponentInstanceInfoCollection();
            foreach (var o in this)
            {
                // Each item is cloned, so the new collection shares no instances with this one.
                // Add also resets each clone's change flag through InsertItem.
                ret.Add(o.Clone() as ComponentInstanceInfo);
            }
            return ret;
        }
    }
}
