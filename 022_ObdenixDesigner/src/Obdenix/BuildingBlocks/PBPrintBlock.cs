/*
 * Statement block that prints an XML resource document. The constructor fills a dropdown with XML
 * resource names and adds one String input per parameter of the selected document, and changing
 * the selection rebuilds those inputs through UpdateInputs. GenerateCode walks the same Parameters
 * array, pairing input _pN with Parameters[N], to emit Lua that creates a print object, loads the
 * resource, sets the orientation, fills in the parameters and prints.
 */
using static Obdenix.BuildingBlocks.Blockx;
using Obdenix.Designer;
using Obdenix.Designer.DataModels;
using System;
using System.Linq;
using System.Text;

namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_print")]
    [BlockDescription(Description = "Prints a document", Type = "Statement", Parameter = "RESOURCE:Enum")]
    public class PBPrintBlock : Block
    {
        /// <summary>
        /// This holds the parameter names in the order their _p inputs were appended. It is null
        /// until a non-blank resource has been loaded.
        /// </summary>
        protected string[] Parameters { get; set; }

        public PBPrintBlock(Workspace workspace, string typeName, string id) : 
            base(workspace, typeName, id)
        {
            var resources = DataHelper.GetResourceNames(true, ResourceInfoTypes.Xml);
            string defaultResource = null;
            FieldDropdown fieldDropdown;
            // With no XML resources, the block is marked invalid and the dropdown is empty, which
            // leaves defaultResource null so UpdateInputs adds no inputs.
            if (resources == null || resources.Length == 0)
            {
                SetIsValid(false);
                fieldDropdown = new FieldDropdown(new string[0]);
            }
            else
            {
                defaultResource = resources[0];
                fieldDropdown = new FieldDropdown(resources, defaultResource);
            }

            fieldDropdown.Control.SelectionChanged += OnListFieldSelectionChanged;

            AppendDummyInput()
                .AppendField(Loc("_General_PrintBlock"))
                .AppendField(fieldDropdown, "RESOURCE");

            AppendDummyInput()
                .AppendField(Loc("_General_PBPrintBlock_ToDefaultPrinter"));

            AppendDummyInput()
                .AppendField(Loc("_General_PBPrintBlock_In"))
                .AppendFieldDropdown(new OptionList
                {
                        { Loc("_General_Landscape"), "LANDSCAPE" },
                        { Loc("_General_Portrait"), "PORTRAIT" },
                }, "ORIENTATION")
                .AppendField(Loc("_General_PBPrintBlock_Orientation"));

            // Passing false means building the initial inputs raises no change event; later
            // selection changes call this with the default true.
            UpdateInputs(defaultResource, false);

            SetColour(Constants.BlocksHueListRelated);
            SetPreviousStatement(true);
            SetNextStatement(true);
            SetToolTip(Loc("_General_PBPrintBlock_Tooltip"));
        }

        protected override void UpdateDynamicInputsForMarker(Block markerBlock)
        {
            markerBlock.SetFieldValue(GetFieldValue("RESOURCE"), "RESOURCE");
        }

        protected virtual void UpdateInputs(string resource, bool raiseEvent = true)
        {
            // Clearing Parameters first means a blank resource leaves it null, so GenerateCode
            // writes no update line even if earlier _p inputs remain.
            Parameters = null;

            if (resource.IsNotNullOrWhiteSpace())
            {
                // Old parameter inputs are removed before new ones are added. For example,
                // switching from three parameters to two leaves only _p0 and _p1.
                RemoveInputWhereNameStartsWith("_p", true);

                // This blocks until the asynchronous parameter lookup finishes, so the inputs
                // exist before the constructor or the handler returns.
                Parameters = DataHelper.GetResourceDocumentXmlParametersAsync(resource).WaitAndUnwrapException();
                var c = 0;
                foreach (var p in Parameters)
                {
                    AppendValueInput($"_p{c++}")
                        .SetCheck("String")
                        .AppendField(p);
                }
                if (raiseEvent)
                {
                    this.UpdateAfterContentChange();
                    Blockx.Events.RaiseBlockChangedCustomEvent(this, new PBPrintCustomEventInfo());
                }
            }
        }
        public override CodeInfo GenerateCode()
        {
            var resource = (string)GetFieldValue("RESOURCE");
            if (resource == null)
            {
                // A block without a resource yields only a Lua comment line, which prints nothing.
                return "-- !!! The block lacks the resource !!!\n";
            }

            var parameters = Parameters ?? new string[0];

            var po = Blockx.Lua.Names.GetDistinctName("po", NameType.Variable);
            var sb = new StringBuilder();
            sb.AppendLine($"local {po} = runtime.createPrintObject()");
            sb.AppendLine($"{po}.loadDocumentXmlFromResource('{resource}')");
            // Only LANDSCAPE emits a line; PORTRAIT adds nothing to the generated code.
            if ((string) GetFieldValue("ORIENTATION") == "LANDSCAPE")
            {
                sb.AppendLine($"{po}.landscape = true");
            }

            if (parameters.Length > 0)
            {
                var lineBuilder = new StringBuilder();
                // The doubled brace is an escaped literal {, so this starts the text po.update({
                // using the distinct variable name.
                lineBuilder.Append($"{po}.update({{");

                var pCount = 0;
                var idx = 0;
                foreach (var p in parameters)
                {
                    // idx advances for every parameter, connected or not, so a skipped input never
                    // shifts later parameter names onto the wrong _p input.
                    var value = Lua.ValueToCode(this, $"_p{idx}", Order.None);
                    if (value != null)
                    {
                        lineBuilder.Append(" ").Append(p).Append(" = ").Append(value).Append(",");
                        pCount++;
                    }
                    idx++;
                }

                if (pCount > 0)
                {
                    // For example, parameters Name and Date with only _p1 connected to 'x' build
                    // the text po.update({ Date = 'x', and TrimEnd plus the closing brace turn it
                    // into po.update({ Date = 'x'}). If no input is connected, no update line is
                    // written at all.
                    sb.Append(lineBuilder.ToString().TrimEnd(',')).AppendLine("})");
                }
            }
            sb.AppendLine($"{po}.print()");

            return sb.ToString();
        }

        private void OnListFieldSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // This reads the dropdown's new value and rebuilds the parameter inputs, this time
            // raising the change events.
            var resource = (string)(GetField("RESOURCE") as FieldDropdown).GetValue();

            UpdateInputs(resource);
        }
    }
}
