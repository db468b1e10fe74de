/*
 * Lets the user pick one element from an XML tree and choose which of its values become list
 * columns. Loading builds a TreeViewItem per element and selects the root's first child. Each
 * selection rebuilds the column grid from the chosen element's attributes, its text if it is a
 * leaf, and its direct children's leaf text and attributes. Rows found in PreSelectedColumns start
 * ticked. OK stores the chosen element, its XPath and the ticked rows as Columns before closing
 * with a true DialogResult.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Linq;

using Obdenix.Common.Exceptions;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer
{
    public partial class SelectXmlElementDialog
    {
        #region XmlTreeViewTagBinding

        /// <summary>
        /// Stored in each tree item's Tag so the selection and OK handlers can get back to the
        /// XElement the item was built from.
        /// </summary>
        private class XmlTreeViewTagBinding
        {
            #region Constructors

            public XmlTreeViewTagBinding(XElement element, int level)
            {
                this.Element = element;
                this.Level = level;
            }

            #endregion

            #region Properties

            public XElement Element
            {
                get;
            }

            public int Level
            {
                get;
            }

            #endregion
        }

        #endregion

        #region XmlColumnBinding

        /// <summary>
        /// One row of the column grid, where Name becomes the column name and ElementName the
        /// source path.
        /// </summary>
        private class XmlColumnBinding
        {
            #region Constructors

            public XmlColumnBinding(XmlColumnBindingTypes type, string name, string elementName)
            {
                // Starts ticked, but the selection handler overwrites this for every row from
                // PreSelectedColumns before the grid is shown.
                this.IsSelected = true;
                // Holds the enum member's name as text, "Element" or "Attribute", for display.
                this.Type = type.ToString();
                this.Name = name;
                this.ElementName = elementName;
            }

            #endregion

            #region Properties

            public bool IsSelected { get; set; }

            public string Type
            {
                get;
            }

            public string Name
            {
                get;
            }

            public string ElementName
            {
                get;
            }

            #endregion
        }

        #endregion

        #region XmlColumnBindingTypes

        private enum XmlColumnBindingTypes
        {
            Element,
            Attribute
        }

        #endregion

        #region XmlColumnBindingCollection

        private class XmlColumnBindingCollection : Collection<XmlColumnBinding>
        {
            #region Instance methods

            /// <summary>
            /// Matches Name by ordinal comparison, so "Id" and "id" are distinct names.
            /// </summary>
            public XmlColumnBinding GetByName(string name)
            {
                return this.GetByStringSelector(name, b => b.Name);
            }

            public XmlColumnBinding GetByElementName(string elementName)
            {
                return this.GetByStringSelector(elementName, b => b.ElementName);
            }

            /// <summary>
            /// Returns false without adding when elementName is already present, so the same source
            /// path never gets two rows. A clashing name gets a counter suffix starting at 2: if
            /// "id" and "id2" exist, a new "id" becomes "id3".
            /// </summary>
            public bool Add(XmlColumnBindingTypes type, string name, string elementName)
            {
                name.ThrowIfNullOrEmpty(nameof(name));
                elementName.ThrowIfNullOrEmpty(nameof(elementName));

                // Normalised before both lookups, so a clash is checked on the final name rather
                // than the raw XML local name.
                name = ConvertHelper.ConvertToValidName(name);

                if (this.GetByElementName(elementName) != null)
                {
                    return false;
                }

                if (this.GetByName(name) != null)
                {
                    int index = 2;
                    string baseName = name;

                    do
                    {
                        name = baseName + index++;
                    }
                    while (this.GetByName(name) != null);
                }

                base.Add(new XmlColumnBinding(type, name, elementName));

                return true;
            }

            /// <summary>
            /// Returns the first binding whose selected string equals value ordinally, or null when
            /// value is null or empty, the selector is null or nothing matches.
            /// </summary>
            protected XmlColumnBinding GetByStringSelector(string value, Func<XmlColumnBinding, string> selector)
            {
                if (!StringExtensions.IsNullOrEmpty(value) && selector != null)
                {
                    foreach (XmlColumnBinding binding in this)
                    {
                        string textValue = selector(binding);

                        if (textValue.Equals(value, StringComparison.Ordinal))
                        {
                            return binding;
                        }
                    }
                }

                return null;
            }

            #endregion
        }

        #endregion

        #region Constructors

        internal SelectXmlElementDialog(XElement element, ListElementColumnInfoCollection preSelectedColumns)
        {
            // Runs first so the named controls exist before any handler can touch them.
            this.InitializeComponent();

            this.XmlElement = element.GetOrThrowIfNull(nameof(element));
            this.PreSelectedColumns = preSelectedColumns.GetOrThrowIfNull(nameof(preSelectedColumns));
        }

        #endregion

        #region Instance methods

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                // The whole tree is built eagerly from the element passed to the constructor, one
                // item per descendant element.
                TreeViewItem treeViewItem = GetFromTreeViewNodeFromXml(this.XmlElement);

                treeViewItem.IsExpanded = true;
                this.XmlElementsTreeView.ItemsSource = new[] { treeViewItem };

                // Selecting the first child raises the selection event, which fills the grid. The
                // root item stays unselected.
                if (treeViewItem.HasItems)
                {
                    if (treeViewItem.Items[0] is TreeViewItem firstTreeViewItem)
                    {
                        firstTreeViewItem.IsSelected = true;
                    }
                }
            });
        }

        private void OnXmlElementsTreeViewSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            this.TryRun(() =>
            {
                TreeViewItem treeViewItem = this.XmlElementsTreeView.SelectedItem as TreeViewItem;

                if (treeViewItem == null)
                {
                    return;
                }

                // Items without the expected tag are ignored and leave the grid unchanged.
                if (!(treeViewItem.Tag is XmlTreeViewTagBinding binding))
                {
                    return;
                }

                XElement element = binding.Element;

                // A new collection is built on each selection, so ticks made for an earlier
                // element are discarded.
                XmlColumnBindingCollection columns = new XmlColumnBindingCollection();

                // Attribute paths are "element.attribute", e.g. id on <item> becomes "item.id";
                // namespace declarations are skipped. The add order decides which duplicate name
                // gets a numeric suffix.
                foreach (XAttribute attribute in element.Attributes().Where(a => !a.IsNamespaceDeclaration))
                {
                    _ = columns.Add(XmlColumnBindingTypes.Attribute, attribute.Name.LocalName, string.Concat(element.Name.LocalName, ".", attribute.Name.LocalName));
                }

                // A leaf element contributes its own text as a column keyed by its local name.
                if (!element.HasElements)
                {
                    _ = columns.Add(XmlColumnBindingTypes.Element, element.Name.LocalName, element.Name.LocalName);
                }

                // Only direct children are examined. Children that have child elements add no text
                // column, but their attributes are still listed.
                foreach (XElement childElement in element.Elements())
                {
                    if (!childElement.HasElements)
                    {
                        _ = columns.Add(XmlColumnBindingTypes.Element, childElement.Name.LocalName, childElement.Name.LocalName);
                    }

                    foreach (XAttribute attribute in childElement.Attributes().Where(a => !a.IsNamespaceDeclaration))
                    {
                        _ = columns.Add(XmlColumnBindingTypes.Attribute, attribute.Name.LocalName, string.Concat(childElement.Name.LocalName, ".", attribute.Name.LocalName));
                    }
                }

                foreach (XmlColumnBinding casting in columns)
                {
                    // Ticks a row only when PreSelectedColumns returns a column for its final,
                    // possibly suffixed, Name.
                    ListElementColumnInfo column = this.PreSelectedColumns[casting.Name];
                    casting.IsSelected = column != null;
                }

                this.XmlColumnGrid.ItemsSource = columns;
            });
        }

        private void OnXmlColumnGridCurrentCellChanged(object sender, EventArgs e)
        {
            this.TryRun(() =>
            {
                // Putting the new current cell straight into edit mode raises
                // PreparingCellForEdit, so one click is enough to toggle the checkbox.
                this.XmlColumnGrid.BeginEdit();
            });
        }

        private void OnXmlColumnGridPreparingCellForEdit(object sender, DataGridPreparingCellForEditEventArgs e)
        {
            this.TryRun(() =>
            {
                CheckBox checkBox = null;

                // In a template column the checkbox is the first visual child of the
                // ContentPresenter; in a checkbox column it is the editing element itself.
                if (e.EditingElement is ContentPresenter contentPresenter)
                {
                    if (VisualTreeHelper.GetChild(contentPresenter, 0) is CheckBox val)
                    {
                        checkBox = val;
                    }
                }
                else if (e.EditingElement is CheckBox editingElement)
                {
                    checkBox = editingElement;
                }

                if (checkBox == null)
                {
                    return;
                }

                // The row comes from the checkbox's Tag in the template case and from the editing
                // element's DataContext otherwise.
                if (!(((e.EditingElement is ContentPresenter)
                            ? checkBox.Tag
                            : e.EditingElement.DataContext) is XmlColumnBinding binding))
                {
                    return;
                }

                if (checkBox.Name == "IsSelectedCheckBox")
                {
                    // Inverts the current tick and writes it to both the row and the checkbox,
                    // keeping them in step.
                    checkBox.IsChecked = (binding.IsSelected = !checkBox.IsChecked.GetValueOrDefault());
                }
            });
        }

        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                TreeViewItem treeViewItem = this.XmlElementsTreeView.SelectedItem as TreeViewItem;

                if (treeViewItem == null)
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("SelectXmlElementDialog_PleaseFirstSelectAXMLElementForFurtherProcessing_"));
                    return;
                }

                if (treeViewItem.Tag is XmlTreeViewTagBinding binding)
                {
                    // Replaces the element given to the constructor, so after OK this property
                    // holds the chosen element instead of the tree root.
                    this.XmlElement = binding.Element;
                    this.XPath = GetXPathForElement(binding.Element);
                }
                else
                {
                    // Reaching here means the selected item carries no element, so no result is
                    // produced.
                    throw new MessageException();
                }

                XmlColumnBindingCollection cs = this.XmlColumnGrid.ItemsSource as XmlColumnBindingCollection;

                // Always a fresh collection holding only ticked rows; it stays empty if nothing is
                // ticked.
                this.Columns = new ListElementColumnInfoCollection();

                if (cs.Count > 0)
                {
                    foreach (XmlColumnBinding casting in cs.Where(c => c.IsSelected))
                    {
                        this.Columns.Add(new ListElementColumnInfo
                        {
                            Name = casting.Name,
                            ElementName = casting.ElementName,
                            DataType = DataElementInfoTypes.String
                        });
                    }
                }

                // Setting this closes the dialog and makes ShowDialog return true. The cancel
                // handler below sets false.
                this.DialogResult = true;
            });
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        #endregion

        #region Static methods

        private static TreeViewItem GetFromTreeViewNodeFromXml(XElement element)
        {
            return GetFromTreeViewNodeFromXml(element, level: 0);
        }

        private static TreeViewItem GetFromTreeViewNodeFromXml(XElement element, int level)
        {
            TreeViewItem val = new TreeViewItem
            {
                Header = element.Name.LocalName,
                Tag = new XmlTreeViewTagBinding(element, level)
            };

            // Recursion visits the whole subtree depth-first, in document order.
            foreach (XElement xElement in element.Elements())
            {
                _ = val.Items.Add(GetFromTreeViewNodeFromXml(xElement, ++level));
            }

            return val;
        }

        /// <summary>
        /// Joins local names from the root down, prefixed with ".": for &lt;b&gt; under root
        /// &lt;a&gt; the result is "./a/b". No namespaces or position predicates are included.
        /// </summary>
        private static string GetXPathForElement(XElement element)
        {
            return string.Concat((element.Parent == null) ? "." : GetXPathForElement(element.Parent), "/", element.Name.LocalName);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Null until OK succeeds.
        /// </summary>
        internal ListElementColumnInfoCollection Columns { get; private set; }

        internal ListElementColumnInfoCollection PreSelectedColumns { get; private set; }

        public XElement XmlElement { get; private set; }

        /// <summary>
        /// Null until OK succeeds; the path is built from local names only.
        /// </summary>
        internal string XPath { get; private set; }

        #endregion
    }
}
