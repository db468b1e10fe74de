/*
 * Holds the box properties for the properties tab along with a snapshot taken when they were
 * loaded. It reports whether the edited set differs from the snapshot by name or value. Replacing
 * BoxProperties raises PropertyChanged, and OldBoxProperties can be assigned only from within the
 * assembly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Newtonsoft.Json;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Views.Administration.ManageBoxViews;

namespace Obdenix.Designer.Views.ViewModels.ManageBox
{
    internal class PropertiesTabViewModel : ViewModelBase
    {

        private PropertyInfoCollection _boxProperties;

        public PropertyInfoCollection BoxProperties
        {
            get { return _boxProperties; }
            set { this._boxProperties = value; this.RaisePropertyChanged("BoxProperties"); }
        }


        public List<PropertyInfo> OldBoxProperties
        {
            get;
            internal set;
        }


        /// <summary>
        /// Treats both lists as unordered by sorting each by name, ignoring case, and then
        /// comparing them position by position. Old [b=1, A=2] and new [a=2, B=1] sort alike with
        /// equal values, so nothing has changed. Values also ignore case, so "On" versus "on" is
        /// equal. OldBoxProperties must be set once BoxProperties is, because its Count is read.
        /// </summary>
        internal bool HasChanges()
        {
            if (BoxProperties == null) { return false; }

            // Unequal counts return early, so the paired loop below always stays within both
            // lists.
            if (this.OldBoxProperties.Count != this.BoxProperties.Count)
            {
                return true;
            }

            var x = this.OldBoxProperties.OrderBy(a => a.Name, StringComparer.OrdinalIgnoreCase).ToList();
            var y = this.BoxProperties.OrderBy(a => a.Name, StringComparer.OrdinalIgnoreCase).ToList();

            for (int i = 0; i < x.Count; i++)
            {
                var pbLocal = x[i];
                var pbRemote = y[i];

                if (!string.Equals(pbLocal.Name, pbRemote.Name, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }

                if (!string.Equals(pbLocal.Value, pbRemote.Value, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }


            return false;
        }

    }
}
