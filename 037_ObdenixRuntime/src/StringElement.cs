/*
 * Defines a string variable element whose value is loaded from XML only if it passes constraint
 * validation. Copy produces a new element carrying just Name and Value.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Linq;
using Newtonsoft.Json;
using Obdenix.Common;

namespace Obdenix.Runtime
{
    /// <summary>
    /// Defines a constant or scripted string element
    /// </summary>
    public class StringElement : VariableDataElement<string>
    {

        public override DataElement Copy() 
        {
            // Only Name and Value are copied; every other setting of the new element, such as MQTT
            // sharing, keeps its default.
            return new StringElement{ Name = Name, Value = Value };
        }

        public override void LoadDataFromXml(XElement element)
        {
            base.LoadDataFromXml(element);

            foreach (var valueElement in element.Elements())
            {
                if (valueElement.Name.LocalName.Equals("Value",StringComparison.Ordinal))
                {
                    // The first "Value" child ends loading whether or not it passes. A rejected
                    // value leaves Value unchanged and does not fall back to the element's own
                    // text.
                    if(ValidateConstrains(valueElement.Value, null))
                    {
                        Value = valueElement.Value;
                    }
                    return;
                }
            }
           
            // element.Value is the concatenated text of all descendants, and is used only when
            // there is no "Value" child.
            if(ValidateConstrains(element.Value, null))
            {   
                Value = element.Value;
            }
        }
       
       

        /// <summary>
        /// Create a <see cref="StringElement"/> from an XElement
        /// </summary>
        /// <param name="element">The XElement</param>
        /// <returns>The <see cref="StringElement"/></returns>
        public static StringElement FromXml(XElement element)
        {
            return FromXml(new StringElement(), element, "String");
        }
    }
}
