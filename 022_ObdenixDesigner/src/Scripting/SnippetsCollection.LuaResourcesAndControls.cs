/*
 * Builds the Lua snippet tree that the script editor offers, turning a package's variables, flows,
 * file resources, screens and controls into nested group, property and method nodes whose text is
 * ready-to-insert Lua. Each public method takes an existing node or collection, adds child nodes
 * under it, and usually attaches a parent only when it ended up with children, so empty branches
 * never appear. The resource and control builders only act when the open package is a UI package.
 * Control members come from reflection over a mock type named by an attribute on the control
 * class, with further attributes deciding names, descriptions and snippet text.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Text;
using Obdenix.BuildingBlocks;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using PropertyInfo = System.Reflection.PropertyInfo;

namespace Obdenix.Designer.Scripting;

internal partial class SnippetsCollection
{
    #region Variable

    /// <summary>
    /// Adds the snippets for one data variable under elementItem and returns 1 if elementItem ends
    /// with any children, else 0. Lists get get-value, find, aggregation, manipulation and loop
    /// entries; numbers and booleans get a getter; strings get a getter plus a tonumber conversion;
    /// any other element type adds nothing.
    /// </summary>
    public int AddLuaItemsForVariable(SnippetNodeItem elementItem, DataElementInfo dataElement)
    {
        if (dataElement is ObdenixListElementInfo obdenixList)
        {
            // Get-value offers three ways to reach a row: a fixed index, the first row, or the
            // last row.
            var getGroup = elementItem.AddGroup(LocLoad("_General_GetValue"));
            {
                LuaGroupSnippetNodeItem byRowNumber = getGroup.AddGroup(LocLoad("_General_ByRowNumber"), LocLoad("_General_TheRowOfTheDefinedIndexOfTheList_FirstRowIsIndex0_"));
                // The doubled braces leave a literal {0} placeholder in the template passed to
                // AddProperties, so for a list named Orders the template is data.Orders[0].{0},
                // with index 0 being the first row.
                AddProperties(byRowNumber, LocLoad("_General_TheRowOfTheDefiniedIndexOfTheList_FirstRowIsIndex0_"), obdenixList, $"data.{obdenixList.Name}[0].{{0}}");

                LuaGroupSnippetNodeItem fromFirstRow = getGroup.AddGroup(LocLoad("_General_FromFirstRow"), LocLoad("_General_TheFirstRowOfTheList_"));
                // Two templates are passed here, a dot form and a bracket form such as
                // data.Orders.first['{0}'], while the by-index group above gets only the dot form.
                AddProperties(fromFirstRow, LocLoad("_General_TheFirstRowOfTheList_"), obdenixList, $"data.{obdenixList.Name}.first.{{0}}", $"data.{obdenixList.Name}.first['{{0}}']");

                LuaGroupSnippetNodeItem fromLastRow = getGroup.AddGroup(LocLoad("_General_FromLastRow"), LocLoad("_General_TheLastRowOfTheList_"));
                AddProperties(fromLastRow, LocLoad("_General_TheLastRowOfTheList_"), obdenixList, $"data.{obdenixList.Name}.last.{{0}}", $"data.{obdenixList.Name}.last['{{0}}']");
            }
            // This group is built by hand and attached explicitly, so elementItem always has at
            // least this child and a list always makes the method return 1.
            var finf = new LuaGroupSnippetNodeItem(LocLoad("_General_FindValue")) { ParentNode = elementItem, IsExpanded = false };
            elementItem.Children.Add(finf);
            // The two text pieces are the Lua before and after the caret, the same pair the
            // mock-method path below passes as SnippetBeforeCaret and SnippetAfterCaret. The last
            // string is the example shown to the user, here with column name and value
            // placeholders.
            finf.AddMethod(LocLoad("_General_IndexOf"), LocLoad("_General_GetTheRowIndexOfAnValueInTheList_"),
                $"data.{obdenixList.Name}.indexof('", "', )", $"data.{obdenixList.Name}.indexof('columnName', 'value')", ReturnType.Number);
            finf.AddMethod(LocLoad("_General_LastIndexOf"), LocLoad("_General_GetTheRowIndexOfAnValueInTheList_"),
                $"data.{obdenixList.Name}.lastindexof('", "', )", $"data.{obdenixList.Name}.lastindexof('columnName', 'value')", ReturnType.Number);
            finf.AddMethod(LocLoad("_General_Contains"), LocLoad("_General_DetermineIfTheListContainsAValue_"),
                $"data.{obdenixList.Name}.contains('", "', )", $"data.{obdenixList.Name}.contains('columnName', 'value')", ReturnType.Boolean);


            var funcGroup = elementItem.AddGroup(LocLoad("_General_DataAggregation"));
            {
                // Each aggregation group is created detached with only ParentNode set, filled with
                // one entry per qualifying column, and added to funcGroup only if at least one
                // column qualified.
                var group = new LuaGroupSnippetNodeItem(LocLoad("_General_Min"), LocLoad("_General_TheMinimumValueOfADefinedColumn_"),
                    $"data.{obdenixList.Name}.min(", ")", $"data.{obdenixList.Name}.min(column1)") { ParentNode = funcGroup };
                // Min, Max and Sum are restricted to Number columns, so a list with no numeric
                // columns shows none of them.
                AddPropertiesOfType(group, DataElementInfoTypes.Number, obdenixList, $"data.{obdenixList.Name}.min('{{0}}')");
                if (group.Children.Count > 0)
                {
                    funcGroup.Children.Add(group);
                }

                group = new LuaGroupSnippetNodeItem(LocLoad("_General_Max"), LocLoad("_General_TheMaximumValueOfADefinedColumn_"),
                    $"data.{obdenixList.Name}.max(", ")", $"data.{obdenixList.Name}.max(column1)") { ParentNode = funcGroup };
                AddPropertiesOfType(group, DataElementInfoTypes.Number, obdenixList, $"data.{obdenixList.Name}.max('{{0}}')");
                if (group.Children.Count > 0)
                {
                    funcGroup.Children.Add(group);
                }

                group = new LuaGroupSnippetNodeItem(LocLoad("_General_Sum"), LocLoad("_General_TheSumOfADefinedColumn_"),
                    $"data.{obdenixList.Name}.sum(", ")", $"data.{obdenixList.Name}.sum(column1)") { ParentNode = funcGroup };
                AddPropertiesOfType(group, DataElementInfoTypes.Number, obdenixList, $"data.{obdenixList.Name}.sum('{{0}}')");
                if (group.Children.Count > 0)
                {
                    funcGroup.Children.Add(group);
                }

                group = new LuaGroupSnippetNodeItem(LocLoad("_General_CountDistinct"), LocLoad("_General_TheNumberOfDifferentRowsBasedOnTheColumnName_"),
                    $"data.{obdenixList.Name}.countdistinct(", ")", $"data.{obdenixList.Name}.countdistinct(column1)") { ParentNode = funcGroup };
                // CountDistinct takes no type filter, so every column of the list is offered.
                AddPropertiesOfType(group, obdenixList, $"data.{obdenixList.Name}.countdistinct('{{0}}')");
                if (group.Children.Count > 0)
                {
                    funcGroup.Children.Add(group);
                }

                // Count needs no column and is always added, so the aggregation group is never
                // empty for a list.
                funcGroup.AddNumberProperty(LocLoad("_General_Count"), LocLoad("_General_TheCountOfAllRows_"), $"data.{obdenixList.Name}.count");
            }

            var listActions = elementItem.AddGroup(LocLoad("_General_ListManipulation"));
            {
                // Builds a sample Lua table literal of default values for the add and insert
                // snippets. For columns Active (Boolean), Qty (Number) and Name (String) it yields
                // Active=false, Qty=0, Name=''.
                var b = new StringBuilder();

                var x = 0;
                foreach (var column in obdenixList.Columns)
                {
                    if (column.DataType == DataElementInfoTypes.Boolean)
                    {
                        b.Append($"{column.ElementName}=false, ");
                    }
                    else if (column.DataType == DataElementInfoTypes.Number)
                    {
                        b.Append($"{column.ElementName}=0, ");
                    }
                    else if (column.DataType == DataElementInfoTypes.String)
                    {
                        b.Append($"{column.ElementName}='', ");
                    }

                    // The counter advances for every column, including ones of other types that
                    // appended nothing, so at most four columns are looked at.
                    x++;

                    // After the fourth column an ellipsis is appended and the loop stops. With
                    // five or more columns the sample ends in "..." and the trailing comma before
                    // it stays.
                    if (x >= 4)
                    {
                        b.Append("...");
                        break;
                    }
                }

                listActions.AddMethod(LocLoad("_General_SortAscending"), LocLoad("SnippetsCollection_SortsTheTableAscendingByAColumn_"),
                    $"data.{obdenixList.Name}.sortasc('", "')", $"data.{obdenixList.Name}.sortasc('column1')", ReturnType.Void);
                listActions.AddMethod(LocLoad("_General_SortDescending"), LocLoad("SnippetsCollection_SortsTheTableDescendingByAColumn_"),
                    $"data.{obdenixList.Name}.sortdesc('", "')", $"data.{obdenixList.Name}.sortdesc('column1')", ReturnType.Void);
                // The triple braces produce a literal Lua table constructor around the sample,
                // e.g. data.Orders.add({Active=false, Qty=0, Name=''}). TrimEnd drops the trailing
                // comma and space left by the loop.
                listActions.AddMethod(LocLoad("_General_AddRow"), LocLoad("SnippetsCollection_AddsANewRowWithDataOnTheEndOfTheList_"),
                    $"data.{obdenixList.Name}.add({{{b.ToString().TrimEnd(' ', ',')}}})", SnippetScope.ScriptBox, ReturnType.Void);
                // Same sample row, inserted at index 0, so the snippet places the new row first.
                listActions.AddMethod(LocLoad("SnippetsCollection_InsertRow"), LocLoad("SnippetsCollection_InsertsANewRowWithDataAtTheSpecifiedIndex_"),
                    $"data.{obdenixList.Name}.insert(0, {{{b.ToString().TrimEnd(' ', ',')}}})", SnippetScope.ScriptBox, ReturnType.Void);
                listActions.AddMethod(LocLoad("_General_RemoveRow"), LocLoad("SnippetsCollection_RemovesARowOnTheDefinedIndex_"),
                    $"data.{obdenixList.Name}.remove(0)", ReturnType.Void);
                listActions.AddMethod(LocLoad("_General_ClearAllRows"), LocLoad("SnippetsCollection_RemovesAllRowsOfTheList_"),
                    $"data.{obdenixList.Name}.clear()", ReturnType.Void);
                listActions.AddMethod(LocLoad("_General_AddList"), LocLoad("_General_AddListToVariableList_"),
                    $"data.{obdenixList.Name}.addlist(", ")", ReturnType.Void);
                listActions.AddMethod(LocLoad("_General_ReplaceList"), LocLoad("_General_ReplaceWithListToVariableList_"),
                    $"data.{obdenixList.Name}.replacelistwith(", ")", ReturnType.Void);
            }

            // The loop runs from 0 to count - 1, matching the zero-based row indexing used by the
            // by-row-number snippets above. Each pass reads the row into a local named current.
            elementItem.AddMethod(LocLoad("_General_LoopOverRows"), LocLoad("_General_LoopsOverADatasetAndReadsTheCurrentRow_"),
                $"for index = 0, data.{obdenixList.Name}.count - 1 do\n\tlocal current = data.{obdenixList.Name}[index]\n\nend\n",
                null, string.Empty, SnippetScope.ScriptBox, ReturnType.Void);
        }
        else if (dataElement is ObdenixNumberElementInfo || dataElement is ObdenixBooleanElementInfo)
        {
            // Number and boolean variables share one getter whose property type is taken from the
            // element itself.
            elementItem.AddProperty(LocLoad("_General_GetValue"), LocLoad("_General_GetsTheVariableValue_"), $"data.{dataElement.Name}", dataElement.Type, SnippetScope.ScriptBox);
        }
        else if (dataElement is ObdenixStringElementInfo)
        {
            elementItem.AddProperty(LocLoad("_General_GetValue"), LocLoad("_General_GetsTheVariableValue_"), $"data.{dataElement.Name}", dataElement.Type, SnippetScope.ScriptBox);
            elementItem.AddMethod(LocLoad("_General_ConvertToNumber"), LocLoad("SnippetsCollection_ConvertsTheVariableValueToNumber_"),
                $"tonumber(data.{dataElement.Name})", ReturnType.Number);
        }

        // The test counts all of elementItem's children, including any present before this call,
        // not only the ones added here.
        return elementItem.Children.Count > 0 ? 1 : 0;
    }

    #endregion

    #region Database

    #endregion

    #region Flow

    /// <summary>
    /// Adds a Flows group under node with one sub-group per package flow, each holding a start()
    /// call, and returns how many flows were added.
    /// </summary>
    public int AddLuaItemsForFlowsNode(SnippetNodeItem node)
    {
        var count = 0;

        // Created expanded and detached; it is only attached to node at the end if at least one
        // flow exists.
        var fn = new LuaMainGroupSnippetNodeItem(LocLoad("_General_Flows"), LocLoad("SnippetsCollection_FlowsOfThePackageExplorer"))
        {
            ParentNode = node,
            IsExpanded = true
        };

        foreach (var flow in Package.Flows)
        {
            var flowItem = fn.AddGroup(flow.Name);
            // Every flow group uses the same fixed icon name.
            flowItem.IconName = "pb_icon_flows";
            flowItem.AddMethod(LocLoad("SnippetsCollection_LoadFlow"), LocLoad("SnippetsCollection_LoadTheFlow_"),
                $"flows.{flow.Name}.start()", ReturnType.Void);
            count++;
        }

        // With no flows, node is left untouched and the method returns 0.
        if (count > 0)
        {
            node.Children.Add(fn);
        }

        return count;
    }

    #endregion

    #region Script

    #endregion

    #region Resources

    /// <summary>
    /// Adds a collapsed RESOURCES root to codeSnippets, with folder nodes and a path snippet for
    /// each package resource, provided the package is a UI package and at least one node is
    /// produced.
    /// </summary>
    public void AddLuaItemsForResources(ObservableCollection<SnippetNodeItem> codeSnippets)
    {
        // Resource and control snippets exist only for UI packages; for any other package type
        // the tree gets no RESOURCES or CONTROLS node at all.
        if (ObdenixProject.Package.Type != PackageInfoTypes.UI)
        {
            return;
        }

        var fn = new LuaFirstLevelSnippetNodeItem(LocLoad("SnippetsCollection_RESOURCES"))
        {
            IsExpanded = false,
        };

        // Non-file resources always pass the filter. File resources pass unless their file name
        // exactly equals one of two fixed names, so those two files never show in the tree.
        foreach
        (
        var folder in DataHelper.GetFolderResourceMap(r =>
            r is not FileResourceInfo fr || (!fr.FileName.Equals("_5468696c6fpbfunctions.lua") && !fr.FileName.Equals("_5468696c6rpbfunctions.lua")))
        )
        {
            // The first callback makes the leaf for a resource: a string-typed property whose
            // inserted text is the resource path wrapped in single quotes. The second callback can
            // add extra entries to a resource's node.
            DataHelper.CreateFolderSnippetNodeItemsForFolderResourceMap(folder, fn,
                    (parentNode, resource) =>
                    {
                        return new PropertySnippetNodeItem(ResourcesHelper.GetValue("SnippetsCollection_Get_0_Name", resource.FileName), resource.FileName,
                            "'" + resource.Path + "'", SnippetScope.ScriptBox)
                        {
                            ParentNode = parentNode,
                            PropertyType = typeof(string)
                        };
                    },
                    (parentNode, elementItem, resource) =>
                    {
                        // Only network-share file resources get an extra method, a writebase64
                        // call keyed by the resource ID, with file name and base64 placeholders in
                        // the example.
                        if (resource is NetworkShareFileDirectResourceInfo networkFileResource)
                        {
                            elementItem.AddMethod(LocLoad("SnippetsCollection_WriteBase64"), LocLoad("SnippetsCollection_WritesABase64StringAsBytesToTheNetworkShareFile_"),
                                "file.writebase64('" + networkFileResource.ID + "', ", ", )", "file.writebase64('" + networkFileResource.ID + "', '<filename>', '<base64string>')", ReturnType.Void);
                        }
                    });
        }

        // If no folder or resource produced a child, the RESOURCES root is dropped entirely.
        if (fn.Children.Count > 0)
        {
            codeSnippets.Add(fn);
        }
    }

    #endregion

    #region Package

    #endregion

    #region Controls

    /// <summary>
    /// Adds an expanded CONTROLS root with one node per titled screen, listing its named controls
    /// and control groups. Like resources, it only does this for UI packages.
    /// </summary>
    public void AddLuaItemsForControls(ObservableCollection<SnippetNodeItem> codeSnippets)
    {
        if (ObdenixProject.Package.Type != PackageInfoTypes.UI)
        {
            return;
        }

        var fn = new LuaFirstLevelSnippetNodeItem(LocLoad("_General_CONTROLS"))
        {
            IsExpanded = true,
        };

        // Screens without a title are skipped, since the title is the key in every screens['...']
        // expression built below.
        foreach (var screen in Package.Screens.Where(s => s.Title.IsNotNullOrEmpty()))
        {
            var screenItem = new LuaMainGroupSnippetNodeItem(screen.Title, ResourcesHelper.GetValue("SnippetsCollection_Screen_0_AndItsControls", screen.Title),
                $"screens['{screen.Title}']", SnippetScope.Both)
            {
                ParentNode = fn,
                IconName = "pb_icon_screen"
            };

            // Unnamed controls are skipped because the control name is the Lua member used to
            // reach it, e.g. screens['Main'].okButton.
            foreach (var control in screen.Controls.Where(c => !c.Name.IsNullOrEmpty()))
            {
                var controlItem = screenItem.AddGroup(control.Name, control.ControlTypeName, $"screens['{screen.Title}'].{control.Name}", SnippetScope.Both);
                var controlText = $"screens['{screen.Title}'].{control.Name}";

                // A control class carrying a DisplayIcon attribute with a non-empty path gets that
                // icon. Otherwise the node keeps whatever icon AddGroup gave it.
                var diAttribute = control.GetType().GetCustomAttribute<DisplayIconAttribute>();
                if (diAttribute != null && diAttribute.Path.IsNotNullOrEmpty())
                {
                    controlItem.IconName = diAttribute.Path;
                }

                // The full access expression is passed down so nested snippets can be appended to
                // it.
                AddLuaItemsForScreenControl(controlItem, screen, control, controlText);
            }

            if (screen.Groups.Count > 0)
            {
                // Control groups are listed under one sub-node addressed as
                // screens['Title'].groups.
                var cards = screenItem.AddGroup(
                    LocLoad("SnippetsCollection_ControlGroups"),
                    LocLoad("SnippetsCollection_ControlGroups"),
                    $"screens['{screen.Title}'].groups",
                    SnippetScope.Both);
                // Group names are taken from all groups, unnamed ones dropped, and sorted
                // ordinally by the default string comparer so the listing order is stable.
                foreach (var cardName in screen.Groups.GetAll()
                                            .Where(c => c.Name.IsNotNullOrEmpty())
                                            .Select(c => c.Name)
                                            .OrderBy(n => n))
                {
                    // Each group gets a visible flag, show and hide, and several screenshot
                    // actions, all addressed as screens['Title'].groups['Name'].
                    var cardItem = cards.AddGroup(cardName, cardName, $"screens['{screen.Title}'].groups['{cardName}']");
                    cardItem.AddBooleanProperty(LocLoad("LM_IsVisible"), $"screens['{screen.Title}'].groups['{cardName}'].visible", SnippetScope.Both);
                    cardItem.AddMethod(LocLoad("_General_Show"), $"screens['{screen.Title}'].groups['{cardName}'].show()", ReturnType.Void);
                    cardItem.AddMethod(LocLoad("_General_Hide"), $"screens['{screen.Title}'].groups['{cardName}'].hide()", ReturnType.Void);
                    cardItem.AddMethod(LocLoad("SnippetsCollection_PrintScreenshot"), LocLoad("SnippetsCollection_PrintScreenshotDesc"),
                        $"screens['{screen.Title}'].groups['{cardName}'].print()", ReturnType.Void);
                    // The after-caret text pre-fills a placeholder recipient, title and body, so
                    // the caret lands right after the opening quote of the recipient.
                    cardItem.AddMethod(LocLoad("SnippetsCollection_SendScreenshotAsMail"), LocLoad("SnippetsCollection_SendScreenshotAsMailDesc"),
                        $"screens['{screen.Title}'].groups['{cardName}'].sendasmail('", "someone@mail.example', 'title', 'body')", ReturnType.Void);
                    cardItem.AddMethod(LocLoad("SnippetsCollection_SendScreenshotAsMailInBody"), LocLoad("SnippetsCollection_SendScreenshotAsMailDesc"),
                        $"screens['{screen.Title}'].groups['{cardName}'].sendasmailinbody('", "someone@mail.example', 'title', 'body')", ReturnType.Void);
                    cardItem.AddMethod(LocLoad("SnippetsCollection_StoreScreenshotInHub"), LocLoad("SnippetsCollection_StoreScreenshotInHubDesc"),
                        $"screens['{screen.Title}'].groups['{cardName}'].storeinhub('", "/folder', 'file.png')", ReturnType.Void);
                    cardItem.AddMethod(LocLoad("SnippetsCollection_ScreenshotToBase64"), LocLoad("SnippetsCollection_ScreenshotToBase64Desc"),
                        $"screens['{screen.Title}'].groups['{cardName}'].To64Image()", ReturnType.Void);
                }
            }

            // Both branches attach the screen node, so every titled screen is listed; an empty one
            // is only marked with a localized suffix on its name.
            if (screenItem.Children.Count > 0)
            {
                fn.Children.Add(screenItem);
            }
            else
            {
                screenItem.Name += " (" + ResourcesHelper.GetValue("SnippetsCollection_MissingNaming") + ")";
                fn.Children.Add(screenItem);
            }
        }

        // The root is only added when at least one titled screen exists.
        if (fn.Children.Count > 0)
        {
            codeSnippets.Add(fn);
        }
    }

    /// <summary>
    /// Adds the snippets for one control under controlItem, using controlText as the Lua expression
    /// that reaches the control. Nothing is added unless the control's class names a mock type
    /// through an AssociatedMock attribute; in that case the mock's properties and attributed
    /// methods become snippets.
    /// </summary>
    public void AddLuaItemsForScreenControl(SnippetNodeItem controlItem, ScreenInfo screen, ControlInfo control, string controlText, bool showAnimateFunctions = true)
    {
        var associatedMock = control.GetType().GetCustomAttribute<AssociatedMockAttribute>()?.MockType;
        if (associatedMock != null)
        {
            // Whether the template designer is active is read once and decides which attributed
            // members are offered.
            var isInTemplateDesigner =
                ObjectContext.GetCombined<bool>(ObjectContextID.TemplateDesignerActive);

            // Members are visited in the order GetSortedMembers returns, which sets the order of
            // the snippet nodes.
            foreach (var member in GetSortedMembers(associatedMock))
            {
                if (member is PropertyInfo property)
                {
                    // Properties are labeled by the first match in this order: a
                    // MockPropertySnippet attribute, which supplies its own snippet text and can
                    // be excluded by CanUse; then a MockDisplay attribute; then the raw property
                    // name with the CLR type name as description.
                    var mockpsAttribute = property.GetCustomAttribute<MockPropertySnippetAttribute>();
                    if (mockpsAttribute != null)
                    {
                        if (mockpsAttribute.CanUse(isInTemplateDesigner))
                        {
                            // Here the inserted text is the attribute's Snippet appended to the
                            // control path, not the property name.
                            controlItem.AddProperty(mockpsAttribute.GetName(), mockpsAttribute.GetDescription(), $"{controlText}.{mockpsAttribute.Snippet}", property.PropertyType);
                        }
                    }
                    else
                    {
                        var mockdAttribute = property.GetCustomAttributes<MockDisplayAttribute>().FirstOrDefault();
                        if (mockdAttribute != null)
                        {
                            // Without a snippet attribute the Lua member is the lowercased
                            // property name, so a property Text becomes controlText.text.
                            controlItem.AddProperty(mockdAttribute.GetName(), mockdAttribute.GetDescription(), $"{controlText}.{property.Name.ToLower()}", property.PropertyType);
                        }
                        else
                        {
                            // Properties with no mock attributes are still listed, described only
                            // by their type name.
                            controlItem.AddProperty(property.Name, property.PropertyType.Name, $"{controlText}.{property.Name.ToLower()}", property.PropertyType);
                        }
                    }
                }
                else if (member is MethodInfo method)
                {
                    // Methods need a MockMethodSnippet attribute to be listed at all. One flagged
                    // TemplateModeOnly is only offered while the template designer is active.
                    var mumsAttribute = method.GetCustomAttribute<MockMethodSnippetAttribute>();
                    if (mumsAttribute != null && (isInTemplateDesigner || !mumsAttribute.TemplateModeOnly))
                    {
                        // A method named Animate is handled specially: it adds the item-template
                        // controls of list and tile views, and optionally the fixed set of
                        // animation calls.
                        if (method.Name == "Animate")
                        {
                            // Stays null for every control type other than the three checked
                            // below, which skips the template block.
                            ControlInfo[] noVisibilityControls = null;
                            if (control is ListView2Info listView)
                            {
                                noVisibilityControls = listView.Template.Controls
                                    .Where(c => c.Name.IsNotNullOrEmpty()).ToArray();
                            }
                            else if (control is TileView2Info tileView)
                            {
                                noVisibilityControls = tileView.Template.Controls
                                    .Where(c => c.Name.IsNotNullOrEmpty()).ToArray();
                            }
                            else if (control is TileInfo tile)
                            {
                                noVisibilityControls = tile.Template.Controls
                                    .Where(c => c.Name.IsNotNullOrEmpty()).ToArray();
                            }

                            // Matches only a non-null array with at least one entry.
                            if (noVisibilityControls is { Length: > 0 })
                            {
                                var noVisGroup = controlItem.AddGroup(LocLoad("_General_Controls_1_2"), LocLoad("_General_CurrentViewItemAndItsControls_"));
                                foreach (var subcontrol in noVisibilityControls)
                                {
                                    var subcontrolItem = noVisGroup.AddGroup(subcontrol.Name, subcontrol.ControlTypeName);
                                    // Template controls are addressed through row 0 of the parent,
                                    // e.g. screens['Main'].orders[0].priceLabel, and recursed into
                                    // with the default showAnimateFunctions of true.
                                    var subcontrolText = $"screens['{screen.Title}'].{control.Name}[0].{subcontrol.Name}";

                                    AddLuaItemsForScreenControl(subcontrolItem, screen, subcontrol, subcontrolText);
                                }
                            }

                            // Each animation entry calls animate with a fixed effect name and a
                            // second argument of 1.
                            if (showAnimateFunctions)
                            {
                                var animateGroup = controlItem.AddGroup(LocLoad("_General_Animation"), LocLoad("SnippetsCollection_AnimatesTheControl_"));
                                animateGroup.AddMethod(LocLoad("_General_Rotate"), LocLoad("SnippetsCollection_LetTheControlRotate"), controlText + ".animate('ROTATE', 1)", ReturnType.Void);
                                animateGroup.AddMethod(LocLoad("_General_Blink"), LocLoad("SnippetsCollection_LetTheControlBlink"), controlText + ".animate('BLINK', 1)", ReturnType.Void);
                                animateGroup.AddMethod(LocLoad("_General_Zoom"), LocLoad("SnippetsCollection_LetTheControlZoom"), controlText + ".animate('ZOOM', 1)", ReturnType.Void);
                                animateGroup.AddMethod(LocLoad("_General_FadeOut"), LocLoad("SnippetsCollection_LetTheControlFadeOut"), controlText + ".animate('FADEOUT', 1)", ReturnType.Void);
                                animateGroup.AddMethod(LocLoad("SnippetsCollection_VerticalShake"), LocLoad("SnippetsCollection_LetTheControlShakeVertical"), controlText + ".animate('VERTICALSHAKE', 1)", ReturnType.Void);
                                animateGroup.AddMethod(LocLoad("SnippetsCollection_HorizontalShake"), LocLoad("SnippetsCollection_LetTheControlShakeHorizontal"), controlText + ".animate('HORIZONTALSHAKE', 1)", ReturnType.Void);
                                animateGroup.AddMethod(LocLoad("SnippetsCollection_ZigzagBounce"), LocLoad("SnippetsCollection_LetTheControlBounce"), controlText + ".animate('ZIGZAGBOUNCE', 1)", ReturnType.Void);
                            }
                        }
                        else if (mumsAttribute.IsSnippetDefined())
                        {
                            // When the attribute defines its own snippet, the before-caret part is
                            // appended to the control path and the after-caret part, example and
                            // return type are taken unchanged.
                            controlItem.AddMethod(
                                mumsAttribute.GetName(),
                                mumsAttribute.GetDescription(),
                                $"{controlText}.{mumsAttribute.SnippetBeforeCaret}",
                                mumsAttribute.SnippetAfterCaret,
                                mumsAttribute.Example,
                                mumsAttribute.ReturnType);
                        }
                        else
                        {
                            // Fallback: the snippet is built from the method signature itself.
                            string funcName = null;
                            string funcDescription = null;

                            if (mumsAttribute.IsNameDefined())
                            {
                                funcName = mumsAttribute.GetName();
                                funcDescription = mumsAttribute.GetDescription();
                            }
                            else
                            {
                                // Without a defined name, the CLR method name serves as both label
                                // and description.
                                funcName = funcDescription = method.Name;
                            }

                            var returnType = method.ReturnType.ToReturnType();
                            // The Lua call uses the lowercased method name and the parameter names
                            // as placeholders, so SetRange(min, max) becomes
                            // controlText.setrange(min, max).
                            var funcCallName = method.Name.ToLowerInvariant();
                            var paramList = string.Join(", ", method.GetParameters().Select(p => p.Name));

                            controlItem.AddMethod(funcName, funcDescription, $"{controlText}.{funcCallName}({paramList})", returnType);
                        }
                    }
                }
            }

            // Video controls get an extra group of screenshot actions. It sits inside the mock
            // check, so a video control class without an AssociatedMock attribute gets none of
            // them.
            if (control is VideoInfo)
            {
                var screenSnippets = controlItem.AddGroup("Capture screenshot");
                // The trailing 0, 0 arguments are pre-filled after the placeholder recipient,
                // title and body.
                screenSnippets.AddMethod(LocLoad("SnippetsCollection_SendScreenshotAsMail"), LocLoad("SnippetsCollection_SendScreenshotAsMailDesc"),
                    $"screens['{screen.Title}'].{control.Name}.sendasmail('", "someone@mail.example', 'title', 'body', 0, 0)", ReturnType.Void);
                screenSnippets.AddMethod(LocLoad("SnippetsCollection_SendScreenshotAsMailInBody"), LocLoad("SnippetsCollection_SendScreenshotAsMailDesc"),
                    $"screens['{screen.Title}'].{control.Name}.sendasmailinbody('", "someone@mail.example', 'title', 'body', 0, 0)", ReturnType.Void);
                screenSnippets.AddMethod(LocLoad("SnippetsCollection_StoreScreenshotInHub"), LocLoad("SnippetsCollection_StoreScreenshotInHubDesc"),
                    $"screens['{screen.Title}'].{control.Name}.storeinhub('", "/folder', 'file.png', 0, 0)", ReturnType.Void);
                screenSnippets.AddMethod(LocLoad("SnippetsCollection_ScreenshotToBase64"), LocLoad("SnippetsCollection_ScreenshotToBase64Desc"),
                    $"screens['{screen.Title}'].{control.Name}.To64Image(0, 0)", ReturnType.Void);
            }
        }
    }

    #endregion

    /// <summary>Text of a resource key in the current language, read from the shared resources.</summary>
    private static string LocLoad(string resourceKey) => ResourcesHelper.GetValue(resourceKey);
}
