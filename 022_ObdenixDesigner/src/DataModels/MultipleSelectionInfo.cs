/*
 * Design-time property set for a multiple selection that adds Fixed and Visibility flags to the
 * base grid properties. Each flag's editor is tied by name to a matching IsFixedLocked or
 * IsVisibilityLocked flag.
 */
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using Newtonsoft.Json;
using Obdenix.Designer.Controls;
using Obdenix.Localization;

namespace Obdenix.Designer.DataModels
{
    [LocalizedDisplayName("MultipleSelectionInfo_ClassName")]
    public class MultipleSelectionInfo : DesignPropertyInfo
    {

        private bool _fixed;
        private bool _visibility;


        /// <summary>
        /// The EditorParameter string must match the IsFixedLocked property name; Order 10 places
        /// this entry after Visibility (Order 9) in the same layout group.
        /// </summary>
        [Display(Name = "Controllnfo_Locked", GroupName = "_General_Layout", Order = 10, ResourceType = typeof(Resources))]
        [Category("Lay")]
        [Editor(typeof(GroupVisibilityPropertyEditor), typeof(GroupVisibilityPropertyEditor))]
        [Designer.Core.EditorParameter("IsFixedLocked")]
        public bool Fixed
        {
            get { return _fixed; }

            set { SetProperty(value, ref _fixed); }
        }


        [Display(Name = "LM_IsVisible", GroupName = "_General_Layout", Order = 9, ResourceType = typeof(Resources))]
        [Category("Lay")]
        [Editor(typeof(GroupVisibilityPropertyEditor), typeof(GroupVisibilityPropertyEditor))]
        [Designer.Core.EditorParameter("IsVisibilityLocked")]
        public bool Visibility
        {
            get { return _visibility; }

            set { SetProperty(value, ref _visibility); }
        }
        /// <summary>
        /// The lock flags are not serialized to JSON; the editors find them through the
        /// EditorParameter names on Fixed and Visibility.
        /// </summary>
        [JsonIgnore()]
        public bool IsFixedLocked { get; set; } = false;
        [JsonIgnore()]
        public bool IsVisibilityLocked { get; set; } = false;




        /// <summary>
        /// Takes the base grid list built with false and appends Fixed and then Visibility to its
        /// end.
        /// </summary>
        public override IList GetPropertiesForGridInMultipleSelection()
        {
            var list = base.GetPropertiesForGrid(false);
            list.Add(nameof(Fixed));
            list.Add(nameof(Visibility));
            return list;
        }

    }
}
