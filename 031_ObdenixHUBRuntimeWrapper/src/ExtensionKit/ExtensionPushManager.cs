/*
 * Applies a push from an extension to the CustomListElement with the given name in the runtime's
 * element data. Update changes the property values of one existing item in place, Add appends
 * converted items, and Remove deletes an item by index. Invalid input is logged as a warning and
 * ignored, and any exception during the change is logged instead of being thrown to the caller. An
 * Update on an empty list is turned into an Add, so the first pushed items can still fill the
 * list.
 */
using Obdenix.Runtime;
using CustomListDataServicePushInfo = Obdenix.ExtensionKit.CustomListDataServicePushInfo;
using Obdenix.HUB.RuntimeWrapper.Core;
using Obdenix.ExtensionKit;

namespace Obdenix.HUB.RuntimeWrapper.ExtensionKit;

class ExtensionPushManager
{
    public static void PushData(string listName, CustomListDataServicePushInfo info)
    {
        if (listName.IsNullOrWhiteSpace())
        {
            Serilog.Log.Warning("No list name defined for push action.");
            return;
        }

        // A missing element and an element of another type both give null here.
        var listElement = RuntimeApplicationData.Data?.Elements?[listName] as CustomListElement;
        if (listElement is null)
        {
            Serilog.Log.Warning($"List name '{listName}' not valid for push action.");
            return;
        }

        if (info is null)
        {
            Serilog.Log.Warning($"Update info not valid for push action.");
            return;
        }

        try
        {
            if (info.Action == "Update")
            {
                if (listElement.Items.Count == 0)
                {
                    // An empty list has no item to update, so the caller's info object is changed
                    // to Add and falls through to the Add branch below.
                    info.Action = "Add";
                }
                else
                {
                    // The index must point at an existing item, e.g. 0 to 4 for a list of five
                    // items.
                    if (info.Index < 0 || info.Index >= listElement.Items.Count)
                    {
                        Serilog.Log.Warning("Update action does not contain a valid index for push method.");
                        return;
                    }
                    if (info.Items is null || info.Items.Count == 0)
                    {
                        Serilog.Log.Warning("Update action does not contain any items for push method.");
                        return;
                    }
                    else if (info.Items.Count > 1)
                    {
                        Serilog.Log.Warning("Update action contains more than one item for push method on runtime engine.");
                        return;
                    }

                    var item = info.Items[0];
                    if (item is not null)
                    {
                        var targetItem = listElement.Items[info.Index];
                        if (targetItem is not null)
                        {
                            // Only keys that name an existing property of the target item are
                            // applied; unknown keys are ignored, and properties missing from the
                            // push keep their values.
                            foreach (var prop in item)
                            {
                                var column = prop.Key;
                                var value = prop.Value;
                                var dataElement = targetItem.Properties[column];
                                if (dataElement is not null)
                                {
                                    // Coercion follows the same rules as CreateItemProperty in
                                    // CustomListElement, but uses the existing element's type
                                    // instead of the column definition; elements of other types
                                    // are left unchanged.
                                    if (dataElement is StringElement)
                                    {
                                        if (value is null)
                                        {
                                            value = string.Empty;
                                        }
                                        else if (!(value is string))
                                        {
                                            value = value.ToString();
                                        }
                                        dataElement.SetValue(value);
                                    }
                                    else if (dataElement is NumberElement)
                                    {
                                        if (value is null)
                                        {
                                            value = 0.0;
                                        }
                                        else if (!(value is double) && double.TryParse(value.ToString(), out double x))
                                        {
                                            value = x;
                                        }
                                        dataElement.SetValue(value);
                                    }
                                    else if (dataElement is BooleanElement)
                                    {
                                        if (value is null)
                                        {
                                            value = false;
                                        }
                                        else if (!(value is bool) && bool.TryParse(value.ToString(), out bool x))
                                        {
                                            value = x;
                                        }
                                        dataElement.SetValue(value);
                                    }
                                }
                            }
                        }
                    }
                    // An update always ends here and never reaches the Add or Remove branches.
                    return;
                }
            }

            // Reached by Add pushes and by updates changed to Add above.
            if (info.Action == "Add")
            {
                if (info.Items is null || info.Items.Count == 0)
                {
                    Serilog.Log.Warning("Add action does not contain any items for push method.");
                    return;
                }

                listElement.Add(info.Items);
            }
            else if (info.Action == "Remove")
            {
                if (info.Index < 0 || info.Index >= listElement.Items.Count)
                {
                    Serilog.Log.Warning("Remove action does not contain a valid index for push method.");
                    return;
                }

                // Indices are checked before the remove, so an out-of-range push is ignored
                // instead of throwing.
                listElement.RemoveAt(info.Index);
            }
            else
            {
                // Action names are compared case-sensitively, so a value such as "add" ends up
                // here.
                Serilog.Log.Warning($"Action '{info.Action}' not supported for push method on runtime engine.");
            }
        }
        catch (Exception ex)
        {
            Serilog.Log.Error($"Push data to extension '{listName}' failed.", ex);
        }
    }
}
