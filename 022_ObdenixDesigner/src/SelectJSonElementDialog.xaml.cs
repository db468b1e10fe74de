/*
 * Shows a JSON document as a WPF tree so the user can pick a token and return its JSON path.
 * OnLoaded builds TreeViewItems from the root of the given token's document through
 * GetFromTreeViewNodeFromJToken and the recursive GetTreeViewNodeFromJToken. Each item is tagged
 * with its JToken, and all of them are placed under a "JSon Root" wrapper item. Selecting an item
 * copies its tag's Path into PathTextBox, and OK copies that text into JPath before closing with a
 * true DialogResult. The nested XML column binding types keep element or attribute bindings whose
 * names are made unique on insertion.
 */
namespace Obdenix.Designer;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.XPath;
using System.Xml.Linq;

using Newtonsoft.Json.Linq;

using Obdenix.Designer.Helpers;

using System.Windows;
using System.Windows.Controls;

using StringExtensions = Obdenix.StringExtensions;

/// <summary>
/// Interaktionslogik für SelectJSonElementDialog.xaml
/// </summary>
public partial class SelectJSonElementDialog
{
    /// <summary>
    /// Pairs an XElement with a nesting level; both are fixed at construction.
    /// </summary>
    private class XmlTreeViewTagBinding
    {
        public XElement Element { get; }

        public int Level { get; }

        public XmlTreeViewTagBinding(XElement element, int level)
        {
            this.Element = element;
            this.Level = level;
        }
    }

    /// <summary>
    /// describe a column binding
    /// </summary>
    private class XmlColumnBinding
    {
        public bool IsSelected { get; }

        public string Type { get; }

        public string Name { get; }

        public string ElementName { get; }

        /// <summary>
        /// IsSelected always starts true, and the enum type is kept only as its name string, e.g.
        /// "Attribute".
        /// </summary>
        public XmlColumnBinding(XmlColumnBindingTypes type, string name, string elementName)
        {
            this.IsSelected = true;
            this.Type = type.ToString();
            this.Name = name;
            this.ElementName = elementName;
        }
    }

    /// <summary>
    /// collection of xml column bindings.
    /// </summary>
    private class XmlColumnBindingCollection : Collection<XmlColumnBinding>
    {
        public XmlColumnBinding GetByName(string name)
        {
            return this.GetByStringSelector(name, (b) => b.Name);
        }

        public XmlColumnBinding GetByElementName(string elementName)
        {
            return this.GetByStringSelector(elementName, (b) => b.ElementName);
        }

        /// <summary>
        /// Returns false without adding anything when elementName is already bound, compared
        /// ordinally. Otherwise the cleaned name is made unique by appending a counter starting at
        /// 2, so a second "Price" becomes "Price2" and a third becomes "Price3".
        /// </summary>
        public bool Add(XmlColumnBindingTypes type, string name, string elementName)
        {
            name.ThrowIfNullOrEmpty("name");
            elementName.ThrowIfNullOrEmpty("elementName");

            // make valid name
            name = ConvertHelper.ConvertToValidName(name);

            if (this.GetByElementName(elementName) == null)
            {
                // add number after name if name exists
                if (this.GetByName(name) != null)
                {
                    // nameAttempt keeps the base name, so each new suffix replaces the last one
                    // instead of piling up ("Price3", not "Price23").
                    int counter = 2;
                    string nameAttempt = name;
                    do
                    {
                        name = nameAttempt + counter.ToString();
                        ++counter;
                    } while (this.GetByName(name) != null);
                }

                base.Add(new XmlColumnBinding(type, name, elementName));

                return true;
            }

            return false;
        }

        /// <summary>
        /// Linear search that returns the first binding whose selected string equals value
        /// ordinally, so case matters. A null or empty value, or a null selector, yields null
        /// without searching.
        /// </summary>
        protected XmlColumnBinding GetByStringSelector(string value, Func<XmlColumnBinding, string> selector)
        {
            if (!value.IsNullOrEmpty() && selector != null)
            {
                foreach (XmlColumnBinding binding in this)
                {
                    if (selector(binding).Equals(value, StringComparison.Ordinal))
                    {
                        return binding;
                    }
                }
            }

            return null;
        }
    }

    /// <summary>
    /// describes the possbile types of a xml column binding
    /// </summary>
    private enum XmlColumnBindingTypes
    {
        Element,

        Attribute
    }

    /// <summary>
    /// returns the json path
    /// </summary>
    internal string JPath { get; private set; }

    /// <summary>
    /// JSON element
    /// </summary>
    private readonly JToken _element;

    /// <summary>
    /// Z-Konstruktor initialisiert die Klasse
    /// </summary>
    internal SelectJSonElementDialog(JToken element)
    {
        this.InitializeComponent();
        this._element = Obdenix.ObjectExtensions.GetOrThrowIfNull(element, nameof(element));
    }

    #region event handlers

    /// <summary>
    /// loaded event
    /// </summary>
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        this.TryRunWithDispatcher(() =>
        {
            // Shows the passed token's path first, although the tree below covers the whole
            // document from its root.
            this.PathTextBox.Text = this._element.Path;

            List<TreeViewItem> treeViewNodes = GetFromTreeViewNodeFromJToken(this._element);

            // decorate
            TreeViewItem root = new TreeViewItem
            {
                Header = "JSon Root",
                Tag = "Root"
            };

            // Expands the first top-level node, so it is already open when the wrapper is
            // expanded.
            if (treeViewNodes.Count > 0)
            {
                treeViewNodes[0].IsExpanded = true;
            }

            foreach (TreeViewItem viewNode in treeViewNodes)
            {
                root.Items.Add(viewNode);
            }

            // The wrapper's Tag is the string "Root", not a JToken, so selecting it clears the
            // path in the selection handler.
            this.MainTreeView.ItemsSource = new[] { root };
        });
    }

    /// <summary>
    /// json element selected
    /// </summary>
    private void OnJSonElementsTreeViewSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
        this.TryRun(() =>
        {
            // Items without a JToken tag, such as the wrapper, clear the path instead of keeping
            // the previous one.
            if (this.MainTreeView.SelectedItem is TreeViewItem item
                && item.Tag is JToken node)
            {
                this.PathTextBox.Text = node.Path;
            }
            else
            {
                this.PathTextBox.Text = string.Empty;
            }
        });
    }

    /// <summary>
    /// ok button click
    /// </summary>
    private void OnOKButtonClick(object sender, RoutedEventArgs e)
    {
        this.TryRun(() =>
        {
            // Any TreeViewItem passes this check, including the wrapper, in which case JPath is
            // set to the empty path text.
            if (this.MainTreeView.SelectedItem is not TreeViewItem)
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("SelectJSonElementDialog_PleaseFirstSelectAJSONElementForFurtherProcessing_"));
                return;
            }

            // JPath takes whatever PathTextBox holds at this moment, not a value read again from
            // the selected node.
            this.JPath = this.PathTextBox.Text;

            this.DialogResult = true;
        });
    }

    /// <summary>
    /// cancel button click
    /// </summary>
    private void OnCancelButtonClick(object sender, RoutedEventArgs e)
    {
        this.DialogResult = false;
    }

    #endregion

    #region helpers

    /// <summary>
    /// returns the tree view nodes below the json root
    /// </summary>
    private static List<TreeViewItem> GetFromTreeViewNodeFromJToken(JToken element)
    {
        // Walks the children of element.Root, not of element itself. For an object root these are
        // JProperty tokens, which GetTreeViewNodeFromJToken collapses into their values, and null
        // results are dropped.
        List<TreeViewItem> list = new List<TreeViewItem>();

        foreach (JToken node in element.Root.Children())
        {
            TreeViewItem treeViewItem = GetTreeViewNodeFromJToken(node, 1);

            if (treeViewItem != null)
            {
                list.Add(treeViewItem);
            }
        }

        return list;
    }

    /// <summary>
    /// helper
    /// </summary>
    private static TreeViewItem GetTreeViewNodeFromJToken(JToken element, int level)
    {
        // Maps each token kind to a node: arrays and objects recurse into their children, a
        // property is replaced by the node of its value, and a value becomes a leaf. For
        // {"a":[1,2]} this yields "a (Array)" with leaves "a[0]: 1" and "a[1]: 2", because array
        // items have no JProperty parent and fall back to their Path.
        if (element is JArray array)
        {
            TreeViewItem arrayTreeViewItem = new TreeViewItem();

            if (array.Parent is JProperty prop)
            {
                arrayTreeViewItem.Header = prop.Name + " (Array)";
            }
            else
            {
                arrayTreeViewItem.Header = array.Path + " (Array)";
            }

            arrayTreeViewItem.Tag = element;

            // traverse till the end
            foreach (JToken node in array.Children())
            {
                TreeViewItem itemTreeViewItem = GetTreeViewNodeFromJToken(node, ++level);

                if (itemTreeViewItem != null)
                {
                    arrayTreeViewItem.Items.Add(itemTreeViewItem);
                }
            }

            return arrayTreeViewItem;
        }

        if (element is JObject objectElement)
        {
            TreeViewItem objectTreeViewItem = new TreeViewItem();

            // Objects always use their Path, which is empty for the document root, giving "
            // (Object)", and "b" for an object under property b.
            objectTreeViewItem.Header = objectElement.Path + " (Object)";

            // traverse till the end
            foreach (JToken node in objectElement.Children())
            {
                objectTreeViewItem.Items.Add(GetTreeViewNodeFromJToken(node, ++level));
            }

            objectTreeViewItem.Tag = element;
            return objectTreeViewItem;
        }

        if (element is JProperty property)
        {
            // traverse till the end
            foreach (JToken node in element.Children())
            {
                // A JProperty has one child, its value, so the loop returns on its first pass; the
                // property's name reaches the header through the value's Parent check.
                return GetTreeViewNodeFromJToken(node, ++level);
            }

            // Reached only when the property has no child token.
            return null;
        }

        if (element is JValue value)
        {
            TreeViewItem valueTreeViewItem = new TreeViewItem
            {
                Tag = element
            };

            if (value.Parent is JProperty jprop)
            {
                valueTreeViewItem.Header = jprop.Name + ": " + value.Value;
            }
            else
            {
                valueTreeViewItem.Header = value.Path + ": " + value.Value;
            }

            return valueTreeViewItem;
        }

        // Token types outside these four, such as JConstructor, stop the build with an exception.
        throw new Exception("Unknown element");
    }

    /// <summary>
    /// XPath
    /// </summary>
    private static string GetXPathForElement(XElement element)
    {
        // Builds the path from the top down by recursing to the parent first: for
        // <a><b><c/></b></a>, c gives "/a/b/c". Only local names are used, with no namespace
        // prefixes and no sibling positions.
        string index = element.Parent == null
            ? string.Empty
            : GetXPathForElement(element.Parent);

        return index + "/" + element.Name.LocalName;
    }

    #endregion
}
