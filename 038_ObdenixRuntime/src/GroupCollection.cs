using System;
using System.Xml.Linq;


namespace Obdenix.Runtime
{
    /// <summary>
    /// Defines both group and user lists.
    /// </summary>
    internal class GroupCollection : DataCollection<Group>
    {
        /// <summary>
        /// Gets the group with the matching name.
        /// </summary>
        public Group this[string name] => GetByStringSelector(name, c => c.Name);


        /// <summary>
        /// Child elements other than Group are ignored; duplicates are added as they appear.
        /// </summary>
        public static GroupCollection FromXml(XElement element)
        {
            element.ThrowIfNameAndTypeIsNotValid("Groups");

            var groups = new GroupCollection();

            foreach (var subelement in element.Elements())
            {
                if (subelement.Name.LocalName.Equals("Group", StringComparison.Ordinal))
                {
                    groups.Add(Group.FromXml(subelement));
                }
            }

            return groups;
        }
    }
}
