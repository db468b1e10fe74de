/*
 * Holds a component definition's id, name, color, master instance id and package-explorer entry,
 * each set through SetProperty. The constructor gives every new instance a fresh id and a default
 * name, color and entry, then calls SetUnchanged. Cloning runs in two steps: CloneOverride makes a
 * blank instance and CloneProperties copies values onto it. Validate adds an error for a blank id
 * or name after the base checks.
 */
using System;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.DataModels
{
    public class ComponentDefinitionInfo : InfoObject
    {
        private string _componentId;
        private string _name;
        private string _iconName;
        private string _color;
        private string _masterInstanceId;
        private PackageExplorerItemInfo _packageExplorerItemInfo;

        public string ComponentId
        {
            get
            {
                return _componentId;
            }

            set
            {
                SetProperty(value, ref _componentId);
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }

            set
            {
                SetProperty(value, ref _name);
            }
        }

        public string Color
        {
            get
            {
                return _color;
            }

            set
            {
                SetProperty(value, ref _color);
            }
        }

        public string MasterInstanceId
        {
            get
            {
                return _masterInstanceId;
            }

            set
            {
                SetProperty(value, ref _masterInstanceId);
            }
        }

        public PackageExplorerItemInfo PackageExplorerItemInfo
        {
            get
            {
                return _packageExplorerItemInfo;
            }

            set
            {
                SetProperty(value, ref _packageExplorerItemInfo);
            }
        }
        
        public ComponentDefinitionInfo()
        {
            // The "N" format writes the GUID as 32 hex digits without hyphens.
            ComponentId = Guid.NewGuid().ToString("N");

            Name = "Component";
            Color = "#FF2196F3";
            PackageExplorerItemInfo = new PackageExplorerItemInfo();
            SetUnchanged();
        }
        protected override object CloneOverride()
        {
            // The blank instance gets its own new ComponentId from the constructor, but
            // CloneProperties overwrites it, so a finished clone carries the source's id.
            return new ComponentDefinitionInfo();
        }

        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<ComponentDefinitionInfo>(c =>
            {
                c.ComponentId = ComponentId;
                c.Name = Name;
                c.Color = Color;
                c.MasterInstanceId = MasterInstanceId;
                // A null entry stays null; otherwise the clone receives the result of Clone() cast
                // with as, so a result of any other type also becomes null.
                c.PackageExplorerItemInfo = this.PackageExplorerItemInfo?.Clone() as PackageExplorerItemInfo;
            }));
        }
        public override void Validate(ValidationResultCollection messages)
        {
            base.Validate(messages);

            // Both checks always run, so an instance with a blank id and a blank name collects two
            // errors.
            if (ComponentId.IsNullOrWhiteSpace()) messages.AddError("ComponentDefinitionInfo: ComponentId is not valid.");
            if (Name.IsNullOrWhiteSpace()) messages.AddError("ComponentDefinitionInfo: Name is not defined.");
        }
    }
}
