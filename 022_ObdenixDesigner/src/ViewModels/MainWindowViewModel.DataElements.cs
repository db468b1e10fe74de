using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Obdenix.Common;
using Obdenix.Common.Helpers;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.ViewModels
{
	/// <summary>
	/// Defines a <see cref="ViewModelBase"/> for the <see cref="MainWindow"/>.
	/// </summary>
	internal partial class MainWindowViewModel : ViewModelBase
	{
		#region Methods
		/// <summary>
		/// Updates the icon of the languages.
		/// </summary>
		public void UpdateLanguageIcon ()
			{
			// Languages other than these three keep the current icon, though the selection below
			// is still synced.
			switch (SelectedLanguage.Name)
				{
				case "en-US":
					MainWindow.Current.cbLanguages.Icon = "pb_icon_flag_gb";
					MainWindow.Current.cbLanguagesSideBar.Icon = "pb_icon_flag_gb";
					break;
				case "de":
					MainWindow.Current.cbLanguages.Icon = "pb_icon_flag_de";
					MainWindow.Current.cbLanguagesSideBar.Icon = "pb_icon_flag_de";
					break;
				case "zh-CN":
					MainWindow.Current.cbLanguages.Icon = "pb_icon_flag_ch";
					MainWindow.Current.cbLanguagesSideBar.Icon = "pb_icon_flag_ch";
					break;
				}

			MainWindow.Current.cbLanguages.SelectedItem = SelectedLanguage;
			MainWindow.Current.cbLanguagesSideBar.SelectedItem = SelectedLanguage;
			}

		/// <summary>
		/// Updates the display name of all <see cref="TreeViewBaseItem"/>s in <see cref="PackageExplorerItems"/>.
		/// </summary>
		public void UpdatePackageExplorerItemLanguage ()
			{
			if (PackageExplorerItems == null)
				{
				return;
				}

			foreach (TreeViewNodeItem childItem in PackageExplorerItems)
				{
				UpdatePackageExplorerItemLanguage(childItem);
				}
			}

		/// <summary>
		/// Updates the display name of all child <see cref="TreeViewBaseItem"/>s.
		/// </summary>
		/// <param name="item">The current <see cref="TreeViewBaseItem"/> to update.</param>
		private void UpdatePackageExplorerItemLanguage (TreeViewBaseItem item)
			{
			if (item.Object is ControlInfo controlInfo)
				{
				item.Name = controlInfo.GetDisplayName(true, false, true);
				}
			else if (item.Object is DataElementInfo dataElementInfo)
				{
				item.Name = dataElementInfo.Name;
				}

			// Notifies on Object so bindings that derive text or icons from it refresh even when
			// the object itself is unchanged.
			item.RaisePropertyChanged(nameof(TreeViewBaseItem.Object));

			if (item is TreeViewNodeItem nodeItem)
				{
				foreach (TreeViewBaseItem childItem in nodeItem.GetDescendants())
					{
					UpdatePackageExplorerItemLanguage(childItem);
					}
				}
			}

		/// <summary>
		/// Creates new folder in temp folder path for the package.
		/// </summary>
		/// <param name="package">The <see cref="PackageInfo"/> instance.</param>
		private void CreateNewTempPackageFolder (PackageInfo package)
			{
			CreateNewTempPackageFolder(package, null, null);
			}

		/// <summary>
		/// Creates new folder in temp folder path for the package.
		/// </summary>
		/// <param name="package">The <see cref="PackageInfo"/> instance.</param>
		/// <param name="actionToRetrieveTempFolderPath">The <see cref="Func{String}"/> to obtain the full path of the temporary package folder, otherwise <see langword="null"/> to use the standard path.</param>
		/// <param name="perResourceHandler">The <see cref="Func{String, String, String}"/> to apply actions for each resource, otherwise <see langword="null"/>.</param>
		private void CreateNewTempPackageFolder (PackageInfo package, Func<string> actionToRetrieveTempFolderPath, Func<string, string, string> perResourceHandler)
			{
			// Delete existing temp folder before creating a new one because resources can be changed between package generations
			DeleteCurrentTempPackageFolder();

			// A null path from the helper leaves both folder properties null, so the resources
			// path is only derived when a folder exists.
			string tempFolderPath = PackageHelper.CreateTempFolder(package, actionToRetrieveTempFolderPath, perResourceHandler);
			TempPackageFolderPath = tempFolderPath;
			TempPackageResourcesFolderPath = TempPackageFolderPath == null ? null : Path.Combine(tempFolderPath, "Resources");
			}

		/// <summary>
		/// Deletes the currently used temporary package folder.
		/// </summary>
		public void DeleteCurrentTempPackageFolder ()
			{
			// Deletion failures are swallowed so the autosave file and both path properties are
			// still cleared; a folder that could not be removed is then no longer tracked.
			this.TryRun(() =>
			{
				if (!TempPackageFolderPath.IsNullOrEmpty())
					{
					Directory.Delete(TempPackageFolderPath, true);
					}
			}, null, false);

			ClearAutoSave();
			TempPackageFolderPath = null;
			TempPackageResourcesFolderPath = null;
			}

		/// <summary>
		/// Deletes the autosave file if it exists and clears the <see cref="AutoSaveFilePath"/> property.
		/// </summary>
		public void ClearAutoSave ()
			{
			if (File.Exists(AutoSaveFilePath))
				{
				// The open state stream is disposed before the delete because an open handle on
				// the autosave file would make File.Delete fail.
				if (AutoSaveFilePathOpenStateStream != null)
					{
					AutoSaveFilePathOpenStateStream.Dispose();
					}

				File.Delete(AutoSaveFilePath);
				}

			// The property is cleared even when no file existed, so a later ClearAutoSave is a
			// no-op.
			AutoSaveFilePath = null;
			}

		/// <summary>
		/// Adds a new data element in the data area.
		/// </summary>
		/// <param name="element">The <see cref="DataElementInfo"/> to add.</param>
		/// <param name="treeViewNodeItem">The <see cref="TreeViewNodeItem"/> representing the data element.</param>
		/// <returns>The added <see cref="TreeViewBaseItem"/>.</returns>
		public TreeViewBaseItem AddData (DataElementInfo element, TreeViewNodeItem treeViewNodeItem)
			{
			element.ThrowIfNull(nameof(element));
			treeViewNodeItem.ThrowIfNull(nameof(treeViewNodeItem));

			element.Path = treeViewNodeItem.Data;

			if (Package.Data.Elements.AddOrUpdate(element))
				{
				string itemName = element.Name;

				if (element is ListElementInfo)
					{
					TreeViewNodeItem newNode = new TreeViewNodeItem(itemName, TreeViewNodeItemTypes.Data, element.Name)
					{
						Parent = treeViewNodeItem,
						IconName = element.GetDisplayIcon(),
						Object = element,
						IsExpanded = false,
						ToolTip = element.ToTypeName()
					};

					treeViewNodeItem.AddNodeSorted(newNode);
					return newNode;
					}
				else
					{
					TreeViewLeafItem newLeaf = new TreeViewLeafItem(itemName, TreeViewLeafItemTypes.Data, element.Name)
					{
						Parent = treeViewNodeItem,
						IconName = element.GetDisplayIcon(),
						Object = element,
						ToolTip = element.ToTypeName()
					};

					treeViewNodeItem.AddLeafSorted(newLeaf);
					return newLeaf;
					}
				}

			return null;
			}

		/// <summary>
		/// Adds a new variable element in the variable area.
		/// </summary>
		/// <param name="element">The <see cref="DataElementInfo"/> to add.</param>
		/// <param name="treeViewNodeItem">The <see cref="TreeViewNodeItem"/> representing the data element.</param>
		/// <returns>The added <see cref="TreeViewBaseItem"/>.</returns>
		public TreeViewBaseItem AddVariable (DataElementInfo element, TreeViewNodeItem treeViewNodeItem)
			{
			element.ThrowIfNull(nameof(element));
			treeViewNodeItem.ThrowIfNull(nameof(treeViewNodeItem));

			element.Path = treeViewNodeItem.Data;

			if (!Package.Data.Elements.AddOrUpdate(element))
				{
				return null;
				}

			string itemName = element.Name;

			if (element is ListElementInfo)
				{
				TreeViewNodeItem newNode = new TreeViewNodeItem(itemName, TreeViewNodeItemTypes.VariableNode, element.Name)
				{
					Parent = treeViewNodeItem,
					IconName = element.GetDisplayIcon(),
					Object = element,
					IsExpanded = false,
					ToolTip = element.ToTypeName()
				};

				treeViewNodeItem.AddNodeSorted(newNode);
				return newNode;
				}
			else
				{
				TreeViewLeafItem newLeaf = new TreeViewLeafItem(itemName, TreeViewLeafItemTypes.Variable, element.Name)
				{
					Parent = treeViewNodeItem,
					IconName = element.GetDisplayIcon(),
					Object = element,
					ToolTip = element.ToTypeName()
				};

				treeViewNodeItem.AddLeafSorted(newLeaf);
				return newLeaf;
				}
			}

		/// <summary>
		/// Adds a new hubflow in the flow area.
		/// </summary>
		/// <param name="flow">The <see cref="FlowInfo"/> to add.</param>
		/// <param name="treeViewNodeItem">The <see cref="TreeViewNodeItem"/> representing the hubflow.</param>
		/// <returns>The added <see cref="TreeViewBaseItem"/>.</returns>
		public TreeViewBaseItem AddHubflow (FlowInfo flow, TreeViewNodeItem treeViewNodeItem)
			{
			flow.ThrowIfNull(nameof(flow));
			treeViewNodeItem.ThrowIfNull(nameof(treeViewNodeItem));

			Package.Flows.Add(flow);

			TreeViewLeafItem newLeaf = new TreeViewLeafItem(flow.Name, TreeViewLeafItemTypes.Hubflow)
			{
				Parent = treeViewNodeItem,
				IconName = "pb_icon_flows",
				Data = flow.Name,
				Object = flow
			};

			treeViewNodeItem.AddLeafSorted(newLeaf);

			return newLeaf;
			}

		/// <summary>
		/// Duplicates a new hubflow in the structure.
		/// </summary>
		/// <param name="item">The <see cref="FlowInfo"/> to duplicate.</param>
		/// <param name="copiedItem">The new created <see cref="TreeViewBaseItem"/> if the duplication was successful; otherwise <see langword="null"/>.</param>
		/// <param name="name">The new name of the duplicated item.</param>
		/// <returns><see langword="true"/> if the item be renamed successfully; otherwise <see langword="false"/>.</returns>
		public bool DuplicateHubflow (TreeViewBaseItem item, out TreeViewBaseItem copiedItem, string name)
			{
			FlowInfo sourceFlow = Package.Flows[item.Data];

			if (sourceFlow != null)
				{
				FlowInfo targetFlow = sourceFlow.Clone() as FlowInfo;
				// A fresh ID keeps the copy from sharing identity with the source flow.
				targetFlow.ID = Guid.NewGuid();
				targetFlow.Name = name;

				if (item is TreeViewLeafItem)
					{
					copiedItem = new TreeViewLeafItem(targetFlow.Name, TreeViewLeafItemTypes.Hubflow, targetFlow.Name)
					{
						Parent = item.Parent,
						IconName = "pb_icon_flows",
						Data = targetFlow.Name,
						Object = targetFlow,
					};
					}
				else
					{
					throw new NotSupportedException();
					}

				Package.Flows.Add(targetFlow);

				TreeViewNodeItem parent = item.Parent;

				if (parent != null)
					{
					parent.AddLeafSorted((TreeViewLeafItem) copiedItem);
					}

				return true;
				}

			copiedItem = null;

			return false;
			}

		/// <summary>
		/// Deletes hubflow at given <see cref="TreeViewLeafItem"/>.
		/// </summary>
		/// <param name="treeViewLeafItem">The <see cref="TreeViewLeafItem"/> representing the hubflow.</param>
		/// <returns><see langword="true"/> if the item be deleted successfully; otherwise <see langword="false"/>.</returns>
		public bool DeleteHubflow (TreeViewLeafItem treeViewLeafItem)
			{
			treeViewLeafItem.ThrowIfNull(nameof(treeViewLeafItem));

			FlowInfo flow = treeViewLeafItem.Object as FlowInfo;

			if (flow == null)
				{
				return false;
				}

			Package.Flows.Remove(flow);

			treeViewLeafItem.Parent.Children.Remove(treeViewLeafItem);

			return true;
			}

		/// <summary>
		/// Adds new queries for sub elements into given <see cref="TreeViewNodeItem.Children"/>.
		/// </summary>
		/// <param name="node">The <see cref="TreeViewNodeItem"/> representing the 1st level queries.</param>
		/// <param name="subElementInfos">The subqueries defined by an ordered list of tuple.</param>
		public void AddSubQueries (TreeViewNodeItem node, TupleList<DataElementInfo, int> subElementInfos)
			{
			int index = 0;

			AddSubQueries(node, subElementInfos, 1, ref index);
			}

		/// <summary>
		/// Adds new queries for sub elements into given <see cref="TreeViewNodeItem.Children"/>.
		/// </summary>
		/// <param name="node">The <see cref="TreeViewNodeItem"/> representing the current level queries.</param>
		/// <param name="subElementInfos">The subqueries defined by an ordered list of tuple.</param>
		/// <param name="level">The current processed level.</param>
		/// <param name="index">The index of the item of the <paramref name="subElementInfos"/> list currently being processed.</param>
		public void AddSubQueries (TreeViewNodeItem node, TupleList<DataElementInfo, int> subElementInfos, int level, ref int index)
			{
			// Remembers the last query created at this level so that following entries with a
			// higher level become its children.
			TreeViewNodeItem sourceNode = null;

			// The list is a flattened tree in depth-first order, each entry carrying its depth.
			// Example: levels 1, 2, 2, 1 give two top queries, the first with two subqueries. The
			// shared index advances across recursion so each entry is consumed exactly once.
			while (index < subElementInfos.Count)
				{
				Tuple<DataElementInfo, int> tuple = subElementInfos[index];
				int tupleLevel = tuple.Item2;

				// A lower level ends this recursion and hands the same index back to the caller's
				// level.
				if (tupleLevel < level)
					{
					// Current element info level is below required level. Therefore go one level back.
					break;
					}
				else if (tupleLevel == level)
					{
					DataElementInfo dataElementInfo = tuple.Item1;

					// Renames before insertion because AddOrUpdate would otherwise update the
					// existing element of the same name instead of adding a new one.
					if (Package.Data.Elements[dataElementInfo.Name ?? string.Empty] != null) // If the node already exists.
						{
						// Generate a unique name.
						dataElementInfo.Name = NameHelper.CreateUniqueName(dataElementInfo.Name, Package.Data.Elements.Select(s => s.Name).ToArray());
						}

					if (dataElementInfo is QueryListElementInfo queryListElementInfo && // Query.
						queryListElementInfo.AppliedSteps is not null && queryListElementInfo.AppliedSteps.Count > 0) // Has steps.
						{
						// Only queries whose first step adds a source are added, and that source
						// is rewired to the parent node's element, so the copy reads from its new
						// parent instead of the original.
						if (node.Object is DataElementInfo sourceDataElementInfo && // Source is data.
							queryListElementInfo.AppliedSteps[0] is QueryListElementAppliedStepAddSourceInfo addSourceInfoStep) // First step specified.
							{
							// Update source.
							addSourceInfoStep.Source = sourceDataElementInfo.Name;

							// If the row count is delivered by a connection at run time the element will be calculated in the add node call so we switch state to 'Calculated'.
							if (queryListElementInfo.ReloadState == Common.DataReload.ReloadState.NotYetCalculated)
								{
								queryListElementInfo.ReloadState = Common.DataReload.ReloadState.Calculated;
								}

							sourceNode = AddQuery(queryListElementInfo, node);
							}
						}

					// Entries that are not added still advance the index; their deeper children
					// are then skipped only if no earlier sibling created a sourceNode, otherwise
					// they attach to that earlier sibling.
					index++;
					}
				else
					{
					// With no sourceNode a deeper entry has no parent to attach to, so it is
					// consumed and skipped.
					if (sourceNode is not null)
						{
						// Add sub queries from next level.
						AddSubQueries(sourceNode, subElementInfos, level + 1, ref index);
						}
					else
						{
						index++;
						}
					}
				}
			}

		/// <summary>
		/// Moves a data variable to another folder.
		/// </summary>
		/// <param name="sourceLeafItem">The <see cref="TreeViewLeafItem"/> representing the data variable.</param>
		/// <param name="targetNodeItem">The target <see cref="TreeViewNodeItem"/>.</param>
		public void MoveData (TreeViewBaseItem sourceLeafItem, TreeViewNodeItem targetNodeItem)
			{
			sourceLeafItem.ThrowIfNull(nameof(sourceLeafItem));
			targetNodeItem.ThrowIfNull(nameof(targetNodeItem));

			// The names are swapped relative to their meaning: the first holds the target path,
			// the second the current parent's path. Null and empty paths compare equal, so the
			// root counts as one folder.
			string sourceNodeDataPath = targetNodeItem.Data ?? string.Empty;
			string targetNodeDataPath = sourceLeafItem.Parent.Data ?? string.Empty;

			if (!sourceNodeDataPath.Equals(targetNodeDataPath))
				{
				sourceLeafItem.Parent?.Children.Remove(sourceLeafItem);
				targetNodeItem.Children.Add(sourceLeafItem);
				sourceLeafItem.Parent = targetNodeItem;

				// The element's Path must follow the tree move; the element is looked up by the
				// item's Data, which holds its name.
				Package.Data.Elements[sourceLeafItem.Data].Path = targetNodeItem.Data ?? string.Empty;
				}
			}

		/// <summary>
		/// Adds a new folder to the data area.
		/// </summary>
		/// <param name="treeViewNodeItem">The <see cref="TreeViewNodeItem"/> representing the current selected node where to save the new folder.</param>
		/// <param name="folderName">The given folder name.</param>
		public void AddDataFolder (TreeViewNodeItem treeViewNodeItem, string folderName)
			{
			treeViewNodeItem.ThrowIfNull(nameof(treeViewNodeItem));

			// An empty or whitespace parent path denotes the root, so the folder path has no
			// leading slash. Example: parent "a/b" and name "c" give "a/b/c"; root and "c" give
			// "c".
			string path = treeViewNodeItem.Data.IsNullOrWhiteSpace() ? folderName : treeViewNodeItem.Data + '/' + folderName;
			TreeViewNodeItem openTreeViewNodeItem = new TreeViewNodeItem(folderName, TreeViewNodeItemTypes.DataFolder, path)
			{
				Parent = treeViewNodeItem,
				IsSelected = true,
				IsExpanded = true
			};

			treeViewNodeItem.AddNodeSorted(openTreeViewNodeItem);
			}

		/// <summary>
		/// Moves all data variables and folders to the parent folder.
		/// </summary>
		/// <param name="treeViewNodeItem">The <see cref="TreeViewNodeItem"/> representing the current selected data folder.</param>
		public void MoveDataToTheParentFolder (TreeViewNodeItem treeViewNodeItem)
			{
			TreeViewNodeItem parentNodeItem = treeViewNodeItem.Parent;

			// Iterates over a snapshot because MoveData and MoveDataFolder remove children from
			// this collection.
			foreach (TreeViewBaseItem treeViewBaseItem in treeViewNodeItem.Children.ToArray())
				{
				// Children are told apart by whether their Data names a package element; anything
				// else is treated as a folder node.
				if (Package.Data.Elements[treeViewBaseItem.Data] != null) // Data.
					{
					MoveData(treeViewBaseItem, parentNodeItem);
					}
				else // Folder.
					{
					TreeViewNodeItem dataFolderNode = treeViewBaseItem as TreeViewNodeItem;
					MoveDataFolder(dataFolderNode, parentNodeItem);
					}
				}
			}

		/// <summary>
		/// Moves a data folder to another folder.
		/// </summary>
		/// <param name="sourceNodeItem">The <see cref="TreeViewNodeItem"/> representing the selected data folder which should be moved.</param>
		/// <param name="targetNodeItem">The target <see cref="TreeViewNodeItem"/>.</param>
		public void MoveDataFolder (TreeViewNodeItem sourceNodeItem, TreeViewNodeItem targetNodeItem)
			{
			sourceNodeItem.ThrowIfNull(nameof(sourceNodeItem));
			targetNodeItem.ThrowIfNull(nameof(targetNodeItem));

			// TrimStart drops the leading slash when the target is the root with empty or null
			// Data. Example: target "a" and folder "x" give "a/x"; root and "x" give "x".
			string targetAndSourceNodeHybridPath = (targetNodeItem.Data + '/' + sourceNodeItem.Name).TrimStart('/');

			// Equal paths mean the folder already sits under the target, so nothing moves.
			if (targetAndSourceNodeHybridPath != sourceNodeItem.Data)
				{
				// Refuses to move a folder into itself or its own subtree, which would detach it
				// from the tree. The check is a plain prefix test, so a sibling such as "ab" under
				// source "a" is also refused.
				if (!(targetNodeItem.Data?.StartsWith(sourceNodeItem.Data) ?? false))
					{
					sourceNodeItem.Parent?.Children.Remove(sourceNodeItem);
					targetNodeItem.Children.Add(sourceNodeItem);
					// Data is updated before the children are walked because their new paths are
					// built from it.
					sourceNodeItem.Data = targetAndSourceNodeHybridPath;
					sourceNodeItem.Parent = targetNodeItem;

					MoveDataFolderChildren(sourceNodeItem);
					}
				}
			}

		/// <summary>
		/// Moves all data variable and folder which are contained in the data folder representing by the given <see cref="TreeViewNodeItem"/>.
		/// </summary>
		/// <param name="sourceNodeItem">The <see cref="TreeViewNodeItem"/> of a data folder whose contained data variables and data folders should be moved.</param>
		public void MoveDataFolderChildren (TreeViewNodeItem sourceNodeItem)
			{
			sourceNodeItem.ThrowIfNull(nameof(sourceNodeItem));

			// Element paths are rewritten to the folder path and subfolder paths are rebuilt from
			// it, recursively, so the whole subtree follows a move.
			foreach (TreeViewBaseItem treeViewBaseItem in sourceNodeItem.Children.ToArray())
				{
				DataElementInfo dataElementInfo = Package.Data.Elements[treeViewBaseItem.Data];
				if (dataElementInfo != null)
					{
					dataElementInfo.Path = sourceNodeItem.Data ?? string.Empty;
					}
				else
					{
					TreeViewNodeItem node = treeViewBaseItem as TreeViewNodeItem;
					node.Data = (sourceNodeItem.Data + '/' + node.Name).TrimStart('/');

					MoveDataFolderChildren(node);
					}
				}
			}

		/// <summary>
		/// Deletes the <see cref="DataElementInfo"/> at given <see cref="TreeViewBaseItem"/>.
		/// </summary>
		/// <param name="item">The <see cref="TreeViewBaseItem"/> representing the selected data variable.</param>
		public void DeleteData (TreeViewBaseItem item)
			{
			DataElementInfo data = Package.Data.Elements[item.Data];

			// Search for a script, which was previously updated by "RefreshDataAfterScriptLoaded" and delete it with it's children.
			TreeViewNodeItem rootNode = PackageExplorerItems.FirstOrDefault(t => t.Type == TreeViewNodeItemTypes.Root);
			// The refreshed script is found before the element is removed, matched by its name
			// equal to the element's name.
			TreeViewLeafItem refreshedScript = rootNode?.GetSpecialItems(TreeViewLeafItemTypes.RefreshedScript)?.FirstOrDefault(rs => rs.Name.Equals(item.Data));

			if (data != null && Package.Data.Elements.Remove(data))
				{
				item.Parent?.Children.Remove(item);

				if (refreshedScript != null)
					{
					DeleteScript(refreshedScript);
					}

				// Removing an element can leave connections without users, so these are pruned
				// after every delete.
				Package.Connections.CleanUnreferenced();
				}
			}

		/// <summary>
		/// Deletes the <see cref="DataElementInfo"/> at given <see cref="TreeViewBaseItem"/> with its children (entire Tree).
		/// </summary>
		/// <param name="item">The <see cref="TreeViewBaseItem"/> representing the data variable.</param>
		public void DeleteDataWithChildren (TreeViewBaseItem item)
			{
			if (item is TreeViewNodeItem node && node.Children.Count > 0)
				{
				// Descendants are deleted children first and from a snapshot, so each deletion
				// acts on an item whose subtree is already gone and the live tree is not
				// enumerated while it shrinks.
				IEnumerable<TreeViewBaseItem> sortedChildNodes = node.GetDescendantsWithChildrenFirst().ToArray();

				foreach (TreeViewBaseItem child in sortedChildNodes)
					{
					DeleteData(child);
					}
				}

			DeleteData(item);
			}

		/// <summary>
		/// Determines whether the given data folder and its child data folders contain no data elements in use.
		/// </summary>
		/// <param name="treeViewNodeItem">The <see cref="TreeViewNodeItem"/> representing the data folder.</param>
		/// <returns><see langword="true"/> if no data element in the data folder or one of its child data folders is used by a control or a query; otherwise <see langword="false"/>.</returns>
		public bool IsDataFolderEmpty (TreeViewNodeItem treeViewNodeItem)
			{
			// A folder counts as empty when no contained element is used by a control or query;
			// unused elements do not make it non-empty.
			foreach (TreeViewBaseItem treeViewBaseItem in treeViewNodeItem.Children.ToArray())
				{
				DataElementInfo dataElementInfo = Package.Data.Elements[treeViewBaseItem.Data];
				if (dataElementInfo != null)
					{
					// Data element
					if (Package.IsDataElementUsedByControl(dataElementInfo) || Package.IsDataElementUsedByQuery(dataElementInfo))
						{
						return false;
						}
					}
				else
					{
					// Sub folder
					TreeViewNodeItem node = treeViewBaseItem as TreeViewNodeItem;
					if (!IsDataFolderEmpty(node))
						{
						return false;
						}
					}
				}

			return true;
			}

		/// <summary>
		/// Determines whether the given script folder is empty or contains only empty script folders.
		/// </summary>
		/// <param name="node">The <see cref="TreeViewNodeItem"/> representing the script folder.</param>
		/// <returns><see langword="true"/> if neither the script folder nor one of its child script folders contains a script; otherwise <see langword="false"/>.</returns>
		public bool IsScriptFolderEmpty (TreeViewNodeItem node)
			{
			// Check if it contains any script files
			foreach (object item in node.Children)
				{
				if (item is TreeViewLeafItem)
					{
					// A script element has been found.
					return false;
					}
				else if (item is TreeViewNodeItem subNode)
					{
					if (!IsScriptFolderEmpty(subNode))
						{
						return false;
						}
					}
				}

			return true;
			}

		/// <summary>
		/// Deletes the <see cref="DataElementInfo"/> at given <see cref="TreeViewNodeItem"/>.
		/// </summary>
		/// <param name="treeViewNodeItem">The <see cref="TreeViewNodeItem"/> representing a data folder.</param>
		/// <returns><see langword="true"/> if the data folder be deleted successfully; otherwise <see langword="false"/>.</returns>
		public bool DeleteDataFolder (TreeViewNodeItem treeViewNodeItem)
			{
			try
				{
				// Folder nodes themselves are not removed here; only the elements they contain are
				// deleted, recursively.
				foreach (TreeViewBaseItem item in treeViewNodeItem.Children.ToArray())
					{
					if (item is TreeViewLeafItem leafItem) // Data.
						{
						DeleteData(leafItem);
						}
					else // Folder.
						{
						DeleteDataFolder(item as TreeViewNodeItem);
						}
					}

				return true;
				}
			catch (System.IO.IOException)
				{
				return false;
				}
			}

		/// <summary>
		/// Duplicates the <see cref="DataElementInfo"/> at given <see cref="TreeViewBaseItem"/>.
		/// </summary>
		/// <param name="item">The <see cref="TreeViewBaseItem"/> representing the data variable.</param>
		/// <param name="copiedItem">The new created <see cref="TreeViewBaseItem"/> if the duplication was successful; otherwise <see langword="null"/>.</param>
		/// <param name="name">The new name of the duplicated item.</param>
		/// <returns><see langword="true"/> if the item be renamed successfully; otherwise <see langword="false"/>.</returns>
		public bool DuplicateData (TreeViewBaseItem item, out TreeViewBaseItem copiedItem, string name)
			{
			DataElementInfo sourceData = Package.Data.Elements[item.Data];
			if (sourceData != null)
				{
				DataElementInfo targetData = sourceData.Clone() as DataElementInfo;

				// The copy's reload state is adjusted so it is not left as not yet calculated;
				// queries become calculated, other reloadable lists are marked as not calculated
				// because the tree is disabled. The order matters if a query type is also
				// reloadable, since the first matching case wins.
				switch (targetData)
					{
					case QueryListElementInfo targetQueryData when targetQueryData.ReloadState == Common.DataReload.ReloadState.NotYetCalculated:
						targetQueryData.ReloadState = Common.DataReload.ReloadState.Calculated;
						break;
					case ReloadableListElementInfo targetReloadableElement when targetReloadableElement.ReloadState == Common.DataReload.ReloadState.NotYetCalculated:
						targetReloadableElement.ReloadState = Common.DataReload.ReloadState.NotYetCalculatedBecauseTreeDisabled;
						break;
					}

				targetData.Name = name;

				// Event scripts refer to their element by name, so they are repointed to the copy
				// after the rename.
				foreach (DataEventScriptInfo scriptInfo in targetData.Events)
					{
					scriptInfo.DataElementInfoName = targetData.Name;
					}

				if (item is TreeViewLeafItem sourceLeafItem)
					{
					TreeViewLeafItemTypes itemType = sourceLeafItem.Type == TreeViewLeafItemTypes.Variable ? TreeViewLeafItemTypes.Variable : TreeViewLeafItemTypes.Data;

					copiedItem = new TreeViewLeafItem(targetData.Name, itemType, targetData.Name)
					{
						Parent = item.Parent,
						IconName = targetData.GetDisplayIcon(),
						Object = targetData,
						ToolTip = targetData.ToTypeName()
					};
					}
				else if (item is TreeViewNodeItem sourceNodeItem)
					{
					TreeViewNodeItemTypes itemType = sourceNodeItem.Type == TreeViewNodeItemTypes.VariableNode ? TreeViewNodeItemTypes.VariableNode : TreeViewNodeItemTypes.Data;

					copiedItem = new TreeViewNodeItem(targetData.Name, itemType, targetData.Name)
					{
						Parent = item.Parent,
						IconName = targetData.GetDisplayIcon(),
						Object = targetData,
						ToolTip = targetData.ToTypeName()
					};
					}
				else
					{
					throw new NotSupportedException();
					}

				// The tree item is only attached when the element was stored; on failure
				// copiedItem is still set but not added.
				if (!Package.Data.Elements.AddOrUpdate(targetData))
					{
					return false;
					}

				// Unlike the add methods, the copy is appended rather than inserted sorted.
				item.Parent?.Children.Add(copiedItem);

				return true;
				}

			copiedItem = null;

			return false;
			}

		/// <summary>
		/// Duplicates the <see cref="FunctionScriptInfo"/> at given <see cref="TreeViewBaseItem"/>.
		/// </summary>
		/// <param name="item">The <see cref="TreeViewBaseItem"/> representing the script function.</param>
		/// <param name="copiedItem">The new created <see cref="TreeViewBaseItem"/> if the duplication was successful; otherwise <see langword="null"/>.</param>
		/// <param name="name">The new name of the duplicated item.</param>
		/// <returns><see langword="true"/> if the item be renamed successfully; otherwise <see langword="false"/>.</returns>
		public bool DuplicateFunction (TreeViewBaseItem item, out TreeViewBaseItem copiedItem, string name)
			{
			FunctionScriptInfo sourceFunction = Package.FunctionScripts[item.Data];

			if (sourceFunction != null)
				{
				FunctionScriptInfo targetFunction = sourceFunction.Clone() as FunctionScriptInfo;
				targetFunction.Name = name;

				if (item is TreeViewLeafItem)
					{
					copiedItem = new TreeViewLeafItem(targetFunction.Name, TreeViewLeafItemTypes.FunctionScript, targetFunction.Name)
					{
						Parent = item.Parent,
						Object = targetFunction,
					};
					}
				else
					{
					throw new NotSupportedException();
					}

				Package.FunctionScripts.Add(targetFunction);
				item.Parent?.Children.Add(copiedItem);

				return true;
				}

			copiedItem = null;

			return false;
			}

		/// <summary>
		/// Adds a new folder to the variable area.
		/// </summary>
		/// <param name="treeViewNodeItem">The <see cref="TreeViewNodeItem"/> representing the current selected node where to save the new folder.</param>
		/// <param name="folderName">The given folder name.</param>
		public void AddVariableFolder (TreeViewNodeItem treeViewNodeItem, string folderName)
			{
			treeViewNodeItem.ThrowIfNull(nameof(treeViewNodeItem));

			string path = treeViewNodeItem.Data.IsNullOrWhiteSpace() ? folderName : treeViewNodeItem.Data + '/' + folderName;
			TreeViewNodeItem openTreeViewNodeItem = new TreeViewNodeItem(folderName, TreeViewNodeItemTypes.VariableFolder, path)
			{
				Parent = treeViewNodeItem,
				IsSelected = true,
				IsExpanded = true
			};

			treeViewNodeItem.AddNodeSorted(openTreeViewNodeItem);
			}

		/// <summary>
		/// Moves a variable to another folder.
		/// </summary>
		/// <param name="sourceBaseItem">The <see cref="TreeViewBaseItem"/> representing the variable.</param>
		/// <param name="targetNodeItem">The target <see cref="TreeViewNodeItem"/>.</param>
		public void MoveVariable (TreeViewBaseItem sourceBaseItem, TreeViewNodeItem targetNodeItem)
			{
			sourceBaseItem.ThrowIfNull(nameof(sourceBaseItem));
			targetNodeItem.ThrowIfNull(nameof(targetNodeItem));

			string sourceNodeDataPath = targetNodeItem.Data ?? string.Empty;
			string targetNodeDataPath = sourceBaseItem.Parent.Data ?? string.Empty;

			if (!sourceNodeDataPath.Equals(targetNodeDataPath))
				{
				sourceBaseItem.Parent?.Children.Remove(sourceBaseItem);
				targetNodeItem.Children.Add(sourceBaseItem);
				sourceBaseItem.Parent = targetNodeItem;

				Package.Data.Elements[sourceBaseItem.Data].Path = targetNodeItem.Data ?? string.Empty;
				}
			}

		/// <summary>
		/// Moves a variable folder to another folder.
		/// </summary>
		/// <param name="sourceNodeItem">The <see cref="TreeViewNodeItem"/> representing the selected variable folder which should be moved.</param>
		/// <param name="targetNodeItem">The target <see cref="TreeViewNodeItem"/>.</param>
		public void MoveVariableFolder (TreeViewNodeItem sourceNodeItem, TreeViewNodeItem targetNodeItem)
			{
			sourceNodeItem.ThrowIfNull(nameof(sourceNodeItem));
			targetNodeItem.ThrowIfNull(nameof(targetNodeItem));

			string targetAndSourceNodeHybridPath = (targetNodeItem.Data + '/' + sourceNodeItem.Name).TrimStart('/');

			if (targetAndSourceNodeHybridPath != sourceNodeItem.Data)
				{
				if (!(targetNodeItem.Data?.StartsWith(sourceNodeItem.Data) ?? false))
					{
					sourceNodeItem.Parent?.Children.Remove(sourceNodeItem);
					targetNodeItem.Children.Add(sourceNodeItem);
					sourceNodeItem.Data = targetAndSourceNodeHybridPath;
					sourceNodeItem.Parent = targetNodeItem;

					MoveVariableFolderChildren(sourceNodeItem);
					}
				}
			}

		/// <summary>
		/// Moves all variables and variable folders which are contained in the folder representing by the given <see cref="TreeViewNodeItem"/>.
		/// </summary>
		/// <param name="sourceNodeItem">The <see cref="TreeViewNodeItem"/> of a variable folder whose contained variable and variable folders should be moved.</param>
		public void MoveVariableFolderChildren (TreeViewNodeItem sourceNodeItem)
			{
			sourceNodeItem.ThrowIfNull(nameof(sourceNodeItem));

			foreach (TreeViewBaseItem treeViewBaseItem in sourceNodeItem.Children.ToArray())
				{
				// Unlike the data variant, children are told apart by item type; a leaf is assumed
				// to name an existing element.
				if (treeViewBaseItem is TreeViewLeafItem)
					{
					// Update the data items.
					Package.Data.Elements[treeViewBaseItem.Data].Path = sourceNodeItem.Data ?? string.Empty;
					}
				else
					{
					// Update the sub-folders.
					TreeViewNodeItem node = treeViewBaseItem as TreeViewNodeItem;
					node.Data = (sourceNodeItem.Data + '/' + node.Name).TrimStart('/');

					MoveVariableFolderChildren(node);
					}
				}
			}

		/// <summary>
		/// Adds a new query to the data or variable area.
		/// </summary>
		/// <param name="query">The <see cref="QueryListElementInfo"/> instance which should be added.</param>
		/// <param name="parentNode">The <see cref="TreeViewNodeItem"/> representing the current selected node where to save the new query.</param>
		public TreeViewNodeItem AddQuery (QueryListElementInfo query, TreeViewNodeItem parentNode)
			{
			query.ThrowIfNull(nameof(query));
			parentNode.ThrowIfNull(nameof(parentNode));

			query.Path = parentNode.Data;
			Package.Data.Elements.AddOrUpdate(query);

			// Check if all parent nodes are visible otherwise do this
			if (!parentNode.IsExpanded)
				{
				parentNode.IsExpanded = true;
				TreeViewNodeItem parent = parentNode.Parent;

				// Expands every ancestor up to, but not including, the data or variable root so
				// the new query is visible.
				while (parent != null && parent.Type != TreeViewNodeItemTypes.DataRoot && parent.Type != TreeViewNodeItemTypes.VariableRoot)
					{
					if (!parent.IsExpanded)
						{
						parent.IsExpanded = true;
						}

					parent = parent.Parent;
					}
				}

			// Create node.
			TreeViewNodeItem treeViewNodeItem = new TreeViewNodeItem(query.Name, TreeViewNodeItemTypes.QueryNode, query.Name)
			{
				Parent = parentNode,
				IconName = query.GetDisplayIcon(),
				Object = query,
				IsExpanded = false
			};

			parentNode.AddNodeSorted(treeViewNodeItem);

			return treeViewNodeItem;
			}

		/// <summary>
		/// Moves a query to another folder.
		/// </summary>
		/// <param name="sourceLeafItem">The <see cref="TreeViewLeafItem"/> representing the query.</param>
		/// <param name="targetNodeItem">The target <see cref="TreeViewNodeItem"/>.</param>
		public void MoveQuery (TreeViewLeafItem sourceLeafItem, TreeViewNodeItem targetNodeItem)
			{
			sourceLeafItem.ThrowIfNull(nameof(sourceLeafItem));
			targetNodeItem.ThrowIfNull(nameof(targetNodeItem));

			string sourceNodeDataPath = targetNodeItem.Data ?? string.Empty;
			string targetNodeDataPath = sourceLeafItem.Parent.Data ?? string.Empty;

			if (!sourceNodeDataPath.Equals(targetNodeDataPath))
				{
				sourceLeafItem.Parent?.Children.Remove(sourceLeafItem);
				targetNodeItem.Children.Add(sourceLeafItem);
				sourceLeafItem.Parent = targetNodeItem;

				Package.Data.Elements[sourceLeafItem.Data].Path = targetNodeItem.Data ?? string.Empty;
				}

			}
		#endregion
		}
	}
