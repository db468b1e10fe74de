/*
 * Applies changes pushed by an extension to a loaded custom list, found by list name: Update
 * replaces property values of one existing item, Add appends converted rows and Remove deletes the
 * item at an index. After a change is applied, NotifyListChanged is raised with the list name.
 * Invalid input is logged as a warning and ignored, and exceptions while handling the action are
 * logged rather than thrown.
 */
using Obdenix.Common;
using Obdenix.Common.Logging;
using Obdenix.ExtensionKit;
using Obdenix.Runtime.Web.Core;
using System;


namespace Obdenix.Runtime
{
    public static class WebExtensionPushManager
    {
        public static void PushData(string listName, CustomListDataServicePushInfo info)
        {
            if (listName.IsNullOrWhiteSpace())
            {
                Log.Warning("No list name defined for push action.");

                return;
            }


            // The list must exist and be a custom list element; other element types are not pushed
            // to.
            if (!((WebExtensionHost.Data?.Elements?[listName]) is WebCustomListElement listElement))
            {
                Log.Warning($"List name '{listName}' not valid for push action.");

                return;
            }

            if (info == null)
            {
                Log.Warning("Update info not valid for push action.");

                return;
            }

            try
            {
                // Action names are matched exactly and case-sensitively. An Update on an empty
                // list is changed to Add in the caller's info object and falls through to the Add
                // branch below.
                if (info.Action == "Update")
                {
                    if (listElement.Items.Count == 0)
                    {
                        info.Action = "Add";
                    }
                    else
                    {
                        // Update needs an index within the current items and exactly one row; with
                        // 3 items, index 3 is rejected, as is a push of two rows.
                        if (info.Index < 0 || info.Index >= listElement.Items.Count)
                        {
                            Log.Warning("Update action does not contain a valid index for push method.");

                            return;
                        }

                        if (info.Items == null || info.Items.Count == 0)
                        {
                            Log.Warning("Update action does not contain any items for push method.");

                            return;
                        }
                        else if (info.Items.Count > 1)
                        {
                            Log.Warning("Update action contains more than one item for push method on runtime engine.");

                            return;
                        }
                        else
                        {
                            var customListItem = info.Items[0];

                            if (customListItem != null)
                            {
                                var item = listElement.Items[info.Index];

                                if (item != null)
                                {
                                    // Each key is matched to an existing property of the item by
                                    // exact name; keys without a matching property are ignored, so
                                    // an update adds no properties.
                                    foreach (var pair in customListItem)
                                    {
                                        var name = pair.Key;
                                        var value = pair.Value;

                                        // Values are coerced as in the custom list element: null
                                        // becomes empty text, 0.0 or false, and numbers and
                                        // booleans are parsed from text, keeping the original
                                        // value when parsing fails.
                                        if (item.Properties[name] is StringElement stringProperty)
                                        {
                                            if (value == null)
                                            {
                                                value = string.Empty;
                                            }
                                            else
                                            {
                                                if (!(value is string))
                                                {
                                                    value = value.ToString();
                                                }
                                            }

                                            stringProperty.SetValue(value);
                                        }
                                        else if (item.Properties[name] is NumberElement numberProperty)
                                        {
                                            if (value == null)
                                            {
                                                value = 0.0;
                                            }
                                            else
                                            {
                                                if (!(value is double) && double.TryParse(value.ToString(), out double parsedValue))
                                                {
                                                    value = parsedValue;
                                                }
                                            }

                                            numberProperty.SetValue(value);
                                        }
                                        else if (item.Properties[name] is BooleanElement booleanProperty)
                                        {
                                            if (value == null)
                                            {
                                                value = false;
                                            }
                                            else
                                            {
                                                if (!(value is bool) && bool.TryParse(value.ToString(), out bool parsedValue))
                                                {
                                                    value = parsedValue;
                                                }
                                            }

                                            booleanProperty.SetValue(value);
                                        }
                                    }
                                }
                            }
                        }

                        // The change is announced even when the row or the addressed item was null
                        // and nothing was updated.
                        WebExtensionHost.NotifyListChanged?.Invoke(listName);

                        return;
                    }
                }

                // Add needs at least one row; rows go through the list element's conversion and
                // are appended without a reload.
                if (info.Action == "Add")
                {
                    if (info.Items == null || info.Items.Count == 0)
                    {
                        Log.Warning("Add action does not contain any items for push method.");

                        return;
                    }

                    listElement.Add(info.Items);
                }
                else if (info.Action == "Remove")
                {
                    // Remove uses the same index rule as Update.
                    if (info.Index < 0 || info.Index >= listElement.Items.Count)
                    {
                        Log.Warning("Remove action does not contain a valid index for push method.");

                        return;
                    }

                    listElement.RemoveAt(info.Index);
                }
                else
                {
                    // An unknown action returns without announcing a change.
                    Log.Warning($"Action '{info.Action}' not supported for push method on runtime engine.");

                    return;
                }

                WebExtensionHost.NotifyListChanged?.Invoke(listName);
            }
            catch (Exception exc)
            {
                // An error from any step, including the notification handler, is logged and not
                // rethrown.
                Log.Error(exc);
            }
        }
    }
}
