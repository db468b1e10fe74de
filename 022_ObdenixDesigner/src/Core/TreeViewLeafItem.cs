/*
 * Describes a leaf entry of the designer tree, adding a leaf type and a tooltip to
 * TreeViewBaseItem. When no IconSource is set, the icon comes from IconName if one is given.
 * Otherwise the leaf type decides: fixed resource keys for the script kinds, a lookup by event
 * name for global events, and a lookup by file type for resources.
 */
using System;
using System.Diagnostics;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Core
{
    [DebuggerDisplay("{Name}")]
    public class TreeViewLeafItem : TreeViewBaseItem
    {
        public TreeViewLeafItemTypes Type { get; set; }

        public string ToolTip { get; set; }

        /// <summary>
        /// Leaves built through this constructor have null Data.
        /// </summary>
        public TreeViewLeafItem(string name, TreeViewLeafItemTypes type)
            : this(name, type, null)
        { }

        public TreeViewLeafItem(string name, TreeViewLeafItemTypes type, string data)
            : base(name, data)
        {
            Type = type;
        }

        protected override object GetIconSourceUri()
        {
            // This default key applies to every leaf type without a branch below.
            string iconSource = "pb_icon_file";
            if (!this.IconName.IsNullOrEmpty())
            {
                // With the "#:" prefix, the text after it goes to ImageHelper.LoadFromString. If
                // loading throws, or IconName is exactly "#:", the name is used as a component
                // path below instead.
                if (this.IconName.Length > 2 && this.IconName.StartsWith("#:"))
                {
                    try
                    {
                        return ImageHelper.LoadFromString(this.IconName.Substring(2));
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                }
                // The replace collapses a doubled slash when IconName itself begins with "/", e.g.
                // "/Images/a.png" becomes "/Obdenix.Designer;component/Images/a.png".
                iconSource = ("/Obdenix.Designer;component/" + this.IconName).Replace("//", "/");
            }
            else if (Type == TreeViewLeafItemTypes.TimerScript)
            {
                iconSource = "pb_icon_timer";
            }
            else if (Type == TreeViewLeafItemTypes.FunctionScript)
            {
                iconSource = "pb_icon_function";
            }
            else if (Type == TreeViewLeafItemTypes.GlobalEventScript)
            {
                // For global events the icon depends on the event's Name, not only on the leaf
                // type.
                iconSource = GlobalEventScriptInfo.GetIconOfGlobalEvent(Name);
            }
            else if (Type == TreeViewLeafItemTypes.ActivationScript)
            {
                iconSource = "pb_icon_play";
            }
            else if (Type == TreeViewLeafItemTypes.RefreshedScript)
            {
                iconSource = "pb_icon_synchronize";
            }
            else if (Type == TreeViewLeafItemTypes.ControlScript)
            {
                iconSource = "pb_icon_finger";
            }
            else if (Type == TreeViewLeafItemTypes.Resource)
            {
                // Underscores in Name are replaced with dots before the resource type is detected;
                // for example, "logo_png" is looked up as "logo.png".
                iconSource = FileHelper.GetIconFromResourceInfoTypes(
                    FileHelper.GetResourceType(Name.Replace('_', '.')));
            }
            return iconSource;
        }
    }
}
