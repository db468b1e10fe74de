namespace Obdenix.Designer.Scripting.Mocks.Handlers
{
    using System.Collections.Generic;
    using Obdenix.Designer.Controls;
    using Obdenix.Designer.DataModels;
    using Obdenix.Designer.Helpers;

    /// <summary>
    /// This class is the mock handler for object "Obdenix.Designer.Scripting.Mocks.DataRowLoadedRoutedEventArgsMock".
    /// </summary>
    /// <seealso cref="Obdenix.Designer.Scripting.Mocks.Handlers.MockHandler" />
    internal class DataRowLoadedRoutedEventArgsMockHandler : MockHandler
    {
        /// <summary>
        /// Gets a value indicating whether this instance can create an instance.
        /// </summary>
        public override bool CanCreateInstance => true;

        /// <summary>
        /// Gets a value indicating whether this instance can create snippets.
        /// </summary>
        public override bool CanCreateSnippets => true;

        /// <summary>
        /// Tries to create an instance of the mock.
        /// </summary>
        /// <param name="package">The package to get the information from.</param>
        /// <param name="model">The model to provide the necessary information for the instance.</param>
        /// <param name="instance">The resulting instance object.</param>
        /// <returns>True if creating the instance was possible; otherwise, false.</returns>
        public override bool TryCreateInstance(PackageInfo package, InfoObject model, out object instance)
        {
            // Only table grids can produce the mock; every other model type falls through to the
            // false result with a null instance.
            if (model is TableGridInfo tableGrid)
            {
                var rowItem = GetTableGridDataRowItem(package, tableGrid);
                // GetTableGridDataRowItem never returns null in the shown code, so for a table
                // grid this check always passes, even when the binding failed and an empty element
                // was returned.
                if (rowItem != null)
                {
                    instance = new DataRowLoadedRoutedEventArgsMock(rowItem);
                    return true;
                }
            }

            instance = null;
            return false;
        }

        /// <summary>
        /// Tries to create the Designer snippets for an object of this mock.
        /// </summary>
        /// <param name="package">The package.</param>
        /// <param name="model">The model to provide the necessary information for the instance.</param>
        /// <param name="prefix">The prefix for the node paths.</param>
        /// <param name="pathMapping">The path mapping for node replacements.</param>
        /// <param name="items">The resulting items.</param>
        /// <returns>True if the creation was possible; otherwise, false.</returns>
        public override bool TryCreateSnippets(
            PackageInfo package,
            InfoObject model,
            string prefix,
            IDictionary<string, string> pathMapping,
            out SnippetNodeItem[] items)
        {
            // The snippet tree mirrors the mock instance: index, columns and a datarow node whose
            // children come from the bound list's properties.
            if (model is TableGridInfo tableGrid)
            {
                var rowItem = GetTableGridDataRowItem(package, tableGrid);
                if (rowItem != null)
                {
                    var snippetItems = new List<SnippetNodeItem>();

                    snippetItems.Add(
                        new PropertySnippetNodeItem("Index", "Column index of current row", prefix + "index", SnippetScope.Both));

                    // Passing false makes the node path "prefix + Columns", so its children read
                    // like "prefixColumns.Name" rather than reusing the bare prefix.
                    snippetItems.Add(CreateSnippetsForMockType("Columns", typeof(DataRowColumnCollectionMock), prefix, pathMapping, false));

                    var datarowNodeItem = new PropertySnippetNodeItem("DataRow", "Current DataRow", prefix + "datarow", SnippetScope.Both);
                    snippetItems.Add(datarowNodeItem);
                    foreach (var elementInfo in rowItem.Properties)
                    {
                        // The display text keeps the property's case while the path is lowered, so
                        // a property "Price" completes as "prefix" + "datarow.price".
                        datarowNodeItem.Children.Add(
                            new PropertySnippetNodeItem(elementInfo.Name, elementInfo.TypeName, $"{prefix}datarow.{elementInfo.Name.ToLower()}", SnippetScope.Both));
                    }

                    items = snippetItems.ToArray();
                    return true;
                }
            }

            items = null;
            return false;
        }

        /// <summary>
        /// Returns the bound list's row description, or an empty ObjectElementInfo when the package
        /// or grid is null, the binding cannot be parsed, or the bound element is not a list.
        /// </summary>
        private ObjectElementInfo GetTableGridDataRowItem(PackageInfo package, TableGridInfo tableGrid)
        {
            if (package != null && tableGrid != null)
            {
                // A parse or lookup failure is logged and swallowed so the editor still gets an
                // (empty) row instead of an exception.
                try
                {
                    var binding = DesignerBinding.Parse(tableGrid.Source, false);
                    // The indexer may throw for an unknown element name; that case also ends in
                    // the catch below.
                    if (package.Data.Elements[binding.ElementName] is ListElementInfo listElement)
                    {
                        return listElement.Create();
                    }
                }
                catch (System.Exception ex)
                {
                    LogHelper.Error(ex);
                }
            }

            return new ObjectElementInfo();
        }
    }
}
