/*
 * Holds one named source entry that pairs a data element with its category and type name. The
 * constructor also derives a parenthesized display form of the type name.
 */
using System.ComponentModel;
using System.Windows;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls
{
    internal class SourceInfo
    {
        public string Name { get; set; }

        public string TypeName { get; set; }

        public string TypeDisplayName { get; set; }

        public DataElementInfo DataElement { get; set; }

        public DataElementInfoCategories DataElementCategory { get; set; }

        public SourceInfo(string name, string typeName, DataElementInfo dataElement, DataElementInfoCategories dataElementCategory)
        {
            Name = name;
            TypeName = typeName;
            // A type name of "Table" becomes "(Table)"; it is set only here, so later changes to
            // TypeName do not update it.
            TypeDisplayName = "(" + TypeName + ")";
            DataElement = dataElement;
            DataElementCategory = dataElementCategory;
        }
    }
}
