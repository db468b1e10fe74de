/*
 * Lets a dialog edit the properties of one custom list element against the list's definition. It
 * works on the collection returned by Clone of the element's properties, or on a new empty
 * collection when the element, its properties or the clone is missing.
 */
namespace Obdenix.Designer.ViewModels
{
    using Obdenix.Designer.Core;
    using Obdenix.Designer.DataModels;
    using Obdenix.ExtensionKit;

    /// <summary>
    /// A view model implementing the <see cref="EditCustomListDataPropertiesDialog"/> interface.
    /// </summary>
    internal class EditCustomListDataPropertiesDialogViewModel : ViewModelBase
    {
        #region Properties
        public CustomListDefinition CustomListDefinition { get; protected set; }
        public CustomListElementInfo Element { get; protected set; }
        public PropertyInfoCollection Properties { get; protected set; }
        #endregion

        #region Constructor

        /// <summary>
        /// Create a instance of the data properties view model.
        /// </summary>
        public EditCustomListDataPropertiesDialogViewModel(CustomListDefinition customListDefinition, CustomListElementInfo element)
        {
            CustomListDefinition = customListDefinition;
            Element = element;
            Properties = element?.Properties?.Clone() as PropertyInfoCollection ?? new PropertyInfoCollection();
        }
		#endregion

		#region Methods

        public CustomListPropertyDefinition GetPropertyDefinition(PropertyInfo property)
        {
            // Looks up an input default by property name, but only when a property is given and
            // the definition has at least one default; otherwise the result is null.
            return property != null && CustomListDefinition?.PropertyInputDefaults?.Count > 0 ? CustomListDefinition?.PropertyInputDefaults[property.Name] : null;
        }

        public void UpdateProperty(int index, PropertyInfo property)
        {
            if (property != null)
            {
                // A null property is ignored; the index goes straight to the collection's indexer,
                // without the range test that DeleteProperty applies.
                Properties[index] = property;
            }
        }

        public void DeleteProperty(int index)
        {
            if (index >= 0 && index < Properties.Count)
            {
                Properties.RemoveAt(index);
            }
        }
        #endregion
    }
}
