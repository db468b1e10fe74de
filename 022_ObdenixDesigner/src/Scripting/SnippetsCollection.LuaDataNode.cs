/*
 * Builds the Lua snippet tree that the designer's script editor offers for data. Each method takes
 * a parent SnippetNodeItem, attaches groups, properties, methods or examples whose snippet text is
 * a Lua expression, and returns how many top-level entries it contributed, which is 0 or 1 for
 * most methods. AddLuaItemsForDataNode walks the package's data folder map and, for each data
 * element, sums the results of several per-element builders through Run, including the variable,
 * edge and time builders here. The template-parameter method reads the active template designer
 * state from ObjectContext and resolves the owning screen first, because every snippet it emits is
 * addressed through that screen's title.
 */
using Obdenix.BuildingBlocks;
using Obdenix.Common;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using System;
using System.Linq;

namespace Obdenix.Designer.Scripting
{
	internal partial class SnippetsCollection
	{
		/// <summary>
		/// Adds a group for the item currently shown in a styled list or tile collection that is
		/// being edited in the template designer. It returns 1 when the group is attached to node,
		/// and 0 when the designer is inactive, the control is another type, or no screen holds it.
		/// </summary>
		public int AddLuaItemsForDataTemplateParameters(SnippetNodeItem node)
		{
			// These three context values come from the template designer: whether it is open, the
			// control being templated, and an optional inner model that may be the one a screen
			// actually lists.
			var isActive = ObjectContext.GetCombined<bool>(ObjectContextID.TemplateDesignerActive);
			var source = ObjectContext.GetCombined<object>(ObjectContextID.TemplateDesignerSModel);
			var subsource = ObjectContext.GetCombined<object>(ObjectContextID.TemplateDesignerSubMdl);

			if (isActive && source is ControlInfo control)
			{
				if (control is ListView2Info || control is TileView2Info)
				{
					// The title and description differ only by control kind, so a tile view gets
					// the tile-collection texts and a list view gets the list texts.
					string mainGroupTitle = control is ListView2Info
						? ResourcesHelper.GetValue("SnippetsCollection_ThisStyledList")
						: ResourcesHelper.GetValue("SnippetsCollection_ThisStyledTileCollection");
					string mainGroupDescription = control is ListView2Info
						? ResourcesHelper.GetValue("SnippetsCollection_ElementsOfThisStyledList")
						: ResourcesHelper.GetValue("SnippetsCollection_ElementsOfThisStyledTileCollection");
					var mainGroupItem = new LuaMainGroupSnippetNodeItem(mainGroupTitle, mainGroupDescription, SnippetScope.ScriptBox)
					{
						ParentNode = node,
						IsExpanded = true,
					};
					// The first screen whose Controls contain either the source or the subsource
					// wins. For example, if only the subsource sits on screen "Main", screen
					// becomes "Main".
					ScreenInfo screen = null;
					foreach (var item in Package.Screens)
					{
						if (item.Controls.Contains(source) || (subsource != null && item.Controls.Contains(subsource)))
						{
							screen = item;
							break;
						}
					}

					// Without an owning screen no valid Lua path can be built. mainGroupItem
					// already points at node through ParentNode, but it is never added to
					// node.Children.
					if (screen == null)
					{
						return 0;
					}

					// The generated Lua asks the screen for the index of the row being rendered,
					// e.g. screens['Main'].getCurrentViewControlIndex(this).
					mainGroupItem.AddMethod("Loc _General_GetRowNumber_1", "Loc _General_GetTheIndexOfTheCurrentItem_", $"screens['{screen.Title}'].getCurrentViewControlIndex(this)", ReturnType.Number);

					// The element set by the template designer takes precedence, and the control's
					// own Source binding is the fallback.
					var dataElement = ObjectContext.Get<ListElementInfo>(ObjectContextID.TemplateDesignerSource);
					if (control is ListView2Info listView2 && listView2 != null)
					{
						if (dataElement == null)
						{
							// Source holds the element name in braces, so "{Temp}" becomes "Temp"
							// for the lookup. If the element found is not a ListElementInfo,
							// dataElement becomes null.
							dataElement = MainWindow.Current.ViewModel.Package.Data.Elements[listView2.Source.TrimStart('{').TrimEnd('}')] as ListElementInfo;
						}

						// The doubled braces leave a literal {0} in the template. With screen
						// "Main" it reads screens['Main'].getCurrentViewControlItem(this).{0},
						// which is handed to AddProperties.
						AddProperties(mainGroupItem, "Loc _General_TheRowOfTheDefiniedIndexOfTheList_FirstRowIsIndex0_", dataElement, $"screens['{screen.Title}'].getCurrentViewControlItem(this).{{0}}", null, null, SnippetScope.ScriptBox);
					}
					else if (control is TileView2Info tileView2 && tileView2 != null)
					{
						if (dataElement == null)
						{
							dataElement = MainWindow.Current.ViewModel.Package.Data.Elements[tileView2.Source.TrimStart('{').TrimEnd('}')] as ListElementInfo;
						}

						AddProperties(mainGroupItem, "Loc _General_TheRowOfTheDefiniedIndexOfTheList_FirstRowIsIndex0_", dataElement, $"screens['{screen.Title}'].getCurrentViewControlItem(this).{{0}}", null, null, SnippetScope.ScriptBox);
					}

					node.Children.Add(mainGroupItem);
					return 1;
				}
			}

			return 0;
		}

		/// <summary>
		/// Adds one group that lists the parameters of the function script being edited. It returns
		/// 0 when the script is not a function script or has no parameters.
		/// </summary>
		public int AddLuaItemsForDataFunctionScriptParameters(SnippetNodeItem node)
		{
			if (ScriptData is FunctionScriptInfo function && function.Parameters.Count > 0)
			{
				var mainGroupItem = node.AddMainGroup("Loc _General_FunctionScriptParameters", "Loc SnippetsCollection_AllParametersOfTheCurrentFunction_");
				mainGroupItem.IsExpanded = true;

				foreach (var parameter in function.Parameters)
				{
					// A boolean parameter gets a subgroup holding its value and a tostring()
					// conversion. Every other type becomes a single property whose CLR type comes
					// from ToClrType.
					if (parameter.ParameterType == FunctionScriptParameterType.Boolean)
					{
						var group = mainGroupItem.AddGroup(parameter.ParameterName);
						group.AddBooleanProperty("Loc _General_GetValue", $"Parameter of type {parameter.ParameterType}", parameter.ParameterName);

						if (parameter.ParameterType == FunctionScriptParameterType.Boolean)
						{
							group.AddMethod("Loc _General_ConvertToText", "Loc SnippetsCollection_ChangesTheValueToAString_", $"tostring({parameter.ParameterName})", ReturnType.String);
						}
					}
					else
					{
						mainGroupItem.AddProperty(parameter.ParameterName, ResourcesHelper.GetValue("SnippetsCollection_ParameterOfType_0_", parameter.ParameterType), parameter.ParameterName, parameter.ParameterType.ToClrType());
					}
				}

				return 1;
			}

			return 0;
		}

		/// <summary>
		/// Builds the top-level "data" group from the package explorer's folders. Its return value
		/// is the summed count of entries that the per-element builders produced.
		/// </summary>
		public int AddLuaItemsForDataNode(SnippetNodeItem node)
		{
			// The lambda below captures items, so every element callback adds its Run result to
			// this one counter.
			int items = 0;

			var mainGroupItem = new LuaMainGroupSnippetNodeItem(
				"Loc _General_Data_1_2",
				"Loc _General_DataSourcesOfThePackageExplorer", "data", SnippetScope.Both)
			{ ParentNode = node, IsExpanded = true };

			var folderElementMap = DataHelper.GetFolderElementMapForDataNode();

			foreach (var mapItem in folderElementMap)
			{
				// The callback runs once for each data element in the folder and receives the
				// element's own snippet node, which the builders fill.
				DataHelper.CreateFolderSnippetNodeItemsForFolderElementMap(mapItem, mainGroupItem,
					false, (parentNode, elementItem, dataElement) =>
					{
						items += Run(
							() => AddLuaItemsForObdenixBoxVariable(elementItem, dataElement),
							() => AddLuaItemsForEdge(elementItem, dataElement),
							() => AddLuaItemsForTime(elementItem, dataElement),
							() => AddLuaItemsForList(elementItem, dataElement)
						);
					});
			}

			// The group is attached only if at least one element produced snippets, so a package
			// with no supported data leaves the tree unchanged.
			if (items > 0)
			{
				node.Children.Add(mainGroupItem);
			}

			return items;
		}

		/// <summary>
		/// Handles only list elements whose source type is ObdenixVariable. Values are addressed
		/// through the first row, e.g. data.Temp.first.Value.
		/// </summary>
		public int AddLuaItemsForObdenixBoxVariable(SnippetNodeItem elementItem, DataElementInfo dataElement)
		{
			// Other ObdenixDsListElementInfo source types fall through and return 0, so a later
			// builder in the Run chain can handle them.
			if (dataElement is ObdenixDsListElementInfo listDataElement &&
				listDataElement.DataSourceType == ObdenixDataSourceType.Variable)
			{
				var groupItem = elementItem.AddGroup("Loc _General_GetValue");
				foreach (var column in listDataElement.Columns)
				{
					groupItem.AddProperty($"{column.Name} ({column.DataType})", "Loc SnippetsCollection_GetsTheValueOfTheDataSourceValue_", $"data.{dataElement.Name}.first.{column.Name}", column);
				}

				elementItem.AddProperty("Loc _General_IsEnabled", "Loc _General_IfDatasourceEnabledIsFalse_TheDatasourceWillNotBeReloaded_", $"data.{dataElement.Name}.isenabled", typeof(bool));

				elementItem.AddMethod("Loc _General_Reload", "Loc SnippetsCollection_RefreshsTheData_", $"data.{dataElement.Name}.reload()", ReturnType.Void);
				elementItem.AddMethod("Loc _General_ReloadAndAwait", "Loc SnippetsCollection_RefreshsTheData_", $"data.{dataElement.Name}.reloadandawait()", ReturnType.Void);

				groupItem = elementItem.AddGroup("Loc SnippetsCollection_ChangeValue");
				{
					// For an element named Temp these templates read data.Temp.first.{0} and
					// data.Temp.first['{0}']. Column names that are not Lua identifiers need the
					// bracket form.
					var firstTemplate = $"data.{listDataElement.Name}.first.{{0}}";
					var dictionaryTemplate = $"data.{listDataElement.Name}.first['{{0}}']";

					foreach (var column in listDataElement.Columns)
					{
						var subgroupItem = groupItem.AddGroup($"{column.Name} ({column.DataType})");

						// Only first row is supported until now.

						var valueName = column.Name;
						// This reads the first row's property for the column to learn its element
						// type, and First() throws if Items is empty.
						var element = listDataElement.Items.First().Properties[valueName];

						if (!ScriptHelper.IsIdentifier(valueName))
						{
							dictionaryTemplate.ReplaceWith(valueName);
						}
						else
						{
							firstTemplate.ReplaceWith(valueName);
						}

						// The column's element type decides which setters are offered. Number
						// columns get set, add and subtract with 0 as a placeholder, and string
						// and boolean columns get set only. Any other type gets no methods.
						if (element is NumberElementInfo)
						{
							subgroupItem.AddMethod("Loc _General_Set_1_2", "Loc _General_SetsTheDataSourceValueToTheProvidedValue_", $"data.{listDataElement.Name}.setvalue('{column.Name}', 0)", ReturnType.Void);
							subgroupItem.AddMethod("Loc _General_Add", "Loc SnippetsCollection_AddsTheValueToTheDataSourceValue_", $"data.{listDataElement.Name}.addvalue('{column.Name}', 0)", ReturnType.Void);
							subgroupItem.AddMethod("Loc SnippetsCollection_Subtract", "Loc SnippetsCollection_SubtractsTheValueFromTheDataSourceValue_", $"data.{listDataElement.Name}.substractvalue('{column.Name}', 0)", ReturnType.Void);
						}
						else if (element is StringElementInfo)
						{
							subgroupItem.AddMethod("Loc _General_Set_1_2", "Loc _General_SetsTheDataSourceValueToTheProvidedValue_", $"data.{listDataElement.Name}.setvalue('{column.Name}', 'Hello World')", ReturnType.Void);
						}
						else if (element is BooleanElementInfo)
						{
							subgroupItem.AddMethod("Loc _General_Set_1_2", "Loc _General_SetsTheDataSourceValueToTheProvidedValue_", $"data.{listDataElement.Name}.setvalue('{column.Name}', true)", ReturnType.Void);
						}
					}
				}

				return 1;
			}

			return 0;
		}

		/// <summary>
		/// Adds a subgroup for each edge in an edge list, keyed by the name in column NameColIndex,
		/// followed by a count property and a loop example. Items whose EdgeType is neither Edge1
		/// nor EdgeAdc add no subgroup.
		/// </summary>
		public int AddLuaItemsForEdge(SnippetNodeItem elementItem, DataElementInfo dataElement)
		{
			if (dataElement is EdgeListElementInfo edgeDataElement)
			{
				var collectionGroupItem = elementItem.AddGroup("Loc SnippetsCollection_EdgeBoxes", "Loc SnippetsCollection_AllEdgeBoxesUsedInThisVisualisation_");

				foreach (var edge in edgeDataElement.Items)
				{
					if (edgeDataElement.EdgeType == ObdenixEdgeType.Edge1)
					{
						// If the name cell does not hold a string, edgeName is null and the Lua
						// paths contain an empty segment.
						var edgeName = edge.Properties[edgeDataElement.NameColIndex].Value as string;
						var rootGroupItem = collectionGroupItem.AddGroup(edgeName, "Loc _General_TheEdgeWithTheSpecifiedName_");

						// Edge1 exposes four IN and four OUT boolean ports plus a text input, so
						// an edge named E1 in element Edges gives data.Edges.E1.IN0.
						var getValueGroupItem = rootGroupItem.AddGroup("Loc _General_GetValue");
						var inputGroupItem = getValueGroupItem.AddGroup("Loc SnippetsCollection_GetByPortNumber");
						inputGroupItem.AddBooleanProperty("Loc SnippetsCollection_GetIN0", "Loc _General_GetInputValue_", $"data.{dataElement.Name}.{edgeName}.IN0");
						inputGroupItem.AddBooleanProperty("Loc SnippetsCollection_GetIN1_1", "Loc _General_GetInputValue_", $"data.{dataElement.Name}.{edgeName}.IN1");
						inputGroupItem.AddBooleanProperty("Loc SnippetsCollection_GetIN2_1_2", "Loc _General_GetInputValue_", $"data.{dataElement.Name}.{edgeName}.IN2");
						inputGroupItem.AddBooleanProperty("Loc SnippetsCollection_GetIN3_1_2_3", "Loc _General_GetInputValue_", $"data.{dataElement.Name}.{edgeName}.IN3");
						inputGroupItem.AddBooleanProperty("Loc SnippetsCollection_GetOUT0", "Loc _General_GetInputValue_", $"data.{dataElement.Name}.{edgeName}.OUT0");
						inputGroupItem.AddBooleanProperty("Loc SnippetsCollection_GetOUT1_1", "Loc _General_GetInputValue_", $"data.{dataElement.Name}.{edgeName}.OUT1");
						inputGroupItem.AddBooleanProperty("Loc SnippetsCollection_GetOUT3_1_2", "Loc _General_GetInputValue_", $"data.{dataElement.Name}.{edgeName}.OUT2");
						inputGroupItem.AddBooleanProperty("Loc SnippetsCollection_GetOUT4_1_2_3", "Loc _General_GetInputValue_", $"data.{dataElement.Name}.{edgeName}.OUT3");
						getValueGroupItem.AddStringProperty("Loc _General_GetUSBTextInput", "Loc _General_GetInputValue_", $"data.{dataElement.Name}.{edgeName}.text");

						rootGroupItem.AddStringProperty("Loc _General_ObdenixEdgeName", "Loc _General_GetMetadata_", $"data.{dataElement.Name}.{edgeName}.name");
						rootGroupItem.AddStringProperty("Loc _General_ObdenixEdgeID", "Loc _General_GetMetadata_", $"data.{dataElement.Name}.{edgeName}.id");
						rootGroupItem.AddStringProperty("Loc _General_ObdenixEdgeConnectionState", "Loc _General_GetMetadata_", $"data.{dataElement.Name}.{edgeName}.connected");
					}
					else if (edgeDataElement.EdgeType == ObdenixEdgeType.EdgeAdc)
					{
						// EdgeAdc exposes port0 to port3 in place of IN/OUT, while the name, id
						// and connected metadata match Edge1.
						var edgeName = edge.Properties[edgeDataElement.NameColIndex].Value as string;
						var rootGroupItem = collectionGroupItem.AddGroup(edgeName, "Loc _General_TheEdgeWithTheSpecifiedName_");

						var getValueGroupItem = rootGroupItem.AddGroup("Loc _General_GetValue");
						getValueGroupItem.AddBooleanProperty("Loc SnippetsCollection_GetPort1", "Loc _General_GetInputValue_", $"data.{dataElement.Name}.{edgeName}.port0");
						getValueGroupItem.AddBooleanProperty("Loc SnippetsCollection_GetPort2", "Loc _General_GetInputValue_", $"data.{dataElement.Name}.{edgeName}.port1");
						getValueGroupItem.AddBooleanProperty("Loc SnippetsCollection_GetPort3", "Loc _General_GetInputValue_", $"data.{dataElement.Name}.{edgeName}.port2");
						getValueGroupItem.AddBooleanProperty("Loc SnippetsCollection_GetPort4", "Loc _General_GetInputValue_", $"data.{dataElement.Name}.{edgeName}.port3");

						rootGroupItem.AddStringProperty("Loc _General_ObdenixEdgeName", "Loc _General_GetMetadata_", $"data.{dataElement.Name}.{edgeName}.name");
						rootGroupItem.AddStringProperty("Loc _General_ObdenixEdgeID", "Loc _General_GetMetadata_", $"data.{dataElement.Name}.{edgeName}.id");
						rootGroupItem.AddStringProperty("Loc _General_ObdenixEdgeConnectionState", "Loc _General_GetMetadata_", $"data.{dataElement.Name}.{edgeName}.connected");
					}
				}

				elementItem.AddNumberProperty("Loc _General_Count", "Loc SnippetsCollection_TheCountOfAllEdges_", $"data.{dataElement.Name}.count");
				// The loop runs from 0 to count - 1, so Lua indexing on this element is
				// zero-based: a count of 3 visits indices 0, 1 and 2.
				elementItem.AddExample("Loc _General_LoopOverObdenixEdges", "Loops over all Obdenix Edge.",
					$"for index = 0, data.{dataElement.Name}.count - 1 do\n\tlocal current = data.{dataElement.Name}[index]\n\nend\n", SnippetScope.ScriptBox);

				return 1;
			}
			return 0;
		}

		/// <summary>
		/// Adds formatting and Lua-date methods for a time element, and returns 0 for any other
		/// element type.
		/// </summary>
		public int AddLuaItemsForTime(SnippetNodeItem elementItem, DataElementInfo dataElement)
		{
			if (dataElement is TimeElementInfo timeDataElement)
			{
				// The two strings before the example appear to split the call around the format
				// argument, data.X.format(' and '). The last string is a complete call that uses a
				// sample format.
				elementItem.AddMethod("Loc _General_GetDatetime", "Loc SnippetsCollection_FormatsADateToStringByAGivenFormat_", $"data.{timeDataElement.Name}.format('", "')", $"data.{timeDataElement.Name}.format('HH:mm:ss dd.MM.yyyy')", ReturnType.String);
				// This variant also passes a culture code, and its SnippetScope.ScriptBox argument
				// limits it to that scope.
				elementItem.AddMethod("Loc _General_GetDatetimeCulture", "Loc SnippetsCollection_FormatsADateToStringByAGivenFormatAndCulture", $"data.{timeDataElement.Name}.format('", "')", $"data.{timeDataElement.Name}.format('MMMM', 'de')", SnippetScope.ScriptBox, ReturnType.String);
				elementItem.AddMethod("Loc SnippetsCollection_GetLuaDate", "Loc SnippetsCollection_GetsDate_timeAsLuaDateObject_", $"data.{timeDataElement.Name}.getluadate()", ReturnType.LuaDate);

				return 1;
			}
			return 0;
		}
	}
}
