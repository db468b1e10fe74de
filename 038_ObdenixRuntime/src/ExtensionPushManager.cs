/*
 * Applies a push request from an extension to a named custom list on the current runtime page:
 * updating one item's properties, appending items or removing one by index. PushData checks the
 * list name, the list lookup and the request in turn, logging a warning and returning at the first
 * failure. An update on an empty list is turned into an add. Exceptions thrown while changing the
 * list are logged as errors and not passed on to the caller.
 */
using Obdenix.Common.Logging;
using Obdenix.ExtensionKit;
using System;
using System.Collections.Generic;

namespace Obdenix.Runtime
{
    public static class ExtensionPushManager
    {
        #region Public Methods

        public static void PushData(string listName, CustomListDataServicePushInfo info)
        {
            if (listName.IsNullOrWhiteSpace())
            {
                Log.Warning("No list name defined for push action.");
                return;
            }

            // Any null along the chain, or an element that is not a CustomListElement, fails the
            // pattern and lands in the warning branch.
            if (!(RuntimePage.Current.ViewerEngine?.Obdenix?.Data?.Elements?[listName] is CustomListElement listElement))
            {
                Log.Warning($"List name '{listName}' not valid for push action.");
                return;
            }

            // Check if null to "satisfy" the static code analysis.
            if (listElement == null)
                return;

            if (info == null)
            {
                Log.Warning("Update info not valid for push action.");
                return;
            }

            try
            {
                if (info.Action == CustomListDataServicePushAction.Update)
                {
                    // If no items are present "redirect" to add because update is not relevant.
                    if (listElement.Items.Count == 0)
                    {
                        // Overwrites the caller's info.Action; control then falls out of this
                        // branch into the Add handling below, so the items are appended.
                        info.Action = CustomListDataServicePushAction.Add;
                    }
                    else
                    {
                        // Valid indices run from 0 to Count - 1; with 3 items, Index 3 is
                        // rejected.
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

                        // An update changes exactly one existing item, so the request must carry
                        // exactly one item.
                        if (info.Items.Count > 1)
                        {
                            Log.Warning("Update action contains more than one item for push method on runtime engine.");
                            return;
                        }

                        var item = info.Items[0];
                        if (item != null)
                        {
                            var itemToUpdate = listElement.Items[info.Index];
                            if (itemToUpdate != null)
                            {
                                // Each entry maps a property name to a new value; entries whose
                                // property lookup yields null, and properties that are not string,
                                // number or boolean elements, are skipped.
                                foreach (var kvp in item)
                                {
                                    var propertyName = kvp.Key;
                                    var propertyValue = kvp.Value;

                                    var property = itemToUpdate.Properties[propertyName];
                                    if (property != null)
                                    {
                                        // Null becomes an empty string and non-strings go through
                                        // ToString, so a value of 42 is stored as "42".
                                        if (property is StringElement stringElement)
                                        {
                                            if (propertyValue == null)
                                            {
                                                propertyValue = string.Empty;
                                            }
                                            else if (!(propertyValue is string))
                                            {
                                                propertyValue = propertyValue.ToString();
                                            }

                                            stringElement.SetValue(propertyValue);
                                        }
                                        else if (property is NumberElement numberElement)
                                        {
                                            if (propertyValue == null)
                                            {
                                                propertyValue = 0.0d;
                                            }
                                            else if (!(propertyValue is double) && double.TryParse(propertyValue.ToString(), out var result))
                                            {
                                                propertyValue = result;
                                            }

                                            numberElement.SetValue(propertyValue);
                                        }
                                        else if (property is BooleanElement boolElement)
                                        {
                                            if (propertyValue == null)
                                            {
                                                propertyValue = false;
                                            }
                                            else if (!(propertyValue is bool) && bool.TryParse(propertyValue.ToString(), out var result))
                                            {
                                                propertyValue = result;
                                            }

                                            boolElement.SetValue(propertyValue);
                                        }
                                    }
                                }
                            }
                        }

                        // The update is finished here and must not reach the Add/Remove chain
                        // below.
                        return;
                    }
                }

                if (info.Action == CustomListDataServicePushAction.Add)
                {
                    if (info.Items == null || info.Items.Count == 0)
                    {
                        Log.Warning("Add action does not contain any items for push method.");
                        return;
                    }

                    // All items in the request are passed to the list in one call.
                    listElement.Add(info.Items);
                }
                else if (info.Action == CustomListDataServicePushAction.Remove)
                {
                    // Same index range check as for updates.
                    if (info.Index < 0 || info.Index >= listElement.Items.Count)
                    {
                        Log.Warning("Remove action does not contain a valid index for push method.");
                        return;
                    }

                    listElement.RemoveAt(info.Index);
                }
                else
                {
                    Log.Warning($"Action '{info.Action}' not supported for push method on runtime engine.");
                }
            }
            catch (Exception x)
            {
                Log.Error(x);
            }
        }
        #endregion
    }

}
