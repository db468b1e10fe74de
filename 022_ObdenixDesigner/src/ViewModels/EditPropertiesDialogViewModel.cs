/*
 * Holds an editable clone of a property collection for a dialog, with replace-at-index and
 * delete-at-index helpers that quietly ignore a null property or an out-of-range delete index.
 */
using System;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.ViewModels
{
    internal class EditPropertiesDialogViewModel : ViewModelBase
    {
        #region Constructors

        /// <summary>
        /// Chains to the main constructor with null, which yields an empty collection.
        /// </summary>
        public EditPropertiesDialogViewModel()
            : this(null)
        {
        }

        /// <summary>
        /// Initialized a new instance of the EditPropertiesDialogViewModel class.
        /// </summary>
        public EditPropertiesDialogViewModel(PropertyInfoCollection properties)
        {
            // Cloning keeps edits off the caller's collection until the dialog result is taken
            // from Properties.
            Properties = properties?.Clone() as PropertyInfoCollection ?? new PropertyInfoCollection();
        }
        #endregion

        #region Properties

        public PropertyInfoCollection Properties { get; protected set; }
        #endregion

        #region Methods

        public void UpdateProperty(int index, PropertyInfo property)
        {
            if (property == null)
                return;

            Properties[index] = property;
        }

        public void DeleteProperty(int index)
        {
            if (index < 0 || index >= Properties.Count)
                return;

            Properties.RemoveAt(index);
        }
        #endregion
    }
}
