/*
 * Keeps the tags of an EtherNet/IP list unique by name and by derived column name. Add first
 * assigns the tag a column name through SetColumnName, then renames the tag with a numeric suffix
 * if its name is already taken. Both steps only compare against tags already in the collection.
 * Cloning goes through Add, so the column names of cloned tags are worked out again, in order.
 */
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using System;
using System.Data;
using System.Linq;
using System.Xml;

namespace Obdenix.Designer.DataModels
{
    internal class EthernetIpTagInfoCollection : InfoObjectCollection<EthernetIpTagInfo>
    {
        /// <summary>
        /// Name lookup that returns null when no tag matches; Add relies on this to detect free
        /// names.
        /// </summary>
        public EthernetIpTagInfo this[string title] => this.GetByStringSelector(title, i => i.Name, true);

        public void Add(EthernetIpTagInfo item)
        {
            // The column name comes from the original name, before any rename below.
            SetColumnName(item);

            if (this[item.Name] == null)
            {
                base.Add(item);
                return;
            }

            // Tries originalName_1, originalName_2 and so on; with "Speed" and "Speed_1" present,
            // a new "Speed" is added as "Speed_2".
            string originalName = item.Name;

            const int maxAttempts = int.MaxValue - 1;
            for (int attempt = 1; attempt <= maxAttempts; attempt++)
            {
                item.Name = $"{originalName}_{attempt}";
                if (this[item.Name] == null)
                {
                    base.Add(item);
                    return;
                }
            }

            // Restores the original name before throwing.
            item.Name = originalName;
            throw new DuplicateNameException(ResourcesHelper.GetValue("_General_AddingASecondItemWithTheSameTitleIsNotPossible_"));
        }

        public void SetColumnName(EthernetIpTagInfo item)
        {
            string columnName = DataSourceHelper.ReplaceColumnName(item.Name);
            // Column names are compared ignoring case, so "Speed" and "SPEED" collide.
            if (this.Any(t => t.ObdenixColumnName.Equals(columnName, StringComparison.InvariantCultureIgnoreCase)))
            {
                const int maxAttempts = int.MaxValue - 1;
                int attempt;
                // Finds the first free suffix; if the derived name and its _1 form are both taken,
                // attempt stops at 2 and the tag gets the _2 form.
                for (attempt = 1; attempt <= maxAttempts && this.Any(t => t.ObdenixColumnName.Equals($"{columnName}_{attempt}", StringComparison.InvariantCultureIgnoreCase));
                    attempt++)
                {
                }

                // Reaching int.MaxValue means every suffix up to int.MaxValue - 1 was taken.
                if (attempt == int.MaxValue)
                {
                    throw new DuplicateNameException("There are too many items with similar names. Original name: " + item.Name);
                }

                item.ObdenixColumnName = $"{columnName}_{attempt}";
            }
            else
            {
                item.ObdenixColumnName = columnName;
            }
        }

        public EthernetIpTagInfo GetByColumnName(string columnName)
        {
            // Case-insensitive; returns null when no tag has that column name.
            return this.FirstOrDefault(t => t.ObdenixColumnName.Equals(columnName, StringComparison.InvariantCultureIgnoreCase));
        }

        protected override object CloneOverride()
        {
            EthernetIpTagInfoCollection clones = new EthernetIpTagInfoCollection();
            foreach (EthernetIpTagInfo element in this)
            {
                // Add reruns SetColumnName, so each clone's column name is recomputed against the
                // clones added before it.
                clones.Add(element.Clone() as EthernetIpTagInfo);
            }

            return clones;
        }

        public virtual void ToXml(XmlTextWriter writer)
        {
            if (Count > 0)
            {
                writer.WriteStartElement("Tags");
                foreach (EthernetIpTagInfo item in this)
                {
                    item.ToXml(writer);
                }
                writer.WriteEndElement();
            }
        }
    }
}
