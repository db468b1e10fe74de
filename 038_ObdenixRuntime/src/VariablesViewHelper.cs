/*
 * Builds short text and HTML fragments that show runtime values in a variables view.
 * IEnumerableToHtmlView produces a brace-wrapped preview of up to ten items. The other two methods
 * build HTML that lists name/value pairs, one from a list element's property set and one from any
 * object via reflection. All methods are static and share no state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Obdenix.Runtime.Scripting;

namespace Obdenix.Runtime
{
    public class VariablesViewHelper
    {
        /// <summary>
        /// Number of elements shown before the preview is cut off and the count is appended.
        /// </summary>
        private const int ListViewMaxCount = 10;

        /// <summary>
        /// This method converts any IEnumerable to a htmlV string
        /// </summary>
        public static string IEnumerableToHtmlView(IEnumerable items, int? count = null)
        {
            if (items == null)
            {
                return ("Null");
            }
            // The element type comes from the array type or the first generic argument, otherwise
            // object. List<int> gives int, Dictionary<string,int> gives string, and a non-generic
            // collection gives object.
            var itemType = items.GetType().IsArray ? items.GetType().GetElementType() : (items.GetType().GetGenericArguments().FirstOrDefault() ?? typeof(object));
            int collectionCount = 0;
            // Only IList supplies its own count. Otherwise the caller's count is used, or 0 when
            // none is given.
            if (items is IList)
            {
                collectionCount = ((IList)items).Count;
            }
            else if (count != null)
            {
                collectionCount = (int)count;
            }

            var addText = " ... - List count: ";
            var itemsStart = "{ ";
            var itemsClose = " }";

            // case: the items are user class/struct object types or another nested IEnumerables
            if (!itemType.IsValueType && !itemType.Equals(typeof(string)))
            {
                // Reference-type elements other than strings are not listed. Only the collection
                // type name and count are shown, e.g. "{ System.Int32[][] ... - List count: 3 }".
                return itemsStart + items.GetType()?.ToString() + addText + collectionCount + itemsClose;
            }


            string delementbymiter = string.Empty;
            if (itemType.Equals(typeof(string)))
            {
                delementbymiter = "\"";
            }

            string stringv = "";
            int index = 0;
            foreach (var element in items)
            {

                // With 12 ints, ten values are written and then " ... - List count: 12" is
                // appended before stopping.
                if (index == ListViewMaxCount)
                {
                    stringv += addText + collectionCount;
                    break;
                }

                // String elements are quoted. A null element appears as an empty entry between the
                // delimiters.
                stringv += delementbymiter + (element != null ? element.ToString() : null) + delementbymiter + ", ";
                index++;
            }
            // Removes the trailing ", " left by the last listed element. When the count text was
            // appended, nothing is trimmed.
            stringv = stringv.TrimEnd(' ', ',');

            return itemsStart + stringv + itemsClose;
        }
        public static string ObjectElementUserDataToHtmlView(ObjectElementUserData objElementUserData)
        {
            // Returns the text "Null" for a missing wrapper or a missing value.
            if (objElementUserData?.Value == null)
            {
                return ("Null");
            }

            var stringContentBuilder = new StringBuilder();

            DataElement metaData;
            // get the parent object if it is a reloadable list element
            if (objElementUserData?.Parent is DynamicUserData<ReloadableListElement> reloadListElementUserData)
            {
                metaData = reloadListElementUserData.Value;
            }
            // get the parent object if it is ListElementUserData type
            else if (objElementUserData?.Parent is ListElementUserData listElementUserData)
            {
                // If the value is not a DataElement, the cast gives null and the heading shows
                // empty braces.
                metaData = listElementUserData.Value as DataElement;
            }
            else
            {
                // Any other parent type yields null, not the "Null" text.
                return null;
            }


            stringContentBuilder.Append("<span style='font-size: 6px;'>&#x25E2;</span>&nbsp;" +
                "<span>{" + (metaData == null ? string.Empty : metaData.Name) + "}</span><br/><div>");
            // Writes one bold name span and one value span per property, with "Null" for missing
            // values.
            foreach (var element in objElementUserData.Value.Properties)
            {
                stringContentBuilder.AppendFormat("<span style='float:left; color:#0059b3;font-weight:bold'>&nbsp;&nbsp;&nbsp;");
                stringContentBuilder.Append(element.Name + ":&nbsp;");
                stringContentBuilder.AppendFormat("</span>");
                stringContentBuilder.AppendFormat("<span>");
                stringContentBuilder.Append(element.Value == null ? "Null" : element.Value.ToString());
                stringContentBuilder.AppendFormat("</span><br/>");
            }

            stringContentBuilder.Append("</div>");

            return stringContentBuilder.ToString();
        }
        public static string ObjectToHtmlView(object objectToView)
        {
            if (objectToView == null)
            {
                return ("Null");
            }
            var objType = objectToView.GetType();
            var stringContentBuilder = new StringBuilder();
            stringContentBuilder.Append("<span style='font-size: 6px;'>&#x25E2;</span>&nbsp;" +
                "<span>{" + objectToView.GetType()?.ToString() + "}</span><br/><div>");

            var properties = new List<Tuple<string, object, Type>>();


            // Reads public properties and then public fields, in that order. A getter that throws,
            // or an indexed property read without an index, is shown as an empty string.
            foreach (var prop in objType.GetProperties())
            {
                object value;
                try
                {
                    value = prop.GetValue(objectToView);
                }
                catch
                {
                    value = string.Empty;
                }
                properties.Add(new Tuple<string, object, Type>(prop.Name, value, prop.PropertyType));
            }
            foreach (var field in objType.GetFields())
            {
                object value;
                try
                {
                    value = field.GetValue(objectToView);
                }
                catch
                {
                    value = string.Empty;
                }
                properties.Add(new Tuple<string, object, Type>(field.Name, value, field.FieldType));
            }

            foreach (var element in properties)
            {
                stringContentBuilder.AppendFormat("<span style='float:left; color:#0059b3;font-weight:bold'>&nbsp;&nbsp;&nbsp;");
                stringContentBuilder.Append(element.Item1 + ":&nbsp;");
                stringContentBuilder.AppendFormat("</span>");

                string propertyString;
                // Strings are quoted, and other reference types are wrapped in encoded braces.
                // Value types are written with plain ToString.
                if (element.Item3.Equals(typeof(string)))
                {
                    propertyString = element.Item2 == null ? "Null" : ("\"" + element.Item2.ToString() + "\"");
                }
                else if (!element.Item3.IsValueType && !element.Item3.Equals(typeof(string)))
                {
                    propertyString = element.Item2 == null ? "Null" : ("&#123;" + element.Item2.ToString() + "&#125;");
                }
                else
                {
                    propertyString = element.Item2 == null ? "Null" : element.Item2.ToString();
                }

                stringContentBuilder.AppendFormat("<span>");
                stringContentBuilder.Append(propertyString);
                stringContentBuilder.AppendFormat("</span><br/>");
            }

            stringContentBuilder.Append("</div>");

            return stringContentBuilder.ToString();
        }
    }
}
