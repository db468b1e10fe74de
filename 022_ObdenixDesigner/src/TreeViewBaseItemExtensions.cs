/*
 * Type tests for designer tree items that sort them into screens, controls and groups by
 * pattern-matching on the concrete item class and its Type value. The overloads with out
 * parameters share one two-output method per category, and the simpler overloads call it and
 * discard what they don't need. A true result only means the item's class and Type match, because
 * the attached Object is cast with `as` and may still come back null.
 */
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer;

internal static class TreeViewBaseItemExtensions
{
    public static bool IsScreen(this TreeViewBaseItem value)
    {
        // Template nodes count as screens here, while GetParentScreenNode in the other extensions
        // stops only at Screen.
        return value is TreeViewNodeItem { Type: TreeViewNodeItemTypes.Screen or TreeViewNodeItemTypes.Template };
    }

    public static bool IsControl(this TreeViewBaseItem value)
    {
        return value is TreeViewLeafItem { Type: TreeViewLeafItemTypes.Control };
    }

    public static bool IsControl(this TreeViewBaseItem value, ControlInfo control)
    {
        // Compares the cast object with == after the type test, so a control leaf whose Object is
        // not a ControlInfo matches a null control argument.
        return value.IsControl(out _, out var c) && c == control;
    }

    public static bool IsControl(this TreeViewBaseItem value, out TreeViewLeafItem controlItem)
    {
        return value.IsControl(out controlItem, out _);
    }

    public static bool IsControl(this TreeViewBaseItem value, out ControlInfo control)
    {
        return value.IsControl(out _, out control);
    }

    public static bool IsControl(this TreeViewBaseItem value, out TreeViewLeafItem controlItem, out ControlInfo control)
    {
        if (value is TreeViewLeafItem { Type: TreeViewLeafItemTypes.Control } leaf)
        {
            controlItem = leaf;
            // Set to null rather than failing when Object is not a ControlInfo, while the method
            // still returns true.
            control = leaf.Object as ControlInfo;
            return true;
        }

        controlItem = null;
        control = null;
        return false;
    }

    public static bool IsGroup(this TreeViewBaseItem value)
    {
        return value is TreeViewNodeItem
        {
            Type: TreeViewNodeItemTypes.ControlGroup or TreeViewNodeItemTypes.ComponentInstance
        };
    }

    public static bool IsGroup(this TreeViewBaseItem value, int groupID)
    {
        return value.IsGroup(out _, out var group) && group.ID == groupID;
    }

    public static bool IsGroup(this TreeViewBaseItem value, out TreeViewNodeItem groupNode)
    {
        return value.IsGroup(out groupNode, out var _);
    }

    public static bool IsGroup(this TreeViewBaseItem value, out ControlGroupInfo group)
    {
        return value.IsGroup(out _, out group);
    }

    /// <summary>
    /// Both ControlGroup and ComponentInstance nodes count as groups; both outputs are null
    /// whenever the result is false.
    /// </summary>
    public static bool IsGroup(this TreeViewBaseItem value, out TreeViewNodeItem groupNode, out ControlGroupInfo group)
    {
        if (value is TreeViewNodeItem
            {
                Type: TreeViewNodeItemTypes.ControlGroup or TreeViewNodeItemTypes.ComponentInstance
            } node)
        {
            groupNode = node;
            group = node.Object as ControlGroupInfo;
            return true;
        }

        groupNode = null;
        group = null;
        return false;
    }
}
