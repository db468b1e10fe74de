/*
 * Plain holder for one script parameter input: its name, its parsed parameter type and an untyped
 * value. It raises no change notifications when edited.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Views.Administration.ManageBoxViews
{
    public class DesignerScriptParameterInput
    {
        // Holds parameter name, type and current input value.
        public string ParameterName { get; set; }
        public FunctionScriptParameterType ParameterType { get; set; }
        public object Value { get; set; }
    }
}
