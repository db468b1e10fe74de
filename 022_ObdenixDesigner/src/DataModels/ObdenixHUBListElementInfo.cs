/*
 * HUB variant of a list element. Cloning gives the copy its own cloned Columns and Items.
 * FromListElementInfo instead builds an element from an existing list element by assigning its
 * members directly.
 */
using Obdenix.Designer.Core;

#nullable enable
namespace Obdenix.Designer.DataModels
{
    [DisplayIcon("pb_datasource_staticlist")]
    internal class ObdenixHUBListElementInfo : ListElementInfo
    {
        protected override object CloneOverride()
        {
            return new ObdenixHUBListElementInfo();
        }

        public ObdenixHUBListElementInfo()
        {
        }

        protected override object CloneProperties(object clone)
        {
            // The as casts give null if Clone returns an object of another type.
            return base.CloneProperties(clone.As<ObdenixHUBListElementInfo>(delegate(ObdenixHUBListElementInfo c)
            {
                c.Columns = (this.Columns.Clone() as ListElementColumnInfoCollection);
                c.Items = (this.Items.Clone() as ObjectElementInfoCollection);
            }));
        }

        /// <summary>
        /// Columns and Items are assigned, not cloned, so the new element and the source share the
        /// same collections and a change through one shows in the other.
        /// </summary>
        public static ObdenixHUBListElementInfo FromListElementInfo(ListElementInfo element)
        {
            return new ObdenixHUBListElementInfo
            {
                Columns = element.Columns,
                Events = element.Events,
                Items = element.Items,
                Name = element.Name,
                Path = element.Path,
                Licenses = element.Licenses,
                Value = element.Value
            };
        }
    }
}
