using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Obdenix.Runtime.Controls;

namespace Obdenix.Runtime.Helpers;

/// <summary>
/// Writes edited control values back into the bound Data or ObjectElement model, and after a write
/// inside a list row calls Update on the owning ListElement.
/// </summary>
public static class BindingHelper
{
    /// <summary>
    ///     Versucht, die BindigSource auf einen neuen Wert zu aktualisieren.
    /// </summary>
    /// <typeparam name="TDataElement">Erwarteter Datentyp, in dem Binding aufgelöst wird.</typeparam>
    /// <typeparam name="TDataType">Erwarteter CLR-Datentyp (z. B. <see cref="string"/>, <see cref="double"/>) des neuen Wertes.</typeparam>
    /// <param name="target">Control, das die <see cref="DependencyProperty"/> besitzt.</param>
    /// <param name="dp"><see cref="DependencyProperty"/>, die aktualisiert werden soll.</param>
    /// <param name="value">Der neue Wert.</param>
    /// <returns><c>true</c>, wenn der Wert in der BindingSource aktualisiert werden konnte, andernfalls <c>false</c>.</returns>
    public static bool TryUpdateBindingSource<TDataElement, TDataType>(DependencyObject target,
                                                                       DependencyProperty dp,
                                                                       TDataType value)
    where TDataElement : DataElement
    {
        // No binding on dp means nothing can be written, so the method returns false.
        var bindingExpression = BindingOperations.GetBindingExpression(target, dp);
        if (bindingExpression != null)
        {
            // 1. Versuch: Direkt an das Data-Objekt binden
            if (bindingExpression.ResolvedSource is Data source)
            {
                // The element must be exactly TDataElement; a bound element of another type falls
                // through to the ObjectElement attempt and then to false.
                if (bindingExpression.ResolvedSourcePropertyName is string resolvedSourceName
                    && source.Elements?[resolvedSourceName] is TDataElement dataElement)
                {
                    dataElement.SetValue(value);
                    return true;
                }
            }

            // 2. Versuch: Über Objekt-Elemente (IsInListEditMode) / an Udts binden
            if (bindingExpression.ResolvedSource is ObjectElement udtSource)
            {
                // Row properties of a list or UDT live in ObjectElement.Properties, not in
                // Data.Elements.
                if (bindingExpression.ResolvedSourcePropertyName is string resolvedSourceName
                    && udtSource.Properties?[resolvedSourceName] is TDataElement dataElement)
                {
                    dataElement.SetValue(value);

                    // Wurde in der Liste geändert? Dann die Änderung bei der ListElement triggern
                    if (bindingExpression.ParentBinding?.Path?.Path is string path)
                    {
                        // Determine code position after the [
                        var index = bindingExpression.ParentBinding?.Path?.Path?.IndexOf("[");
                        // IndexOf returns -1 when there is no bracket and 0 when the path starts
                        // with one; both go to the visual-tree fallback. Example: "Rows[3].Name"
                        // gives 4, so the list name is "Rows".
                        if (index > 0)
                        {
                            // Assume Path is of form "xyzListElement[<RowIndex>].<PropertyName>"
                            string listElementName = path.Substring(0, index!.Value);

                            // Is in some data list row? Then trigger a change of the ListElement!
                            if ((bindingExpression.DataItem as Data)?.Elements[listElementName] is ListElement listElement)
                            {
                                listElement.Update();
                            }
                        }
                        else
                        {
                            // That didn't work. Possibly we are in a obdenix tile with exactly one row, so the path
                            // is not of the above form. In this case it is of form "<PropertyName>", only...
                            var parent = VisualTreeHelper.GetParent(target);
                            // Stays empty if the walk ends without finding a Obdenix container;
                            // then no ListElement lookup runs.
                            string propertyName = string.Empty;
                            while (parent != null)
                            {
                                // The walk starts from the grandparent of target, so the direct
                                // parent itself is never checked.
                                parent = VisualTreeHelper.GetParent(parent);
                                // Reaching the root returns true, since the value has already
                                // been written.
                                if (parent == null)
                                    return true;

                                // The nearest ObdenixItemsControl or ObdenixTile wins, whichever
                                // comes first going upward.
                                if (parent is ObdenixItemsControl itemsControl)
                                {
                                    // The list name comes from whatever property the ItemsSource
                                    // binding resolved to.
                                    propertyName = itemsControl.GetBindingExpression(ItemsControl.ItemsSourceProperty)
                                                      .ResolvedSourcePropertyName;

                                    break;
                                }

                                if (parent is ObdenixTile tile)
                                {
                                    propertyName = tile.Source;

                                    break;
                                }
                            }

                            // Is in some data list row? Then trigger a change of the ListElement!
                            if (bindingExpression.DataItem is ObjectElement
                                && ((parent as ObdenixTile)?.Parent as FrameworkElement)?.DataContext is Data tileDataSource)
                            {
                                if (tileDataSource.Elements[propertyName] is ListElement listElement)
                                {
                                    listElement.Update();
                                }
                            }
                            else if (bindingExpression.DataItem is ObjectElement
                                     && (parent as ObdenixItemsControl)?.DataContext is Data itemsControlDataSource)
                            {
                                if (itemsControlDataSource.Elements[propertyName] is ListElement listElement)
                                {
                                    listElement.Update();
                                }
                            }
                        }
                    }

                    // Returns true whenever the row value was written, even if no ListElement was
                    // found to update.
                    return true;
                }
            }
        }

        // Also reached when the source is neither Data nor ObjectElement, or when the named
        // element is missing or of a different type.
        return false;
    }

    /// <summary>
    ///     Versucht, die BindigSource auf einen neuen Wert zu aktualisieren.
    /// </summary>
    /// <param name="target">Control, das die <see cref="DependencyProperty" /> besitzt.</param>
    /// <param name="dp"><see cref="DependencyProperty" />, die aktualisiert werden soll.</param>
    /// <param name="value">Der neue Wert.</param>
    /// <returns>
    ///     <c>true</c>, wenn der Wert in der BindingSource aktualisiert werden konnte, andernfalls <c>false</c>.
    /// </returns>
    public static bool TryUpdateBindingSourceForString(DependencyObject target, DependencyProperty dp, string value)
        => TryUpdateBindingSource<StringElement, string>(target, dp, value);

    /// <summary>
    ///     Versucht, die BindigSource auf einen neuen Wert zu aktualisieren.
    /// </summary>
    /// <param name="target">Control, das die <see cref="DependencyProperty" /> besitzt.</param>
    /// <param name="dp"><see cref="DependencyProperty" />, die aktualisiert werden soll.</param>
    /// <param name="value">Der neue Wert.</param>
    /// <returns>
    ///     <c>true</c>, wenn der Wert in der BindingSource aktualisiert werden konnte, andernfalls <c>false</c>.
    /// </returns>
    public static bool TryUpdateBindingSourceForNumber(DependencyObject target, DependencyProperty dp, double value)
        => TryUpdateBindingSource<NumberElement, double>(target, dp, value);

    /// <summary>
    ///     Versucht, die BindigSource auf einen neuen Wert zu aktualisieren.
    /// </summary>
    /// <param name="target">Control, das die <see cref="DependencyProperty" /> besitzt.</param>
    /// <param name="dp"><see cref="DependencyProperty" />, die aktualisiert werden soll.</param>
    /// <param name="value">Der neue Wert.</param>
    /// <returns>
    ///     <c>true</c>, wenn der Wert in der BindingSource aktualisiert werden konnte, andernfalls <c>false</c>.
    /// </returns>
    public static bool TryUpdateBindingSourceForBoolean(DependencyObject target, DependencyProperty dp, bool value)
        => TryUpdateBindingSource<BooleanElement, bool>(target, dp, value);

    /// <summary>
    ///     Versucht, die BindigSource auf einen neuen Wert zu aktualisieren.<br/>
    ///     Für EditableContent, wo der Typ der Ziel-BindingSource nicht bekannt ist.
    /// </summary>
    /// <param name="target">Control, das die <see cref="DependencyProperty" /> besitzt.</param>
    /// <param name="dp"><see cref="DependencyProperty" />, die aktualisiert werden soll.</param>
    /// <param name="stringValue">Der neue Wert als String.</param>
    /// <returns>
    ///     <c>true</c>, wenn der Wert in der BindingSource aktualisiert werden konnte, andernfalls <c>false</c>.
    /// </returns>
    /// <param name="beforeUpdatingListElementAction">Optional action that is invoked right before the affected
    ///     ListElement is updated.</param>
    public static bool TryUpdateBindingSourceForStringOrNumber(DependencyObject target, DependencyProperty dp, string stringValue,
                                                               Action beforeUpdatingListElementAction = null)
    {
        // Used for editable content whose target element type is unknown. Text is tried as a
        // StringElement first, then parsed as a number.
        var bindingExpression = BindingOperations.GetBindingExpression(target, dp);
        if (bindingExpression != null)
        {
            // List-first: write directly into a live indexed row and update only its ListElement.
            if (TryWriteToLiveIndexedRow(bindingExpression, stringValue, beforeUpdatingListElementAction))
            {
                return true;
            }

            // 1. Versuch: Direkt an das Data-Objekt binden
            if (bindingExpression.ResolvedSource is Data source)
            {
                if (bindingExpression.ResolvedSourcePropertyName is string resolvedSourceName
                    && source.Elements?[resolvedSourceName] is StringElement stringEmnt)
                {
                    stringEmnt.SetValue(stringValue);
                    return true;
                }

                // Uses double.TryParse with the current culture. If the text does not parse, the
                // value is left unchanged and the method continues to the ObjectElement attempt.
                if (bindingExpression.ResolvedSourcePropertyName is string resolvedSourceName2
                    && source.Elements?[resolvedSourceName2] is NumberElement numbElement
                    && double.TryParse(stringValue, out double val))
                {
                    numbElement.SetValue(val);
                    return true;
                }
            }

            // 2. Versuch: Über Objekt-Elemente (IsInListEditMode) / an Udts binden
            if (bindingExpression.ResolvedSource is ObjectElement udtSource)
            {
                // If neither write succeeds, the method returns false before any list update.
                if (bindingExpression.ResolvedSourcePropertyName is string resolvedSourceName
                    && udtSource.Properties?[resolvedSourceName] is StringElement stringEmnt)
                {
                    stringEmnt.SetValue(stringValue);
                }
                else if (bindingExpression.ResolvedSourcePropertyName is string resolvedSourceName2
                    && udtSource.Properties?[resolvedSourceName2] is NumberElement numbElement
                    && double.TryParse(stringValue, out double val))
                {
                    numbElement.SetValue(val);
                }
                else
                {
                    return false;
                }

                // Wurde in der Liste geändert? Dann die Änderung bei der ListElement triggern
                if (bindingExpression.ParentBinding?.Path?.Path is string path)
                {
                    // Determine code position after the [
                    var index = bindingExpression.ParentBinding?.Path?.Path?.IndexOf("[");
                    if (index > 0)
                    {
                        // Assume Path is of form "xyzListElement[<RowIndex>].<PropertyName>"
                        string listElementName = path.Substring(0, index!.Value);

                        // Is in some data list row? Then trigger a change of the ListElement!
                        if ((bindingExpression.DataItem as Data)?.Elements[listElementName] is ListElement listElement)
                        {
                            // Always runs right before listElement.Update, so callers can prepare
                            // state that the refresh will read.
                            beforeUpdatingListElementAction?.Invoke();
                            listElement.Update();
                        }
                    }
                    else
                    {
                        // That didn't work. Possibly we are in a obdenix tile with exactly one row, so the path
                        // is not of the above form. In this case it is of form "<PropertyName>", only...
                        var parent = VisualTreeHelper.GetParent(target);
                        string propertyName = string.Empty;
                        while (parent != null)
                        {
                            // Same walk as in TryUpdateBindingSource: it starts at the grandparent
                            // and returns true at the root.
                            parent = VisualTreeHelper.GetParent(parent);
                            if (parent == null)
                                return true;

                            if (parent is ObdenixItemsControl itemsControl)
                            {
                                propertyName = itemsControl.GetBindingExpression(ItemsControl.ItemsSourceProperty)
                                                  .ResolvedSourcePropertyName;

                                break;
                            }

                            if (parent is ObdenixTile tile)
                            {
                                propertyName = tile.Source;

                                break;
                            }
                        }

                        // Is in some data list row? Then trigger a change of the ListElement!
                        if (bindingExpression.DataItem is ObjectElement
                            && ((parent as ObdenixTile)?.Parent as FrameworkElement)?.DataContext is Data tileDataSource)
                        {
                            if (tileDataSource.Elements[propertyName] is ListElement listElement)
                            {
                                beforeUpdatingListElementAction?.Invoke();
                                listElement.Update();
                            }
                        }
                        else if (bindingExpression.DataItem is ObjectElement
                                 && (parent as ObdenixItemsControl)?.DataContext is Data itemsControlDataSource)
                        {
                            if (itemsControlDataSource.Elements[propertyName] is ListElement listElement)
                            {
                                beforeUpdatingListElementAction?.Invoke();
                                listElement.Update();
                            }
                        }
                    }
                }

                // Returns true for an ObjectElement source once the property value was written.
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Attempts to write directly into the indexed row of a list bound via a path of the form "List[index].Property".
    /// Returns <c>true</c> if a row was found and the write succeeded; in that case the caller should NOT
    /// also run the legacy path. Returns <c>false</c> otherwise so the legacy fallback can take over.
    /// </summary>
    private static bool TryWriteToLiveIndexedRow(BindingExpression bindingExpression, string stringValue,
                                                 Action beforeUpdatingListElementAction)
    {
        // Only applies to paths of the form List[i].Property whose DataItem is a Data and whose 'i' is
        // the row index.
        string path = bindingExpression?.ParentBinding?.Path?.Path;
        // Returning false here, and in every check below, lets the caller try the generic attempts
        // instead.
        if (path is null)
        {
            return false;
        }

        // Find the indexed segment "...[<int>]".
        int lbIdx = path.IndexOf('[');
        int rbIdx = lbIdx >= 0 ? path.IndexOf(']', lbIdx) : -1;
        // Requires a list name before '[' and a ']' after it. "[2].X" and "Rows[2" are rejected.
        if (lbIdx <= 0 || rbIdx <= lbIdx)
        {
            return false;
        }

        // Property portion after the index: either ".Property" or just "Property".
        var propName = path.Substring(rbIdx + 1).TrimStart('.');
        // Only one flat property after the index is supported. "Rows[2].A.B" and "Rows[2][1]" are
        // rejected.
        if (propName.Length == 0 || propName.IndexOf('.') >= 0 || propName.IndexOf('[') >= 0)
        {
            return false;
        }

        string listName = path.Substring(0, lbIdx);
        // Example: "Rows[12].Value" gives listName "Rows", rowIndex 12 and propName "Value".
        if (!int.TryParse(path.Substring(lbIdx + 1, rbIdx - lbIdx - 1), out int rowIndex))
        {
            return false;
        }

        // Rejects bindings not rooted in a Data item and out-of-range rows, so Items[rowIndex]
        // below cannot throw.
        if (bindingExpression.DataItem is not Data ownerData
            || ownerData.Elements[listName] is not ListElement listElement
            || rowIndex < 0 || rowIndex >= listElement.Items.Count)
        {
            return false;
        }

        ObjectElement rowHost = listElement.Items[rowIndex];
        if (rowHost.Properties?[propName] is StringElement rowString)
        {
            rowString.SetValue(stringValue);
        }
        else if (rowHost.Properties?[propName] is NumberElement rowNumber
                 && double.TryParse(stringValue, out double val))
        {
            rowNumber.SetValue(val);
        }
        else
        {
            // Unknown property type or non-numeric text: nothing is written and the list is not
            // updated.
            return false;
        }

        beforeUpdatingListElementAction?.Invoke();
        listElement.Update();
        return true;
    }
}
