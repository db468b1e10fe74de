/*
 * Fills the script designer's block palette. Most methods here append one group node to the parent
 * node they receive and fill it with BlockSnippetNodeItem entries. Each entry pairs a label key
 * with a block taken from a BuiltInBlocks member, an XmlBlocks factory call, or a BlockInfo built
 * from a function declaration. Groups appear in the order the caller invokes these methods,
 * because each method only appends to node.Children. The package type in ObdenixProject removes
 * three groups for Data packages, and the DataHelper lookups decide whether the function and timer
 * groups get entries. The saved-block methods keep _savedBlocks in step with the settings store
 * through SettingsHelper and rebuild _savedBlocksNode after each change.
 */
using Obdenix.BuildingBlocks;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.Compression;
using System.Text.Json;
using System.Windows.Media;
using Strings = Obdenix.Resources;

namespace Obdenix.Designer.Scripting;

internal partial class SnippetsCollection {
    /// <summary>
    /// Adds the screen, window, error and popup blocks under node. Nothing is added when the
    /// package type is Data, so this category is then absent from the palette.
    /// </summary>
    public void AddBlockItemsForVisualization(SnippetNodeItem node)
    {
        // Data packages get no visualization group; the same check guards the color and
        // metadata/network groups.
        if (ObdenixProject.Package.Type == PackageInfoTypes.Data)
            return;

        // nameof yields only the member's name, so the label passed here is the string
        // "_General_Visualization" and not the value that member holds; the same applies to every
        // nameof(Strings...) label in this file. The two hex strings go to the group constructor
        // as written. IsExpanded = true makes this group start open.
        var groupItem = new BlockMainGroupSnippetNodeItem(nameof(Strings._General_Visualization), "#EEEAF6", "#4B289E")
        {
            ParentNode = node,
            IsExpanded = true
        };
        // The group is attached before it is filled, so it takes its place under node right after
        // any groups that earlier calls appended.
        node.Children.Add(groupItem);

        // This entry reuses the shared BuiltInBlocks member as it is, while the window actions
        // below construct a new BlockInfo each time this method runs.
        groupItem.Children.Add(new BlockSnippetNodeItem(nameof(Strings._General_ChangeScreen))
        {
            ParentNode = groupItem,
            Block = BuiltInBlocks.PbShowScreenBlock
        });

        groupItem.Children.Add(new BlockSnippetNodeItem(nameof(Strings._General_PlaySound_1))
        {
            ParentNode = groupItem,
            Block = BuiltInBlocks.PbPlaySoundBlock
        });

        // Each window action builds its BlockInfo from three parts: the declaration
        // FunctionScriptDefinitionHelper returns for the lower-case function name, the description
        // key that is also the entry's second constructor argument, and the category string
        // "pb_runtime_method".
        groupItem.Children.Add(new BlockSnippetNodeItem(nameof(Strings.SnippetsCollection_BringToFront), nameof(Strings.SnippetsCollection_BringToFrontDesc))
        {
            ParentNode = groupItem,
            Block = new BlockInfo(FunctionScriptDefinitionHelper.GetBlockDefinitionDeclaration("bringtofront"), nameof(Strings.SnippetsCollection_BringToFrontDesc), "pb_runtime_method")
        });

        // Minimize follows the same three-part pattern, differing only in the function name and
        // its description key.
        groupItem.Children.Add(new BlockSnippetNodeItem(nameof(Strings.SnippetsCollection_Minimize), nameof(Strings.SnippetsCollection_MinimizeDesc))
        {
            ParentNode = groupItem,
            Block = new BlockInfo(FunctionScriptDefinitionHelper.GetBlockDefinitionDeclaration("minimize"), nameof(Strings.SnippetsCollection_MinimizeDesc), "pb_runtime_method")
        });

        // The two window-mode switches that follow differ only in the function name and key pair
        // passed to the same BlockInfo constructor.
        groupItem.Children.Add(new BlockSnippetNodeItem(nameof(Strings.SnippetsCollection_SwitchToWindow), nameof(Strings.SnippetsCollection_SwitchToWindowDesc))
        {
            ParentNode = groupItem,
            Block = new BlockInfo(FunctionScriptDefinitionHelper.GetBlockDefinitionDeclaration("switchtowindow"), nameof(Strings.SnippetsCollection_SwitchToWindowDesc), "pb_runtime_method")
        });

        groupItem.Children.Add(new BlockSnippetNodeItem(nameof(Strings.SnippetsCollection_SwitchToFullscreen), nameof(Strings.SnippetsCollection_SwitchToFullscreenDesc))
        {
            ParentNode = groupItem,
            Block = new BlockInfo(FunctionScriptDefinitionHelper.GetBlockDefinitionDeclaration("switchtofullscreen"), nameof(Strings.SnippetsCollection_SwitchToFullscreenDesc), "pb_runtime_method")
        });

        // This is the only entry in the group given a DataType, here typeof(string). Across the
        // file, entries carry a DataType such as string, double, bool, DateTime or Brush, while
        // action entries like ChangeScreen or PlaySound leave it unset.
        groupItem.Children.Add(new BlockSnippetNodeItem(nameof(Strings.SnippetsCollection_LastErrorMessage))
        {
            ParentNode = groupItem,
            Block = BuiltInBlocks.PbLastErrorMessageScriptBlock,
            DataType = typeof(string)
        });

        // Unlike the window actions above, this block uses the "pb_obdenix_method" category.
        groupItem.Children.Add(new BlockSnippetNodeItem(nameof(Strings.SnippetsCollection_ClearInput), nameof(Strings.SnippetsCollection_ClearInputDesc))
        {
            ParentNode = groupItem,
            Block = new BlockInfo(FunctionScriptDefinitionHelper.GetBlockDefinitionDeclaration("clearinput"), nameof(Strings.SnippetsCollection_ClearInputDesc), "pb_obdenix_method")
        });

        #region SubGroup PopusNotifications

        // The popup and notification subgroup starts collapsed. It is filled first and appended to
        // groupItem at the end of the method, so it sits after all of the direct entries above.
        var subGroupItem01 = new BlockSubGroupSnippetNodeItem(nameof(Strings.SnippetsCollection_PopusNotifications))
        {
            ParentNode = groupItem,
            IsExpanded = false
        };

        // ShowDialogBlock is called with false for the plain popup and with true for the entry
        // labelled with custom answers; each call supplies the Block for its own entry.
        subGroupItem01.Children.Add(new BlockSnippetNodeItem(nameof(Strings.SnippetsCollection_ShowPopup))
        {
            ParentNode = groupItem,
            Block = XmlBlocks.ShowDialogBlock(false)
        });

        // Because XmlBlocks.ShowDialogBlock is a call rather than a shared member, it runs again
        // every time the palette is rebuilt.
        subGroupItem01.Children.Add(new BlockSnippetNodeItem(nameof(Strings.SnippetsCollection_ShowPopupWithCustomAnswers))
        {
            ParentNode = groupItem,
            Block = XmlBlocks.ShowDialogBlock(true)
        });

        // The notification block is built by XmlBlocks.ShowNotificationBlock from the literal
        // "BS_Hello_World" and false; the shape of the resulting block is decided inside that
        // factory.
        subGroupItem01.Children.Add(new BlockSnippetNodeItem(nameof(Strings.SnippetsCollection_ShowNotification_Error))
        {
            ParentNode = groupItem,
            Block = XmlBlocks.ShowNotificationBlock("BS_Hello_World", false)
        });

        // Block is given a bare string here rather than a BuiltInBlocks member or a BlockInfo, so
        // the Block property must accept a string form as well for this to compile.
        subGroupItem01.Children.Add(new BlockSnippetNodeItem(nameof(Strings.SnippetsCollection_HideNotification))
        {
            ParentNode = groupItem,
            Block = "pb_close_notification"
        });

        // The loading-screen pair uses the declarations for "showwaitingui" and "stopwaitingui".
        // Their BlockInfo descriptions come from _General_ keys, not from the label keys set on
        // the entries themselves.
        subGroupItem01.Children.Add(new BlockSnippetNodeItem(nameof(Strings.SnippetsCollection_ShowLoadingScreen))
        {
            ParentNode = groupItem,
            Block = new BlockInfo(FunctionScriptDefinitionHelper.GetBlockDefinitionDeclaration("showwaitingui"), nameof(Strings._General_ShowLoadingScreen), "pb_runtime_method")
        });

        subGroupItem01.Children.Add(new BlockSnippetNodeItem(nameof(Strings._General_StopLoadingScreen))
        {
            ParentNode = groupItem,
            Block = new BlockInfo(FunctionScriptDefinitionHelper.GetBlockDefinitionDeclaration("stopwaitingui"), nameof(Strings._General_HideLoadingScreen), "pb_runtime_method")
        });

        // Appended last, once its own six children are in place.
        groupItem.Children.Add(subGroupItem01);

        #endregion
    }

    /// <summary>
    /// Adds the custom-functions group, offering the run blocks only when the project has function
    /// scripts.
    /// </summary>
    public void AddBlockItemsForCustomFunctions(SnippetNodeItem node)
    {
        // The names only decide whether the run blocks are offered; none of them is copied into
        // the palette as an entry.
        var functions = DataHelper.GetFunctionScriptNames(true);

        // Unlike the extension and timer groups, this group is added even when no function scripts
        // exist. In that case it stays in the tree with no children.
        var groupItem = new BlockMainGroupSnippetNodeItem(nameof(Strings.SnippetsCollection_CustomFunctions_1), "#EAECF6", "#283B9E")
        {
            ParentNode = node,
            IsExpanded = true
        };
        node.Children.Add(groupItem);

        // Both run blocks share one check. With zero names neither entry is added; with one or
        // more, both are.
        if (functions.Length != 0)
        {
            groupItem.Children.Add(new BlockSnippetNodeItem(nameof(Strings.SnippetsCollection_RunFunction))
            {
                ParentNode = groupItem,
                Block = BuiltInBlocks.PbRunFuncScriptBlock
            });

            groupItem.Children.Add(new BlockSnippetNodeItem(nameof(Strings.SnippetsCollection_RunFunctionWithReturnValue))
            {
                ParentNode = groupItem,
                Block = BuiltInBlocks.PbRunFuncRetScriptBlock
            });
        }
    }

    /// <summary>
    /// Adds the extension-functions group only when at least one extension provides functions, with
    /// each run block gated by its own list.
    /// </summary>
    public void AddBlockItemsForExtensionFunctions(SnippetNodeItem node)
    {
        // The list fetched with false gates the plain run block, and the list fetched with true
        // gates the run-with-return-value block.
        var functions = DataHelper.GetExtensionNamesWithFunctions(false);
        var functionsWithReturn = DataHelper.GetExtensionNamesWithFunctions(true);

        // Example: two names from the false lookup and none from the true lookup give a group
        // holding only the plain run entry. Zero in both lists means no group at all.
        if (functions.Length != 0 || functionsWithReturn.Length != 0)
        {
            var groupItem = new BlockMainGroupSnippetNodeItem(nameof(Strings.SnippetsCollection_ExtensionFunctions), "#EAECF6", "#283B9E")
            {
                ParentNode = node,
                IsExpanded = true
            };
            node.Children.Add(groupItem);

            // Each list is checked separately, so either entry can be present without the other.
            if (functions.Length != 0)
            {
                groupItem.Children.Add(new BlockSnippetNodeItem(nameof(Strings.SnippetsCollection_RunFunction))
                {
                    ParentNode = groupItem,
                    Block = BuiltInBlocks.PbRunFuncExtScriptBlock
                });
            }
            if (functionsWithReturn.Length != 0)
            {
                groupItem.Children.Add(new BlockSnippetNodeItem(nameof(Strings.SnippetsCollection_RunFunctionWithReturnValue))
                {
                    ParentNode = groupItem,
                    Block = BuiltInBlocks.PbRunFuncExtRetScriptBlock
                });
            }
        }
    }

    /// <summary>
    /// Adds timer start, stop and status blocks, but only when global timer scripts exist.
    /// </summary>
    public void AddBlockItemsForTimerScripts(SnippetNodeItem node)
    {
        var timerScripts = DataHelper.GetGlobalTimerScripts();
        // The early return comes before any group is built, so a project with no timer scripts
        // shows no timer group at all.
        if (timerScripts.Length == 0)
            return;

        var groupItem = new BlockMainGroupSnippetNodeItem(nameof(Strings._General_TimerScripts), "#EAECF6", "#283B9E")
        {
            ParentNode = node,
            IsExpanded = true
        };
        node.Children.Add(groupItem);

        groupItem.Children.Add(new BlockSnippetNodeItem(nameof(Strings._General_StartTimer))
        {
            ParentNode = groupItem,
            Block = BuiltInBlocks.PbTimerStartBlock
        });

        groupItem.Children.Add(new BlockSnippetNodeItem(nameof(Strings._General_StopTimer))
        {
            ParentNode = groupItem,
            Block = BuiltInBlocks.PbTimerStopBlock
        });

        // IsTimerEnabled is the only entry in this group with a DataType, typeof(bool); start and
        // stop leave it unset.
        groupItem.Children.Add(new BlockSnippetNodeItem(nameof(Strings.SnippetsCollection_IsTimerEnabled))
        {
            ParentNode = groupItem,
            Block  = BuiltInBlocks.PbTimerIsEnabled,
            DataType = typeof(bool)
        });
    }



    /// <summary>
    /// Adds the local-variables group and remembers it in a field.
    /// </summary>
    public void AddBlockItemsForLocalVariablesNode(SnippetNodeItem node)
    {
        // This group uses its own node type and receives no entries in this method.
        var groupItem = new BlockMainLocalVariableGroupSnippetNodeItem(nameof(Strings.SnippetsCollection_LocalVariables), "#EAF2F6", "#285F9E")
        {
            ParentNode = node,
            IsExpanded = true
        };
        // Tag holds a fixed identifier string, as the saved-blocks node does with
        // "BUILDINGBLOCKS_SAVEDBLOCKS".
        groupItem.Tag = "BUILDINGBLOCKS_BLOCKVARIABLES";
        node.Children.Add(groupItem);
        // Each call overwrites the field. After repeated calls it refers only to the most recently
        // created group, not to groups added to other trees earlier.
        _blockVariablesItem = groupItem;
    }

    /// <summary>
    /// Adds the logic group: boolean value, if and if/else, comparison, and/or, and negation.
    /// </summary>
    public void AddBlockItemsForLocicNode(SnippetNodeItem node)
    {
        // Logic opens expanded. The loops, math, text and later groups start collapsed.
        var groupItem = new BlockMainGroupSnippetNodeItem(nameof(Strings.SnippetsCollection_Logic), "#EAF4F6", "#288F9E")
        {
            ParentNode = node,
            IsExpanded = true
        };

        node.Children.Add(groupItem);

        // Boolean, compare, and/or and not are typed bool; the two if entries are statements and
        // carry no DataType.
        groupItem.Children.Add(new BlockSnippetNodeItem(nameof(Strings._General_Boolean))
        {
            ParentNode = groupItem,
            Block = BuiltInBlocks.LogicBooleanScriptBlock,
            DataType = typeof(bool)
        });

        // ControlsIfElseBlock(false) supplies the If entry and ControlsIfElseBlock(true) the
        // IfElse entry below.
        groupItem.Children.Add(new BlockSnippetNodeItem(nameof(Strings._General_If))
        {
            ParentNode = groupItem,
            Block = XmlBlocks.ControlsIfElseBlock(false)
        });

        groupItem.Children.Add(new BlockSnippetNodeItem(nameof(Strings._General_IfElse))
        {
            ParentNode = groupItem,
            Block = XmlBlocks.ControlsIfElseBlock(true)
        });

        // This label is a literal list of operators passed unchanged, not a resource key name like
        // the other labels.
        groupItem.Children.Add(new BlockSnippetNodeItem("= / ≠ / > / < / ...")
        {
            ParentNode = groupItem,
            Block = BuiltInBlocks.LogicCompareScriptBlock,
            DataType = typeof(bool)
        });

        groupItem.Children.Add(new BlockSnippetNodeItem(nameof(Strings.SnippetsCollection_And_Or))
        {
            ParentNode = groupItem,
            Block = BuiltInBlocks.LogicOperationScriptBlock,
            DataType = typeof(bool)
        });

        groupItem.Children.Add(new BlockSnippetNodeItem(nameof(Strings.SnippetsCollection_Not))
        {
            ParentNode = groupItem,
            Block = BuiltInBlocks.LogicNegateScriptBlock,
            DataType = typeof(bool)
        });
    }

    /// <summary>
    /// Adds the loop group: for, while/until, repeat-n-times and break/continue.
    /// </summary>
    public void AddBlockItemsForLoopsNode(SnippetNodeItem node)
    {
        var groupItem = new BlockMainGroupSnippetNodeItem(nameof(Strings.SnippetsCollection_Loops), "#EAF6F5", "#289E96")
        {
            ParentNode = node,
            IsExpanded = false
        };

        node.Children.Add(groupItem);

        groupItem.Children.Add(new BlockSnippetNodeItem(nameof(Strings._General_For))
        {
            ParentNode = groupItem,
            Block = BuiltInBlocks.ControlsForScriptBlock
        });

        // The Repeat label goes to the while/until block, while the RepeatNTimes entry below uses
        // the counted variant.
        groupItem.Children.Add(new BlockSnippetNodeItem(nameof(Strings._General_Repeat))
        {
            ParentNode = groupItem,
            Block = BuiltInBlocks.ControlsWhileUntilBlock
        });

        groupItem.Children.Add(new BlockSnippetNodeItem(nameof(Strings.SnippetsCollection_RepeatNTimes))
        {
            ParentNode = groupItem,
            Block = BuiltInBlocks.ControlsRepeatExtScriptBlock
        });

        // Break and continue share one block, ControlsBreakContinue, under a single entry.
        groupItem.Children.Add(new BlockSnippetNodeItem(nameof(Strings.SnippetsCollection_ControlsLoopFlow))
        {
            ParentNode = groupItem,
            Block = BuiltInBlocks.ControlsBreakContinue
        });
    }

    /// <summary>
    /// Adds the math group with its common operations and a collapsed More subgroup for the rarer
    /// ones.
    /// </summary>
    public void AddBlockItemsForMathNode(SnippetNodeItem node)
    {
        var groupItem = new BlockMainGroupSnippetNodeItem(nameof(Strings._General_Math), "#EAF2F6", "#28779E")
        {
            ParentNode = node,
            IsExpanded = false
        };

        node.Children.Add(groupItem);

        // Number entries use typeof(double) as DataType. The only bool entry is the
        // even/odd/negative check in the subgroup.
        groupItem.Children.Add(new BlockSnippetNodeItem(nameof(Strings._General_Number))
        {
            ParentNode = groupItem,
            Block = BuiltInBlocks.MathNumberScriptBlock,
            DataType = typeof(double)
        });

        groupItem.Children.Add(new BlockSnippetNodeItem(nameof(Strings.SnippetsCollection_NumberJoin))
        {
            ParentNode = groupItem,
            Block = BuiltInBlocks.NumberJoinScriptBlock,
            DataType = typeof(double)
        });

        // Another literal operator label passed unchanged instead of a resource key name.
        groupItem.Children.Add(new BlockSnippetNodeItem("+ / - / * / ÷ / ^")
        {
            ParentNode = groupItem,
            Block = BuiltInBlocks.MathArithmeticScriptBlock,
            DataType = typeof(double)
        });

        groupItem.Children.Add(new BlockSnippetNodeItem(nameof(Strings._General_Round))
        {
            ParentNode = groupItem,
            Block = BuiltInBlocks.MathRoundScriptBlock,
            DataType = typeof(double)
        });

        // Round and round-with-decimals are separate blocks, MathRoundScriptBlock and
        // MathRoundDecScriptBlock.
        groupItem.Children.Add(new BlockSnippetNodeItem(nameof(Strings.SnippetsCollection_RoundWithDecimals))
        {
            ParentNode = groupItem,
            Block = BuiltInBlocks.MathRoundDecScriptBlock,
            DataType = typeof(double)
        });

        groupItem.Children.Add(new BlockSnippetNodeItem(nameof(Strings._General_ConvertToNumber))
        {
            ParentNode = groupItem,
            Block = BuiltInBlocks.MathConvertScriptBlock,
            DataType = typeof(double)
        });

        // The More subgroup is attached to groupItem first and then filled. Its entries take
        // subGroupItem01 as their ParentNode.
        var subGroupItem01 = new BlockSubGroupSnippetNodeItem(nameof(Strings._General_More))
        {
            ParentNode = groupItem,
            IsExpanded = false
        };
        groupItem.Children.Add(subGroupItem01);

        subGroupItem01.Children.Add(new BlockSnippetNodeItem(nameof(Strings.SnippetsCollection_AdvancedCalculations))
        {
            ParentNode = subGroupItem01,
            Block = BuiltInBlocks.MathSingleScriptBlock,
            DataType = typeof(double)
        });

        // Typed bool, unlike every other entry in the math group.
        subGroupItem01.Children.Add(new BlockSnippetNodeItem(nameof(Strings.SnippetsCollection_IsEven_Odd_Negative_))
        {
            ParentNode = subGroupItem01,
            Block = BuiltInBlocks.MathNumberPropertyScriptBlock,
            DataType = typeof(bool)
        });

        subGroupItem01.Children.Add(new BlockSnippetNodeItem(nameof(Strings.SnippetsCollection_Modulo))
        {
            ParentNode = subGroupItem01,
            Block = BuiltInBlocks.MathModuloScriptBlock,
            DataType = typeof(double)
        });

        subGroupItem01.Children.Add(new BlockSnippetNodeItem(nameof(Strings.SnippetsCollection_Constrain))
        {
            ParentNode = subGroupItem01,
            Block = BuiltInBlocks.MathConstrainScriptBlock,
            DataType = typeof(double)
        });

        // Random integer and random decimal both report typeof(double); the distinction lies only
        // in the block used.
        subGroupItem01.Children.Add(new BlockSnippetNodeItem(nameof(Strings._General_RandomIntegerNumber))
        {
            ParentNode = subGroupItem01,
            Block = BuiltInBlocks.MathRandomIntScriptBlock,
            DataType = typeof(double)
        });

        subGroupItem01.Children.Add(new BlockSnippetNodeItem(nameof(Strings.SnippetsCollection_RandomDecimalNumber))
        {
            ParentNode = subGroupItem01,
            Block = BuiltInBlocks.MathRandomFloatScriptBlock,
            DataType = typeof(double)
        });
    }

    /// <summary>
    /// Adds the text group with the common string blocks and a More subgroup for the rest.
    /// </summary>
    public void AddBlockItemsForTextNode(SnippetNodeItem node)
    {
        // The group and its first entry share the same key, _General_Text_1.
        var groupItem = new BlockMainGroupSnippetNodeItem(nameof(Strings._General_Text_1), "#EAF6F2", "#289E77")
        {
            ParentNode = node,
            IsExpanded = false
        };

        node.Children.Add(groupItem);

        groupItem.Children.Add(new BlockSnippetNodeItem(nameof(Strings._General_Text_1))
        {
            ParentNode = groupItem,
            Block = BuiltInBlocks.TextScriptBlock,
            DataType = typeof(string)
        });

        groupItem.Children.Add(new BlockSnippetNodeItem(nameof(Strings.SnippetsCollection_Merge))
        {
            ParentNode = groupItem,
            Block = BuiltInBlocks.TextJoinScriptBlock,
            DataType = typeof(string)
        });

        groupItem.Children.Add(new BlockSnippetNodeItem(nameof(Strings.SnippetsCollection_TextMultiline))
        {
            ParentNode = groupItem,
            Block = BuiltInBlocks.TextMultilineScriptBlock,
            DataType = typeof(string)
        });

        groupItem.Children.Add(new BlockSnippetNodeItem(nameof(Strings._General_ConvertToString))
        {
            ParentNode = groupItem,
            Block = BuiltInBlocks.TextConvertScriptBlock,
            DataType = typeof(string)
        });

        groupItem.Children.Add(new BlockSnippetNodeItem(nameof(Strings._General_Replace))
        {
            ParentNode = groupItem,
            Block = BuiltInBlocks.TextReplaceScriptBlock,
            DataType = typeof(string)
        });

        groupItem.Children.Add(new BlockSnippetNodeItem(nameof(Strings._General_GetPartOfText))
        {
            ParentNode = groupItem,
            Block = BuiltInBlocks.TextGetSubstringScriptBlock,
            DataType = typeof(string)
        });

        // Starts/ends-with returns bool while its neighbours return string; each entry states its
        // own DataType.
        groupItem.Children.Add(new BlockSnippetNodeItem(nameof(Strings.SnippetsCollection_Starts_EndsWith))
        {
            ParentNode = groupItem,
            Block = BuiltInBlocks.TextStartsOrEndsWithScriptBlock,
            DataType = typeof(bool)
        });

        // Length is typed double, as are the count and index-of entries below.
        groupItem.Children.Add(new BlockSnippetNodeItem(nameof(Strings._General_Length))
        {
            ParentNode = groupItem,
            Block = BuiltInBlocks.TextLengthScriptBlock,
            DataType = typeof(double)
        });

        // A second More subgroup, built the same way as the math one: attached first, then filled.
        var subGroupItem01 = new BlockSubGroupSnippetNodeItem(nameof(Strings._General_More))
        {
            ParentNode = groupItem,
            IsExpanded = false
        };
        groupItem.Children.Add(subGroupItem01);

        // BuildStringBlock is the only entry in this subgroup produced by an XmlBlocks factory
        // call.
        subGroupItem01.Children.Add(new BlockSnippetNodeItem(nameof(Strings.SnippetsCollection_BuildString))
        {
            ParentNode = subGroupItem01,
            Block = XmlBlocks.BuildStringBlock(),
            DataType = typeof(string)
        });

        subGroupItem01.Children.Add(new BlockSnippetNodeItem(nameof(Strings.SnippetsCollection_ContainsPartOfText))
        {
            ParentNode = subGroupItem01,
            Block = BuiltInBlocks.TextContainsScriptBlock,
            DataType = typeof(bool)
        });

        subGroupItem01.Children.Add(new BlockSnippetNodeItem(nameof(Strings.SnippetsCollection_ContainsPatternInText))
        {
            ParentNode = subGroupItem01,
            Block = BuiltInBlocks.TextContainsPatternScriptBlock,
            DataType = typeof(bool)
        });

        // Contains, contains-pattern and is-empty are the bool-typed entries of this subgroup.
        subGroupItem01.Children.Add(new BlockSnippetNodeItem(nameof(Strings.SnippetsCollection_IsEmpty))
        {
            ParentNode = subGroupItem01,
            Block = BuiltInBlocks.TextIsEmptyScriptBlock,
            DataType = typeof(bool)
        });

        subGroupItem01.Children.Add(new BlockSnippetNodeItem(nameof(Strings.SnippetsCollection_TrimWhitespaces))
        {
            ParentNode = subGroupItem01,
            Block = BuiltInBlocks.TextTrimScriptBlock,
            DataType = typeof(string)
        });

        subGroupItem01.Children.Add(new BlockSnippetNodeItem(nameof(Strings.SnippetsCollection_CountTextParts))
        {
            ParentNode = subGroupItem01,
            Block = BuiltInBlocks.TextCountScriptBlock,
            DataType = typeof(double)
        });

        subGroupItem01.Children.Add(new BlockSnippetNodeItem(nameof(Strings.SnippetsCollection_CharacterAt))
        {
            ParentNode = subGroupItem01,
            Block = BuiltInBlocks.TextCharAtScriptBlock,
            DataType = typeof(string)
        });

        subGroupItem01.Children.Add(new BlockSnippetNodeItem(nameof(Strings._General_IndexOf))
        {
            ParentNode = subGroupItem01,
            Block = BuiltInBlocks.TextIndexOfScriptBlock,
            DataType = typeof(double)
        });

        subGroupItem01.Children.Add(new BlockSnippetNodeItem(nameof(Strings.SnippetsCollection_ChangeCase))
        {
            ParentNode = subGroupItem01,
            Block = BuiltInBlocks.TextChangeCase,
            DataType = typeof(string)
        });

        subGroupItem01.Children.Add(new BlockSnippetNodeItem(nameof(Strings.SnippetsCollection_Reverse))
        {
            ParentNode = subGroupItem01,
            Block = BuiltInBlocks.TextReverseScriptBlock,
            DataType = typeof(string)
        });

        subGroupItem01.Children.Add(new BlockSnippetNodeItem(nameof(Strings.SnippetsCollection_FillString))
        {
            ParentNode = subGroupItem01,
            Block = BuiltInBlocks.TextFillScriptBlock,
            DataType = typeof(string)
        });
    }

    /// <summary>
    /// Adds the date group for creating, formatting, parsing, shifting and comparing dates.
    /// </summary>
    public void AddBlockItemsForDateNode(SnippetNodeItem node)
    {
        // Date entries mix XmlBlocks factory calls, which run again each time this method runs,
        // with shared BuiltInBlocks members.
        var groupItem = new BlockMainGroupSnippetNodeItem(nameof(Strings._General_Date), "#EAF6ED", "#289E45")
        {
            ParentNode = node,
            IsExpanded = false
        };

        node.Children.Add(groupItem);

        // Creating, parsing and adding to a date yield typeof(DateTime); formatting and changing
        // format yield string.
        groupItem.Children.Add(new BlockSnippetNodeItem(nameof(Strings.SnippetsCollection_Date))
        {
            ParentNode = groupItem,
            Block = XmlBlocks.CreateDateBlock(),
            DataType = typeof(DateTime)
        });

        groupItem.Children.Add(new BlockSnippetNodeItem(nameof(Strings.SnippetsCollection_FormatDate))
        {
            ParentNode = groupItem,
            Block = XmlBlocks.ConvertDateToStringBlock(),
            DataType = typeof(string)
        });

        groupItem.Children.Add(new BlockSnippetNodeItem(nameof(Strings.SnippetsCollection_ParseDate))
        {
            ParentNode = groupItem,
            Block = XmlBlocks.ParseDateBlock(),
            DataType = typeof(DateTime)
        });

        groupItem.Children.Add(new BlockSnippetNodeItem(nameof(Strings.SnippetsCollection_AddToDate))
        {
            ParentNode = groupItem,
            Block = XmlBlocks.AddToDateBlock(),
            DataType = typeof(DateTime)
        });

        groupItem.Children.Add(new BlockSnippetNodeItem(nameof(Strings.SnippetsCollection_ChangeDateFormat))
        {
            ParentNode = groupItem,
            Block = XmlBlocks.ChangeDateFormatBlock(),
            DataType = typeof(string)
        });

        // The difference, calendar-week and shift-duration entries are typed double.
        groupItem.Children.Add(new BlockSnippetNodeItem(nameof(Strings.SnippetsCollection_CalculateDifference))
        {
            ParentNode = groupItem,
            Block = BuiltInBlocks.DateDifferenceScriptBlock,
            DataType = typeof(double)
        });
        groupItem.Children.Add(new BlockSnippetNodeItem(nameof(Strings.SnippetsCollection_GetCalendarWeek))
        {
            ParentNode = groupItem,
            Block = BuiltInBlocks.DateGetCalendarWeek,
            DataType = typeof(double)
        });
        groupItem.Children.Add(new BlockSnippetNodeItem(nameof(Strings.SnippetsCollection_CalculateShiftDuration))
        {
            ParentNode = groupItem,
            Block = XmlBlocks.PBCalculateShiftDurationBlock(),
            DataType = typeof(double)
        });
    }

    /// <summary>
    /// Skipped for Data packages, like the visualization and metadata/network groups.
    /// </summary>
    public void AddBlockItemsForColorVisiblityNode(SnippetNodeItem node)
    {
        // Same Data-package guard as the visualization group. The check runs before the group
        // exists, so nothing partial is left under node.
        if (ObdenixProject.Package.Type == PackageInfoTypes.Data)
            return;

        // This group is built with the same two hex strings as the Date and JSON groups.
        var groupItem = new BlockMainGroupSnippetNodeItem(nameof(Strings.SnippetsCollection_Color_Visibility), "#EAF6ED", "#289E45")
        {
            ParentNode = node,
            IsExpanded = false
        };

        node.Children.Add(groupItem);

        // Colour entries are typed Brush from System.Windows.Media, except ConvertToText, which is
        // typed string.
        groupItem.Children.Add(new BlockSnippetNodeItem(nameof(Strings.SnippetsCollection_GetColorFromPicker))
        {
            ParentNode = groupItem,
            Block = BuiltInBlocks.PBColorPickerBlock,
            DataType = typeof(Brush)
        });

        groupItem.Children.Add(new BlockSnippetNodeItem(nameof(Strings._General_GetColorFromHEXCode))
        {
            ParentNode = groupItem,
            Block = BuiltInBlocks.PbGetHexBrushColor,
            DataType = typeof(Brush)
        });

        groupItem.Children.Add(new BlockSnippetNodeItem(nameof(Strings._General_ConvertToText))
        {
            ParentNode = groupItem,
            Block = BuiltInBlocks.PbConvertBrusToTextColor,
            DataType = typeof(string)
        });

        // RGB and random colour use the ColourRGB and ColourRdm members and are also typed Brush.
        groupItem.Children.Add(new BlockSnippetNodeItem(nameof(Strings.SnippetsCollection_GetColorFromRGB))
        {
            ParentNode = groupItem,
            Block = BuiltInBlocks.ColourRGB,
            DataType = typeof(Brush)
        });

        groupItem.Children.Add(new BlockSnippetNodeItem(nameof(Strings.SnippetsCollection_GetColorRandomly))
        {
            ParentNode = groupItem,
            Block = BuiltInBlocks.ColourRdm,
            DataType = typeof(Brush)
        });
    }

    /// <summary>
    /// Adds the JSON group, which holds one value-from-path block.
    /// </summary>
    public void AddBlockItemsForJsonNode(SnippetNodeItem node)
    {
        // A single-entry group; the path lookup is typed string and its block comes from an
        // XmlBlocks factory.
        var groupItem = new BlockMainGroupSnippetNodeItem(nameof(Strings.SnippetsCollection_JSON), "#EAF6ED", "#289E45")
        {
            ParentNode = node,
            IsExpanded = false
        };

        node.Children.Add(groupItem);

        groupItem.Children.Add(new BlockSnippetNodeItem(nameof(Strings.SnippetsCollection_GetValueFromPath))
        {
            ParentNode = groupItem,
            Block = XmlBlocks.PBJsonGetValueFromPathBlock(),
            DataType = typeof(string)
        });
    }

    /// <summary>
    /// Device, package and network information blocks; not offered for Data packages.
    /// </summary>
    public void AddBlockItemsForMetadataNetworkNode(SnippetNodeItem node)
    {
        // Data packages stop here, before the group is created.
        if (ObdenixProject.Package.Type == PackageInfoTypes.Data)
            return;

        // Built with the same two hex strings as the visualization group.
        var groupItem = new BlockMainGroupSnippetNodeItem(nameof(Strings._General_Metadata_Network), "#EEEAF6", "#4B289E")
        {
            ParentNode = node,
            IsExpanded = false
        };

        node.Children.Add(groupItem);

        groupItem.Children.Add(new BlockSnippetNodeItem(nameof(Strings._General_FileName))
        {
            ParentNode = groupItem,
            Block = BuiltInBlocks.PbGetPackageFileNameBlock,
            DataType = typeof(string)
        });

        // Screen index and screen count are typed double; file name, screen name, properties, host
        // name and address entries are typed string.
        groupItem.Children.Add(new BlockSnippetNodeItem(nameof(Strings.SnippetsCollection_GetCurrentScreenIndex))
        {
            ParentNode = groupItem,
            Block = BuiltInBlocks.PbGetCurrentScreenIndexBlock,
            DataType = typeof(double)
        });

        groupItem.Children.Add(new BlockSnippetNodeItem(nameof(Strings.SnippetsCollection_GetCurrentScreenName))
        {
            ParentNode = groupItem,
            Block = BuiltInBlocks.PbGetCurrentScreenNameBlock,
            DataType = typeof(string)
        });

        groupItem.Children.Add(new BlockSnippetNodeItem(nameof(Strings._General_ScreenCount))
        {
            ParentNode = groupItem,
            Block = BuiltInBlocks.PbGetScreenCountBlock,
            DataType = typeof(double)
        });

        groupItem.Children.Add(new BlockSnippetNodeItem(nameof(Strings._General_Properties))
        {
            ParentNode = groupItem,
            Block = BuiltInBlocks.PbGetPackagePropertyBlock,
            DataType = typeof(string)
        });

        groupItem.Children.Add(new BlockSnippetNodeItem(nameof(Strings._General_GetHostname_1))
        {
            ParentNode = groupItem,
            Block = BuiltInBlocks.PbGetHostnameBlock,
            DataType = typeof(string)
        });

        // Three IP address entries follow: the active one, LAN and WiFi, each with its own block.
        groupItem.Children.Add(new BlockSnippetNodeItem(nameof(Strings._General_GetActiveIPAddress_1))
        {
            ParentNode = groupItem,
            Block = BuiltInBlocks.PbGetIpAddressBlock,
            DataType = typeof(string)
        });

        groupItem.Children.Add(new BlockSnippetNodeItem(nameof(Strings._General_GetIPAddressLAN))
        {
            ParentNode = groupItem,
            Block = BuiltInBlocks.PbGetIpAddressLanBlock,
            DataType = typeof(string)
        });

        groupItem.Children.Add(new BlockSnippetNodeItem(nameof(Strings._General_GetIPAddressWiFi))
        {
            ParentNode = groupItem,
            Block = BuiltInBlocks.PbGetIpAddressWifiBlock,
            DataType = typeof(string)
        });

        // The MAC address entries cover Ethernet and WiFi only.
        groupItem.Children.Add(new BlockSnippetNodeItem(nameof(Strings._General_GetMACAddressEthernet))
        {
            ParentNode = groupItem,
            Block = BuiltInBlocks.PbGetMacAddressLanBlock,
            DataType = typeof(string)
        });

        groupItem.Children.Add(new BlockSnippetNodeItem(nameof(Strings._General_GetMACAddressWiFi))
        {
            ParentNode = groupItem,
            Block = BuiltInBlocks.PbGetMacAddressWifiBlock,
            DataType = typeof(string)
        });

    }

    /// <summary>
    /// Adds the printing group with print and get-default-printer blocks.
    /// </summary>
    public void AddBlockItemsForPrintingNode(SnippetNodeItem node)
    {
        var groupItem = new BlockMainGroupSnippetNodeItem(nameof(Strings._General_Printing), "#EAF4F6", "#288F9E")
        {
            ParentNode = node,
            IsExpanded = false
        };

        node.Children.Add(groupItem);

        groupItem.Children.Add(new BlockSnippetNodeItem(nameof(Strings._General_Print))
        {
            ParentNode = groupItem,
            Block = BuiltInBlocks.PbPrintBlock
        });

        // Neither printing entry sets a DataType.
        groupItem.Children.Add(new BlockSnippetNodeItem(nameof(Strings._General_GetDefaultPrinter))
        {
            ParentNode = groupItem,
            Block = BuiltInBlocks.PbGetDefaultPrinterBlock
        });
    }

    /// <summary>
    /// Adds the return and comment blocks in one collapsed group.
    /// </summary>
    public void AddBlockItemsForReturnAndCommentNode(SnippetNodeItem node)
    {
        var groupItem = new BlockMainGroupSnippetNodeItem(nameof(Strings._General_ReturnAndComment), "#EAF4F6", "#288F9E")
        {
            ParentNode = node,
            IsExpanded = false
        };

        node.Children.Add(groupItem);

        groupItem.Children.Add(new BlockSnippetNodeItem(nameof(Strings._General_Return))
        {
            ParentNode = groupItem,
            Block = BuiltInBlocks.ControlsReturnBlock
        });

        // The comment block comes from BuiltInBlocks.AddCommentBlock, like the return block above
        // it.
        groupItem.Children.Add(new BlockSnippetNodeItem(nameof(Strings.SnippetsCollection_AddCommentBlock))
        {
            ParentNode = groupItem,
            Block = BuiltInBlocks.AddCommentBlock
        });
    }

    /// <summary>
    /// Adds the error-handling group with try/catch and raise-error blocks.
    /// </summary>
    public void AddBlockItemsForReturnErrorHandling(SnippetNodeItem node)
    {
        var groupItem = new BlockMainGroupSnippetNodeItem(nameof(Strings._General_ErrorHandling), "#EAF4F6", "#288F9E")
        {
            ParentNode = node,
            IsExpanded = false
        };

        node.Children.Add(groupItem);

        // Both entries are statements without a DataType.
        groupItem.Children.Add(new BlockSnippetNodeItem(nameof(Strings._General_TryCatch))
        {
            ParentNode = groupItem,
            Block = BuiltInBlocks.ControlsTryScriptBlock
        });
        groupItem.Children.Add(new BlockSnippetNodeItem(nameof(Strings._General_RaiseError))
        {
            ParentNode = groupItem,
            Block = BuiltInBlocks.ControlsErrorRaiseScriptBlock
        });
    }

    /// <summary>
    /// Every call makes a new saved-blocks node and stores it in _savedBlocksNode, replacing the
    /// reference to the previous node. The previous node is not modified here.
    /// </summary>
    public void AddBlockItemsForSavedBlocks(ObservableCollection<SnippetNodeItem> codeSnippets = null)
    {
        _savedBlocksNode = new BlockFirstLevelSnippetNodeItem(nameof(Strings.SnippetsCollection_SAVEDBLOCKS)) {IsExpanded = false, Tag = "BUILDINGBLOCKS_SAVEDBLOCKS"};

        // Settings are read only while _savedBlocks is null. A null result from ReadSavedBlocks
        // becomes an empty collection, so later calls skip the read.
        if (_savedBlocks == null)
            _savedBlocks = SettingsHelper.ReadSavedBlocks() ?? new SavedBlockCollection();

        if (_savedBlocks.Count > 0)
        {
            foreach (var savedBlock in _savedBlocks)
            {
                // Entries with a blank Name or BlockXml are skipped but stay in _savedBlocks, so
                // they remain part of what SaveSavedBlocks later writes.
                if (savedBlock.Name.IsNotNullOrWhiteSpace() && savedBlock.BlockXml.IsNotNullOrWhiteSpace())
                {
                    // Each kept entry turns its stored XML into a block with
                    // BlockInfo.CreateXmlDefinition. Its own Name is used as the label instead of
                    // a resource key name.
                    _savedBlocksNode.Children.Add(new BlockSavedBlockSnippetNodeItem(savedBlock.Name)
                    {
                        ParentNode = _savedBlocksNode,
                        Block = BlockInfo.CreateXmlDefinition(savedBlock.BlockXml)
                    });
                }
            }
        }

        // The new node is attached only when a collection is passed. AddToSavedBlocks and
        // RemoveFromSavedBlocks call without one, so in those calls the node is only stored in the
        // field.
        if (codeSnippets != null)
            codeSnippets.Add(_savedBlocksNode);

        // Visibility follows the entry count. Example: three stored entries, one with blank XML,
        // give 2 children and a visible node; with 0 children the node is hidden.
        _savedBlocksNode.IsVisible = _savedBlocksNode.Children.Count > 0;
    }

    /// <summary>
    /// Stores a named block, persists the list, then rebuilds the saved-blocks node.
    /// </summary>
    public void AddToSavedBlocks(string name, string blockXml)
    {
        // A blank name or blank XML is not stored, yet the node is still rebuilt below.
        if (name.IsNotNullOrWhiteSpace() && blockXml.IsNotNullOrWhiteSpace())
        {
            // If the collection has not been loaded yet, an empty one is created here instead of
            // reading settings.
            if (_savedBlocks == null)
                _savedBlocks = new SavedBlockCollection();

            _savedBlocks.Add(name, blockXml);

            // The collection is written to settings right after the add, before the palette node
            // is rebuilt.
            SettingsHelper.SaveSavedBlocks(_savedBlocks);
        }

        // Runs whether or not the input passed the check. If _savedBlocks is still null at this
        // point, the rebuild reads settings.
        AddBlockItemsForSavedBlocks();
    }

    /// <summary>
    /// Removes a named block, persists the list, and rebuilds the node.
    /// </summary>
    public void RemoveFromSavedBlocks(string name)
    {
        // Nothing happens, not even a rebuild, when the name is blank or no collection has been
        // loaded yet.
        if (name.IsNotNullOrWhiteSpace() && _savedBlocks != null)
        {
            _savedBlocks.Remove(name);

            // The reduced collection is written back before the node is rebuilt from it.
            SettingsHelper.SaveSavedBlocks(_savedBlocks);

            AddBlockItemsForSavedBlocks();
        }
    }
}
