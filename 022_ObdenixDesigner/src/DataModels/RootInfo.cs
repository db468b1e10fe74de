using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Xml;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// The base class for the page ans screen info classes
    /// </summary>
    [CategoryOrder("Gen", 0)]
    [CategoryOrder("Dat", 1)]
    [CategoryOrder("App", 2)]
    [CategoryOrder("Log", 3)]
    [CategoryOrder("Adv", 4)]
    [CategoryOrder("Lay", 5)]
    public abstract class RootInfo : DesignPropertyInfo
    {
        string _background;

        /// <summary>
        /// Background is stored as a nullable color string; null means no background color is set.
        /// </summary>
        [Display(Name = "_General_Background", GroupName = "_General_Appearance", Order = 15, ResourceType = typeof(Resources)), Category("App")]
        [Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]
        [ConditionalFormattingProperty(typeof(ConditionGradientColorEditor)), ProjectColor]
        public string Background
        {
            get { return _background; }
            set { SetProperty(value, ref _background, nameof(Background)); }
        }


        ResourceInfo _backgroundImageResource;
        [Display(Name = "RootInfo_BackgroundImage", GroupName = "_General_Appearance", Order = 16, ResourceType = typeof(Resources)), Category("App")]
        [Editor(typeof(ResourcePropertyEditor), typeof(ResourcePropertyEditor))]
        [ConditionalFormattingProperty(typeof(ConditionResourcePropertyEditor), "ResourceID")]
        public ResourceInfo BackgroundImageResource
        {
            get { return _backgroundImageResource; }
            set { SetProperty(value, ref _backgroundImageResource, nameof(BackgroundImageResource), true); }
        }

        [Newtonsoft.Json.JsonIgnore]
        public string BackgroundImage { get => BackgroundImageResource?.Path; set { if (BackgroundImageResource != null) BackgroundImageResource.Path = value; } }

        double _backgroundImageOpacity;

        [Display(Name = "RootInfo_BackgroundImageOpacity", GroupName = "_General_Appearance", Order = 17, ResourceType = typeof(Resources)), Category("App")]
        [ConditionalFormattingProperty(typeof(PercentIntegerUpDownEditor))]
        public double BackgroundImageOpacity
        {
            // Opacity is stored as a fraction, e.g. 1 for fully opaque and 0.5 for half, and
            // edited as a percent.
            get { return _backgroundImageOpacity; }
            set { SetProperty(value, ref _backgroundImageOpacity, nameof(BackgroundImageOpacity)); }
        }

        BackgroundImageStretches _backgroundImageStretch;
        [Display(Name = "RootInfo_BackgroundImageStretch", GroupName = "_General_Appearance", Order = 18, ResourceType = typeof(Resources)), Category("App")]
        [ItemsSource(typeof(ControlInfoEnumItemsSource<BackgroundImageStretches>))]
        public BackgroundImageStretches BackgroundImageStretch
        {
            get { return _backgroundImageStretch; }
            set { SetProperty(value, ref _backgroundImageStretch, nameof(BackgroundImageStretch)); }
        }

        ControlInfoCollection _controls;
        public ControlInfoCollection Controls
        {
            get { return _controls; }
            set { SetProperty(value, ref _controls, nameof(Controls), true); }
        }

        ControlGroupInfoCollection _groups;
        public ControlGroupInfoCollection Groups
        {
            get { return _groups; }
            set { SetProperty(value, ref _groups, nameof(Groups), true); }
        }

        /// <summary>
        /// Builds the tree of the groups and controls (root = group 0): each control under its
        /// group, each group under its parent group, at the place of its first control in surface
        /// order; groups without controls come last in their parent.
        /// </summary>
        public HierarchyGroupItem CreateGroupControlHierarchy()
        {
            var root = new HierarchyGroupItem { ID = 0 };
            var items = new Dictionary<int, HierarchyGroupItem> { [0] = root };

            HierarchyGroupItem GetItem(int groupId)
            {
                if (items.TryGetValue(groupId, out var item))
                {
                    return item;
                }

                var group = Groups?.Get(groupId);
                if (group == null)
                {
                    return root;
                }

                item = new HierarchyGroupItem { ID = groupId, Object = group };
                items[groupId] = item;
                item.Parent = group.ParentID == groupId ? root : GetItem(group.ParentID);
                item.Parent.Children.Add(item);
                return item;
            }

            foreach (var control in Controls ?? new ControlInfoCollection())
            {
                var parent = GetItem(control.GroupNumber);
                parent.Children.Add(new HierarchyControlItem { Object = control, Parent = parent });
            }

            if (Groups != null)
            {
                Groups.RunOnEach((level, group) => GetItem(group.ID));
            }

            return root;
        }

        /// <summary>
        /// Writes all properties in the pages xml file when saving.
        /// </summary>
        /// <param name="writer"></param>
        public abstract void ToXml(XmlTextWriter writer);

        /// <summary>
        /// Initializes default values.
        /// </summary>
        public RootInfo()
            : base()
        {
            // Defaults: fully opaque, stretched to fill, and empty control and group collections
            // so members can iterate without null checks.
            this.BackgroundImageOpacity = 1;
            this.BackgroundImageStretch = BackgroundImageStretches.Fill;
            this.Controls = new ControlInfoCollection() { };
            this.Groups = new ControlGroupInfoCollection() { };
            // reset changed state to avoid saving pages when nothing is changed
            SetUnchanged();
        }

        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<RootInfo>(c =>
            {
                c.Background = this.Background;
                // The resource reference is shared with the clone, not copied, so both refer to
                // the same resource object.
                c.BackgroundImageResource = this.BackgroundImageResource;
                c.BackgroundImageOpacity = this.BackgroundImageOpacity;
                c.BackgroundImageStretch = this.BackgroundImageStretch;
                // Controls are assumed non-null here, while Groups may be null and then stays null
                // on the clone.
                c.Controls = this.Controls.Clone() as ControlInfoCollection;
                c.Groups = this.Groups?.Clone() as ControlGroupInfoCollection;
            }));
        }

        /// <summary>
        /// Validates all controls in this page
        /// </summary>
        /// <param name="messages"></param>
        public override void Validate(ValidationResultCollection messages)
        {
            base.Validate(messages);
            Controls.Validate(messages);
        }

        /// <summary>
        /// Checks it the data element is used at least once in one of the controls of this page
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public virtual bool IsDataElementUsed(DataElementInfo element)
        {
            // A null element always gives false.
            bool used = false;
            if (element != null)
            {
                bool isScreen = this is ScreenInfo;
                // The map is optional. Its presence means a screen's own collection does not hold
                // every control that reaches it.
                var map = ObjectContext.Get<Dictionary<ScreenInfo, List<ControlInfo>>>(ObjectContextID.ScreenToControlsMap, null);

                // For a page, the loop stops at the first hit. For a screen with a map, it keeps
                // scanning all controls after a hit; the result is still true once any control
                // matches.
                foreach (var ctrl in Controls)
                {
                    if (ctrl.IsDataElementUsed(element))
                    {
                        used = true;
                        if (isScreen)
                        {
                            // if checking a screen make sure to test the complete package since the 
                            // data element may be as well used in a screen masked by a page.
                            if (map == null) // if there is no map the page's collection contains all controls.
                                break;
                        }
                        else
                        {
                            break;
                        }
                    }
                }
            }
            return used;
        }

        /// <summary>
        /// Checks if a given resource is used at leas once within the controls of this page.
        /// </summary>
        /// <param name="resource"></param>
        /// <returns></returns>
        public virtual bool IsResourceElementUsed(ResourceInfo resource)
        {
            // A null resource always gives false.
            bool used = false;
            if (resource != null)
            {
                bool isScreen = this is ScreenInfo;
                var map = ObjectContext.Get<Dictionary<ScreenInfo, List<ControlInfo>>>(ObjectContextID.ScreenToControlsMap, null);

                foreach (var ctrl in Controls)
                {
                    if (ctrl.IsResourceElementUsed(resource))
                    {
                        used = true;
                        if (isScreen)
                        {
                            // if checking a screen make sure to test the complete package since the 
                            // resource may be as well used in a screen masked by a page.
                            if (map == null) // if there is no map the page's collection contains all controls.
                                break;
                        }
                        else
                        {
                            break;
                        }
                    }
                }
            }
            return used;
        }


        /// <summary>
        /// Checks if a style is used within the controls of this page.
        /// </summary>
        /// <param name="style"></param>
        /// <returns></returns>
        public virtual bool IsStyleElementUsed(StyleInfo style)
        {
            // Delegates entirely to the collection, with none of the screen-specific handling.
            return Controls.IsStyleElementUsed(style);
        }

        /// <summary>
        /// Updatesthe style references of all controls in this page.
        /// </summary>
        /// <param name="oldName"></param>
        /// <param name="newName"></param>
        public virtual void UpdateStyleReferences(string oldName, string newName)
        {
            Controls.UpdateStyleReferences(oldName, newName);
        }

        /// <summary>
        /// Updates data element references of all controls in this page.
        /// </summary>
        /// <param name="oldName"></param>
        /// <param name="newName"></param>
        public virtual void UpdateDataElementReferences(string oldName, string newName)
        {
            // Renames only inside this root's controls; other pages and screens need their own
            // call.
            Controls.UpdateDataElementReferences(oldName, newName);
        }

        /// <summary>
        /// Sizes down controls having higher bounds than the current screen.
        /// </summary>
        /// <param name="screenWidth"></param>
        /// <param name="screenHeight"></param>
        public virtual void AdjustBoundsToFitScreenSize(double screenWidth, double screenHeight)
        {
            // Each control clips its own bounds to the given screen size. Controls already inside
            // are expected to stay unchanged.
            foreach (var ctrl in this.Controls)
            {
                ctrl.AdjustBoundsToFitScreenSize(screenWidth, screenHeight);
            }
        }
    }
}
