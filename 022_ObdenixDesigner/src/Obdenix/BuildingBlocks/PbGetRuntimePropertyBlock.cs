/*
 * Value block that offers the names from RuntimeDataHelper.GetPropertyNames in a dropdown and
 * emits runtime.properties followed by the chosen name. An empty list marks the block invalid, and
 * ValidateCore checks the selection through ValidationHelper.
 */
using System;

namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_get_runtime_property")]
    [BlockDescription(Type = "String", Parameter = "PROPERTY:Enum", Description = "Retrieves Obdenix Box-specific properties.")]
    public class PBGetRuntimePropertyBlock : Block
    {
        public PBGetRuntimePropertyBlock(Workspace workspace, string typeName, string id)
            : base(workspace, typeName, id)
        {
            var properties = RuntimeDataHelper.GetPropertyNames();
            if (properties == null || properties.Length == 0)
            {
                // The dropdown is still added when the list is empty, so the block is built but
                // flagged invalid.
                SetIsValid(false);
            }

            AppendDummyInput()
                .AppendField(Loc("_General_GetProperty"))
                .AppendFieldDropdown(properties, "PROPERTY");

            SetColour(Constants.BlocksHueObdenixRuntime);
            SetOutput(true, "String");
            SetToolTip(Loc("_General_ReturnsRuntimeSpecificPropertyValue_"));
        }
        public override CodeInfo GenerateCode()
        {
            string selectedProperty = (string)GetFieldValue("PROPERTY");

            if (selectedProperty.IsNullOrWhiteSpace())
            {
                // With no selection, the block yields the Lua literal '' instead of a dangling
                // runtime.properties. path.
                return ("''", Order.Atomic);
            }
            // The name is appended unquoted; for example, BoxID gives runtime.properties.BoxID,
            // the same read that PBGetRuntimeBoxIDBlock emits.
            return ("runtime.properties." + selectedProperty, Order.Atomic);
        }
        protected override bool ValidateCore()
        {
            return ValidationHelper.IsRuntimePropertyValid((string)GetFieldValue("PROPERTY"));
        }
    }
}
