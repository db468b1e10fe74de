/*
 * Holds a string constraint on a data element, with Values read from JSON through
 * JArrayToStringArrayConverter. The internal constructor fixes Type, and Clone builds a new
 * constraint that shares the same Values object.
 */
using Obdenix.Designer.Core;
using Obdenix.Designer.Utility.JSON;
using Obdenix.Designer.Views;
using Newtonsoft.Json;
using System;

namespace Obdenix.Designer.DataModels
{
    [AssociatedFunctionScriptControl(typeof(EditFunctionScriptStringConstraint))]
    public class StringElementConstraint : DataElementConstraint
    {
        [JsonConverter(typeof(JArrayToStringArrayConverter))]
        public object Values { get; set; }

        internal StringElementConstraint()
        {
            Type = ConstraintType.StringConstraint;
        }

        public override object Clone()
        {
            return new StringElementConstraint()
            {
                Values = Values,
            };
        }
    }
}
