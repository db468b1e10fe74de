/*
 * Answers type questions about a DataInfo's element collection and builds the two navigator trees,
 * one for data and one for variables. Each tree builder makes a single pass over the named
 * elements. In that pass it records every query list under the list named by its first add-source
 * step, and it puts each displayed element into a bucket keyed by "/" plus its normalized path. A
 * second pass turns each bucket key into a chain of folder nodes, reusing folders that already
 * exist. It then hangs list elements under the folder as expandable nodes, with their queries
 * attached recursively, and adds every other element as a leaf. A null DataInfo or null Elements
 * gives false, an empty sequence, or a root node with no children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obdenix.Designer.Core;
using MainWindow = Obdenix.Designer.MainWindow;
using TreeViewLeafItem = Obdenix.Designer.Core.TreeViewLeafItem;
using TreeViewNodeItem = Obdenix.Designer.Core.TreeViewNodeItem;
using TreeViewNodeItemTypes = Obdenix.Designer.Core.TreeViewNodeItemTypes;
using DataModels = Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Common;
using Obdenix.Localization;

namespace Obdenix.Designer
{
    /// <summary>
    /// The filtering methods return deferred LINQ sequences over value.Elements, so they reflect
    /// the collection at the time they are enumerated, not at the time of the call.
    /// </summary>
    internal static class DataInfoExtensions
    {
        /// <summary>
        /// Returns true when at least one element is a query list, matched with `is` so subclasses
        /// count. A null value or null Elements returns false instead of throwing.
        /// </summary>
        public static bool ContainsDataflows(this DataModels.DataInfo value)
        {
            if (value?.Elements != null)
            {
                return value.Elements.Any(e => e is DataModels.QueryListElementInfo);
            }
            return false;
        }

        /// <summary>
        /// Uses the same null handling as ContainsDataflows and matches time elements and their
        /// subclasses.
        /// </summary>
        public static bool ContainsTimeElements(this DataModels.DataInfo value)
        {
            if (value?.Elements != null)
            {
                return value.Elements.Any(e => e is DataModels.TimeElementInfo);
            }
            return false;
        }

        public static bool ContainsEdges(this DataModels.DataInfo value)
        {
            if (value?.Elements != null)
            {
                return value.Elements.Any(e => e is DataModels.EdgeListElementInfo);
            }
            return false;
        }

        /// <summary>
        /// On success, edgeList is the lazily cast sequence of edge lists. When there are none,
        /// edgeList is null, not an empty sequence, so callers must check the return value before
        /// using it.
        /// </summary>
        public static bool ContainsEdges(this DataModels.DataInfo value, out IEnumerable<DataModels.EdgeListElementInfo> edgeList)
        {
            if (value?.Elements != null)
            {
                IEnumerable<DataModels.DataElementInfo> elements = value.Elements.Where(e => e is DataModels.EdgeListElementInfo);
                edgeList = elements?.Cast<DataModels.EdgeListElementInfo>();
                // Any() enumerates the filter once, and each later enumeration of edgeList by the
                // caller runs the filter again.
                if (edgeList != null && edgeList.Any())
                {
                    return true;
                }
            }
            edgeList = null;
            return false;
        }

        /// <summary>
        /// Keeps every element that is not primitive and not a time element, so query lists and
        /// variable lists stay in the result, unlike in GetListElements.
        /// </summary>
        public static IEnumerable<DataModels.DataElementInfo> GetListElementsIncludingQueryAndVariableLists(this DataModels.DataInfo value)
        {
            if (value?.Elements != null)
            {
                return value.Elements.Where(e => !e.IsPrimitiveType() && !(e is DataModels.TimeElementInfo));
            }
            return Enumerable.Empty<DataModels.DataElementInfo>();
        }

        /// <summary>
        /// Drops every element for which IsPrimitiveOrVariableListType or IsQueryListType is true.
        /// </summary>
        public static IEnumerable<DataModels.DataElementInfo> GetListElements(this DataModels.DataInfo value)
        {
            if (value?.Elements != null)
            {
                return value.Elements.Where(e => !e.IsPrimitiveOrVariableListType() && !e.IsQueryListType());
            }
            return Enumerable.Empty<DataModels.DataElementInfo>();
        }

        /// <summary>
        /// Returns an empty sequence, never null, when value or Elements is null.
        /// </summary>
        public static IEnumerable<DataModels.TimeElementInfo> GetTimeElements(this DataModels.DataInfo value)
        {
            if (value?.Elements != null)
            {
                return value.Elements.Where(e => e is DataModels.TimeElementInfo).Cast<DataModels.TimeElementInfo>();
            }
            return Enumerable.Empty<DataModels.TimeElementInfo>();
        }

        public static IEnumerable<DataModels.QueryListElementInfo> GetQueryListElements(this DataModels.DataInfo value)
        {
            if (value?.Elements != null)
            {
                return value.Elements.Where(e => e is DataModels.QueryListElementInfo).Cast<DataModels.QueryListElementInfo>();
            }
            return Enumerable.Empty<DataModels.QueryListElementInfo>();
        }

        /// <summary>
        /// Builds the "Data" navigator tree. Data elements are grouped into folders by path, and
        /// each list node gets the queries sourced from it as child nodes, nested as deep as the
        /// query chain goes. Obdenix variable types and query lists never appear here as direct
        /// entries.
        /// </summary>
        public static TreeViewNodeItem ToTreeViewNode(this DataModels.DataInfo value, TreeViewNodeItem parent)
        {
            // The root node is always created and returned, so callers get a node even when there
            // are no elements at all.
            TreeViewRootNodeItem rootNode = new TreeViewRootNodeItem(@"Data", TreeViewNodeItemTypes.DataRoot)
            {
                Parent = parent,
                ToolTip = ResourcesHelper.GetValue("DataInfoExtensions_Add_manageDataSources"),
                IsFirstItem = true,
            };
            // The Name property is bound to a localization resource key; the literal passed to the
            // constructor is only the starting name.
            LocalizationManager.SetResourceValue(LocalizationManager.Property(rootNode, rootNode.GetType().GetProperty(@"Name")), @"_General_Data_1_2");
            if (value?.Elements != null)
            {
                DataModels.DataElementInfoCollection dataElements = value.Elements;
                // Maps each bucket key such as "/Sales/Europe" to the elements in that folder. The
                // key comparison is case-sensitive, but folder matching below ignores case, so the
                // keys "/sales" and "/Sales" are separate buckets that end up in one folder.
                Dictionary<string, List<DataModels.DataElementInfo>> flattenedTree = new Dictionary<string, List<DataModels.DataElementInfo>>();
                // Maps a source list to the queries whose add-source step names it. Queries are
                // kept in encounter order, and the sorted insert below reorders them for display.
                Dictionary<DataModels.ListElementInfo, List<DataModels.ListElementInfo>> listToQueryMap = new Dictionary<DataModels.ListElementInfo, List<DataModels.ListElementInfo>>();
                // The "/" bucket exists from the start. Any element whose key comes out as "/"
                // joins it and is added directly under the root without a folder.
                flattenedTree.Add("/", new List<DataModels.DataElementInfo>());//Temp element for root.
                // Elements without a name are skipped completely. They appear neither as entries
                // nor as query sources, and an unnamed query is not mapped.
                IEnumerable<DataModels.DataElementInfo> filteredElements = dataElements.Where(e => !e.Name.IsNullOrEmpty());
                foreach (DataModels.DataElementInfo element in filteredElements)
                {
                    if (element is DataModels.QueryListElementInfo queryList)
                    {
                        // Only the first add-source step counts, so a query is shown under at most
                        // one source list.
                        DataModels.QueryListElementAppliedStepAddSourceInfo source = queryList.AppliedSteps.FirstOrDefault(s => s is DataModels.QueryListElementAppliedStepAddSourceInfo) as DataModels.QueryListElementAppliedStepAddSourceInfo;
                        if (source != null && source.Source.IsNotNullOrWhiteSpace())
                        {
                            // The source is looked up by name. If it is missing or is not a
                            // ListElementInfo, nodeCollection is null and the query is not
                            // linked to any source.
                            DataModels.ListElementInfo nodeCollection = dataElements[source.Source] as DataModels.ListElementInfo;
                            // The first query found for a source creates that source's list, and
                            // later queries are appended to it.
                            if (nodeCollection != null && listToQueryMap.TryGetValue(nodeCollection, out List<DataModels.ListElementInfo> queryNodes))
                            {
                                queryNodes.Add(element as DataModels.ListElementInfo);
                            }
                            else if (nodeCollection != null)
                            {
                                listToQueryMap.Add(nodeCollection, new List<DataModels.ListElementInfo> { element as DataModels.ListElementInfo });
                            }
                        }
                    }

                    // Query lists are left out of the folder map because they appear only beneath
                    // their source list. The exact type check means that subclasses of
                    // ObdenixListElementInfo still show up in this tree.
                    if (!(element is DataModels.QueryListElementInfo) && element.GetType() != typeof(DataModels.ObdenixListElementInfo)
                        && !(element is DataModels.ObdenixStringElementInfo) && !(element is DataModels.ObdenixBooleanElementInfo)
                        && !(element is DataModels.ObdenixNumberElementInfo))
                    {
                        // For an element whose normalized path is Sales/Europe, the key is
                        // "/Sales/Europe".
                        string path = @"/" + TreePathHelper.Normalize(element.Path);
                        if (flattenedTree.ContainsKey(path))
                        {
                            flattenedTree[path].Add(element);
                        }
                        else
                        {
                            flattenedTree.Add(path, new List<DataModels.DataElementInfo> { element });
                        }
                    }
                }
                if (flattenedTree.Count > 0)
                {
                    foreach (KeyValuePair<string, List<DataModels.DataElementInfo>> item in flattenedTree)
                    {
                        // Each bucket starts again at the root and descends one path segment per
                        // iteration.
                        TreeViewNodeItem lastCreatedNode = rootNode;
                        //Don't create group for root item. Key is set to / for root node.
                        if (item.Key != @"/")
                        {
                            // "/Sales/Europe" splits into ["Sales", "Europe"]. RemoveEmptyEntries
                            // drops the empty entry from the leading slash and any empty entries
                            // from doubled slashes.
                            string[] nodes = item.Key.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                            for (int i = 0; i < nodes.Length; i++)
                            {
                                string pathSegment = nodes[i];
                                // An existing child folder is searched for only when the segment
                                // differs from the current node's own name.
                                if (!lastCreatedNode.Name.Equals(pathSegment, StringComparison.OrdinalIgnoreCase))
                                {
                                    // Any TreeViewNodeItem child with a case-insensitively equal
                                    // name is reused. List nodes are TreeViewNodeItems too, so a
                                    // list already added with that name can serve as the folder.
                                    // Leaves are never reused.
                                    TreeViewNodeItem existingChildNode = lastCreatedNode.Children.OfType<TreeViewNodeItem>().FirstOrDefault(n => n.Name.Equals(pathSegment, StringComparison.OrdinalIgnoreCase));
                                    if (existingChildNode != null)
                                    {
                                        lastCreatedNode = existingChildNode;
                                        // The reused node keeps its own stored path, and no new
                                        // folder is created for this segment.
                                        continue;
                                    }
                                }

                                // Create path for navigation
                                System.Text.StringBuilder pathBuilder = new System.Text.StringBuilder();
                                // Joins segments 0 through i. For i = 1 over ["Sales", "Europe"]
                                // this gives "Sales/Europe/", which becomes "Sales/Europe" after
                                // the trailing slash is trimmed.
                                for (int j = 0; j <= i; j++)
                                {
                                    pathBuilder.Append(nodes[j]).Append(@"/");
                                }

                                // Create TreeNode object
                                TreeViewNodeItem tempNode = new TreeViewNodeItem(pathSegment, TreeViewNodeItemTypes.DataFolder, pathBuilder.ToString().TrimEnd('/')) { Parent = lastCreatedNode };
                                // Attaches any stored package-explorer info for this folder,
                                // looked up by DataFolder and by the folder node's Data value.
                                SetPackageExplorerItemInfo(tempNode, TreeViewNodeItemTypes.DataFolder);
                                // Sorted insertion keeps siblings in order whatever order the
                                // buckets are iterated in.
                                lastCreatedNode.AddNodeSorted(tempNode);
                                lastCreatedNode = tempNode;
                            }
                        }

                        foreach (DataModels.DataElementInfo element in item.Value)
                        {
                            // List elements become expandable nodes so their dependent queries can
                            // hang beneath them. All other elements become leaves.
                            if (element is DataModels.ListElementInfo listElement)
                            {
                                TreeViewNodeItem lastChildNode = new TreeViewNodeItem(element.Name, TreeViewNodeItemTypes.Data, element.Name) { Parent = lastCreatedNode, IconName = element.GetDisplayIcon(), Object = element, IsExpanded = false, ToolTip = element.ToTypeName() };
                                lastCreatedNode.AddNodeSorted(lastChildNode);
                                // Attaches the queries that take this list as their source, and
                                // then the queries that take those queries as their source, and so
                                // on.
                                AddQueriesToListElementNodeItem(listToQueryMap, listElement, lastChildNode);
                            }
                            else
                            {
                                lastCreatedNode.AddLeafSorted(new TreeViewLeafItem(element.Name, Core.TreeViewLeafItemTypes.Data, element.Name) { Parent = lastCreatedNode, IconName = element.GetDisplayIcon(), Object = element, ToolTip = element.ToTypeName() });
                            }
                        }
                    }
                }
            }
            return rootNode;
        }

        /// <summary>
        /// This mirrors ToTreeViewNode but keeps only the Obdenix variable types, including a base
        /// ObdenixListElementInfo matched by exact type. Queries are mapped the same way, so a
        /// variable list can show its dependent queries.
        /// </summary>
        public static TreeViewNodeItem ToTreeViewNodeForVariables(this DataModels.DataInfo value, TreeViewNodeItem parent)
        {
            // Unlike the data root, this root does not set IsFirstItem.
            TreeViewRootNodeItem rootNode = new TreeViewRootNodeItem(@"Variables", TreeViewNodeItemTypes.VariableRoot)
            {
                Parent = parent,
                ToolTip = ResourcesHelper.GetValue("DataInfoExtensions_AddVariables_variableListsToStoreData"),
            };
            LocalizationManager.SetResourceValue(LocalizationManager.Property(rootNode, rootNode.GetType().GetProperty(@"Name")), @"_General_Variables");
            if (value?.Elements != null)
            {
                DataModels.DataElementInfoCollection dataElements = value.Elements;
                Dictionary<string, List<DataModels.DataElementInfo>> flattenedTree = new Dictionary<string, List<DataModels.DataElementInfo>>();
                Dictionary<DataModels.ListElementInfo, List<DataModels.ListElementInfo>> listToQueryMap = new Dictionary<DataModels.ListElementInfo, List<DataModels.ListElementInfo>>();
                flattenedTree.Add("/", new List<DataModels.DataElementInfo>());//Temp element for root.
                IEnumerable<DataModels.DataElementInfo> filteredElements = dataElements.Where(e => !e.Name.IsNullOrEmpty());
                foreach (DataModels.DataElementInfo element in filteredElements)
                {
                    if (element is DataModels.QueryListElementInfo queryList)
                    {
                        DataModels.QueryListElementAppliedStepAddSourceInfo source = queryList.AppliedSteps.FirstOrDefault(s => s is DataModels.QueryListElementAppliedStepAddSourceInfo) as DataModels.QueryListElementAppliedStepAddSourceInfo;
                        if (source != null && source.Source.IsNotNullOrWhiteSpace())
                        {
                            // The same null-source rule applies here: a query whose source name
                            // does not resolve to a list is not linked to any source.
                            DataModels.ListElementInfo nodeCollection = dataElements[source.Source] as DataModels.ListElementInfo;
                            if (nodeCollection != null && listToQueryMap.TryGetValue(nodeCollection, out List<DataModels.ListElementInfo> queryNodes))
                            {
                                queryNodes.Add(element as DataModels.ListElementInfo);
                            }
                            else if (nodeCollection != null)
                            {
                                listToQueryMap.Add(nodeCollection, new List<DataModels.ListElementInfo> { element as DataModels.ListElementInfo });
                            }
                        }
                    }

                    // Base variable lists need an exact type match, while the string, boolean and
                    // number variable types are matched with `is`, so their subclasses are
                    // included too.
                    if (element.GetType() == typeof(DataModels.ObdenixListElementInfo) || element is DataModels.ObdenixStringElementInfo || element is DataModels.ObdenixBooleanElementInfo || element is DataModels.ObdenixNumberElementInfo)
                    {
                        string path = @"/" + TreePathHelper.Normalize(element.Path);
                        if (flattenedTree.ContainsKey(path))
                        {
                            flattenedTree[path].Add(element);
                        }
                        else
                        {
                            flattenedTree.Add(path, new List<DataModels.DataElementInfo> { element });
                        }
                    }
                }
                if (flattenedTree.Count > 0)
                {
                    foreach (KeyValuePair<string, List<DataModels.DataElementInfo>> item in flattenedTree)
                    {
                        TreeViewNodeItem lastCreatedNode = rootNode;
                        //Don't create group for root item. Key is set to / for root node.
                        if (item.Key != @"/")
                        {
                            string[] nodes = item.Key.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                            for (int i = 0; i < nodes.Length; i++)
                            {
                                string pathSegment = nodes[i];
                                if (!lastCreatedNode.Name.Equals(pathSegment, StringComparison.OrdinalIgnoreCase))
                                {
                                    TreeViewNodeItem existingChildNode = lastCreatedNode.Children.OfType<TreeViewNodeItem>().FirstOrDefault(n => n.Name.Equals(pathSegment, StringComparison.OrdinalIgnoreCase));
                                    if (existingChildNode != null)
                                    {
                                        lastCreatedNode = existingChildNode;
                                        continue;
                                    }
                                }

                                // Create path for navigation
                                System.Text.StringBuilder pathBuilder = new System.Text.StringBuilder();
                                for (int j = 0; j <= i; j++)
                                {
                                    pathBuilder.Append(nodes[j]).Append(@"/");
                                }

                                // Create TreeNode object
                                TreeViewNodeItem tempNode = new TreeViewNodeItem(pathSegment, TreeViewNodeItemTypes.VariableFolder, pathBuilder.ToString().TrimEnd('/')) { Parent = lastCreatedNode, IsExpanded = false, };
                                SetPackageExplorerItemInfo(tempNode, TreeViewNodeItemTypes.VariableFolder);
                                lastCreatedNode.AddNodeSorted(tempNode);
                                lastCreatedNode = tempNode;
                            }
                        }

                        foreach (DataModels.DataElementInfo element in item.Value)
                        {
                            if (element is DataModels.ListElementInfo listElement)
                            {
                                // Variable lists use the VariableNode type, but their queries are
                                // attached in the same way as data lists.
                                TreeViewNodeItem lastChildNode = new TreeViewNodeItem(element.Name, TreeViewNodeItemTypes.VariableNode, element.Name) { Parent = lastCreatedNode, IconName = element.GetDisplayIcon(), Object = element, IsExpanded = false, ToolTip = element.ToTypeName() };
                                lastCreatedNode.AddNodeSorted(lastChildNode);
                                AddQueriesToListElementNodeItem(listToQueryMap, listElement, lastChildNode);
                            }
                            else
                            {
                                lastCreatedNode.AddLeafSorted(new TreeViewLeafItem(element.Name, Core.TreeViewLeafItemTypes.Variable, element.Name) { Parent = lastCreatedNode, IconName = element.GetDisplayIcon(), Object = element, ToolTip = element.ToTypeName() });
                            }
                        }
                    }
                }
            }

            return rootNode;
        }

        /// <summary>
        /// Looks up the stored info through the main window's dispatcher helper, first by node type
        /// and then by the node's Data string. A null anywhere in the chain, or a missing key,
        /// leaves PackageExplorerItemInfo unchanged.
        /// </summary>
        private static void SetPackageExplorerItemInfo(TreeViewNodeItem tempNode, TreeViewNodeItemTypes nodeType)
        {
            MainWindow.Current.TryRunWithDispatcher(() =>
            {
                // The `is` pattern checks the whole chain for null and also requires the value to
                // be this exact dictionary shape before the two key lookups are made.
                if (MainWindow.Current?.ViewModel?.Package?.PackageExplorerInfo?.PackageExplorerFoldersInfo is Dictionary<TreeViewNodeItemTypes, Dictionary<string, DataModels.PackageExplorerItemInfo>> packageDictionary && packageDictionary.TryGetValue(nodeType, out Dictionary<string, DataModels.PackageExplorerItemInfo> folderInfo) && folderInfo.TryGetValue(tempNode.Data, out DataModels.PackageExplorerItemInfo info))
                {
                    tempNode.PackageExplorerItemInfo = info;
                }
            });

        }

        /// <summary>
        /// Each query node is passed back in as a source, so chains nest. If list L feeds Q1 and Q1
        /// feeds Q2, the result is L &gt; Q1 &gt; Q2. Recursion stops at a list that has no entry
        /// in the map.
        /// </summary>
        private static void AddQueriesToListElementNodeItem(IDictionary<DataModels.ListElementInfo, List<DataModels.ListElementInfo>> listToQueryMap, DataModels.ListElementInfo listElement, TreeViewNodeItem listElementNodeItem)
        {
            if (listToQueryMap.TryGetValue(listElement, out List<DataModels.ListElementInfo> queryListElementInfos))
            {
                foreach (DataModels.ListElementInfo queryInfo in queryListElementInfos)
                {
                    // Query nodes get no ToolTip, unlike list nodes and leaves.
                    TreeViewNodeItem queryNodeItem = new TreeViewNodeItem(queryInfo.Name, TreeViewNodeItemTypes.QueryNode, queryInfo.Name) { Parent = listElementNodeItem, IconName = queryInfo.GetDisplayIcon(), Object = queryInfo, IsExpanded = false };
                    listElementNodeItem.AddNodeSorted(queryNodeItem);
                    AddQueriesToListElementNodeItem(listToQueryMap, queryInfo, queryNodeItem);
                }
            }
        }
    }
}
