/*
 * Bridges MoonSharp tables and the runtime's custom list objects. AddControls exposes the named
 * children of a layout grid to scripts as userdata entries. The conversion methods turn a script
 * table into either a collection of elements or a single element of string-keyed primitive values.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Linq;
using System.Linq.Expressions;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.IO;

using Obdenix;
using Obdenix.Common;
using Obdenix.ExtensionKit;
using Obdenix.Runtime;
using Obdenix.Runtime.Controls;
using Obdenix.Runtime.Scripting;

using MoonSharp.Interpreter;

using Syncfusion.XlsIO;

namespace Obdenix.Runtime
{
    static class RuntimeTableExtensions
    {
        /// <summary>
        /// Children are cast to FrameworkElement, so a child of any other type makes the cast
        /// throw. Entries already in the table are kept, so a script value that shares a control's
        /// name is not overwritten.
        /// </summary>
        public static void AddControls(this Table table, Grid layoutRoot)
        {

            foreach (var element in layoutRoot.Children.Cast<FrameworkElement>().Where(c => c.Name.IsNotNullOrEmpty()))
            {
                if (table[element.Name] == null)
                {
                    table[element.Name] = UserData.Create(element);
                }
            }
        }


        /// <summary>
        /// Returns false only for a null table, since the conversion yields a non-null object for
        /// any other table.
        /// </summary>
        public static bool TryCreateCustomListObjectElementOrCollection(this Table table, out object objectElementOrCollection)
        {
            var result = table.ToCustomListObjectElementOrCollection();
            if (result == null)
            {
                objectElementOrCollection = null;
                return false;
            }
            else
            {
                objectElementOrCollection = result;
                return true;
            }
        }

        /// <summary>
        /// Chooses the shape from the values: if every value is a table, the result is a collection
        /// with one element per entry; otherwise it is a single element. Example: {{a=1},{a=2}}
        /// becomes a collection of two elements, while {name='x', 3} becomes one element holding
        /// only name, because the numeric key 1 is dropped. An empty table counts as array-like and
        /// gives an empty collection.
        /// </summary>
        public static object ToCustomListObjectElementOrCollection(this Table table)
        {
            object result = null;

            if (table != null)
            {
                bool isArrayLike = true;

                foreach (var value in table.Values)
                {
                    if (value.Type != DataType.Table)
                    {
                        isArrayLike = false;
                        break;
                    }
                }

                if (isArrayLike)
                {
                    var collection = new CustomListObjectElementCollection();

                    foreach (var pair in table.Pairs)
                    {
                        // Outer keys are ignored here, and elements are added in the enumeration
                        // order of table.Pairs.
                        var element = pair.Value.Table.ToCustomListObjectElement();
                        collection.Add(element);
                    }

                    result = collection;
                }
                else
                {
                    var element = new CustomListObjectElement();

                    foreach (var pair in table.Pairs)
                    {
                        // Only non-blank string keys are kept, and a value is added only when
                        // TryConvertToPrimitiveValue accepts it. Values it rejects are dropped
                        // without notice.
                        if (pair.Key.Type == DataType.String && pair.Key.String.IsNotNullOrWhiteSpace())
                        {
                            if (pair.Value.TryConvertToPrimitiveValue(out var primitive))
                            {
                                element.Add(pair.Key.String, primitive);
                            }
                        }
                    }

                    result = element;
                }
            }

            return result;
        }

        /// <summary>
        /// Flattens one table into an element of string keys and primitive values, using the same
        /// key and value rules as the single-element branch above. A null table gives null.
        /// </summary>
        public static CustomListObjectElement ToCustomListObjectElement(this Table table)
        {
            CustomListObjectElement result = null;

            if (table != null)
            {
                result = new CustomListObjectElement();

                foreach (var pair in table.Pairs)
                {
                    if (pair.Key.Type == DataType.String && pair.Key.String.IsNotNullOrWhiteSpace())
                    {
                        if (pair.Value.TryConvertToPrimitiveValue(out var primitive))
                        {
                            result.Add(pair.Key.String, primitive);
                        }
                    }
                }
            }

            return result;
        }
    }
}
