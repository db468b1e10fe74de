/*
 * Looks up a data element of the open project by the name in the converter parameter and returns
 * its items. Plain list elements return their items directly. Query list elements take name/value
 * pairs from the binding values and run the query on a background task. The caller gets a
 * collection at once, and the continuation fills it in or marks it as failed or canceled later.
 */
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;

namespace Obdenix.Designer.Controls
{
    public class GetQueryListElementItemsUsingParametersConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var dataInfo = ObdenixProject.Package.Data;

            var elementName = parameter as string;
            // A name with both '?' and ';' is first looked up as a hidden list element. If none is
            // found, only the part before '?' is used as the element name.
            if (elementName.Contains('?') && elementName.Contains(';'))
            {
                // Ja, ich weiß eigentlich ist die folgende Abfrage für List-Elemente gedacht, aber
                // List-Elemente können ja nicht mit einem Platzhalter abgefragt werden, also ist das
                // ein nützliches Hack.
                var hiddenListElement = dataInfo.GetHiddenListElement(elementName);
                if (hiddenListElement != null)
                {
                    return hiddenListElement.Items;
                }

                // Ansonsten versuche es einfach ohne den Query-Parameter.
                elementName = elementName.Split('?')[0];
            }

            var element = dataInfo.Elements[elementName];

            // Query list elements are also list elements, so they are excluded here and handled by
            // the query path below.
            if (element is ListElementInfo listElement and not QueryListElementInfo)
            {
                return listElement.Items;
            }

            if (element is QueryListElementInfo queryElement)
            {
                var parameterValues = new Dictionary<string, object>();
                string currentParameterName = null;

                // The values hold parameter names followed by their values. A leading non-string
                // value is skipped. For example, [ctx, "Id", 5, "Name", "x"] starts at index 1 and
                // gives Id=5 and Name="x"; s tracks whether the next slot is a name (0) or a value
                // (1).
                for (int i = values.Length == 0 || values[0] is string ? 0 : 1, s = 0; i < values.Length; i++)
                {
                    if (s == 0)
                    {
                        if (values[i] is string)
                        {
                            currentParameterName = values[i] as string;
                        }
                        else
                        {
                            // When a name slot is not a string, this increment plus the loop's own
                            // skips both that slot and the value after it, and s stays 0.
                            i++;
                            continue;
                        }
                    }
                    else
                    {
                        // Dictionary.Add throws if the same parameter name appears twice.
                        parameterValues.Add(currentParameterName!, values[i]);
                    }

                    s = (s + 1) % 2;
                }

                var items = new AwaitableObjectElementInfoCollection();
                // The collection is marked as being edited before it is returned, so the binding
                // target receives it while the query is still running.
                items.BeginEdit();

                // The query runs on the thread pool. The continuation is scheduled on the
                // synchronization context that called Convert, so the collection is only changed
                // on that context.
                Task.Run(() => Helpers.QueryHelper.GetOnlyItems(queryElement, parameterValues))
                    .ContinueWith(
                        task =>
                        {
                            // Cancellation and faults are passed on to the collection instead of
                            // being thrown, and its items stay empty.
                            if (task.IsCanceled)
                            {
                                items.SetCanceled();
                                return;
                            }

                            if (task.IsFaulted)
                            {
                                items.SetException(task.Exception);
                                return;
                            }

                            // Change events are turned off while the results are added and turned
                            // back on afterwards, before the edit is ended.
                            items.SuppressChangeEvents();
                            items.AddRange(task.Result);
                            items.ActivateChangeEvents(true);
                            items.EndEdit();
                        },
                        TaskScheduler.FromCurrentSynchronizationContext());

                return items;
            }

            // Element types that are neither list nor query list give null.
            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public static GetQueryListElementItemsUsingParametersConverter Instance = new();
    }
}
