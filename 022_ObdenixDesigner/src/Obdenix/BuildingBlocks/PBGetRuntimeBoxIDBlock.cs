/*
 * Value block that emits the field read runtime.properties.BoxID as a String. Unlike most
 * neighbouring runtime blocks, it sets no tooltip.
 */
using System;

namespace Obdenix.BuildingBlocks
{
    [TypeName("pb_get_runtime_boxid")]
    [BlockDescription("TBD")]
    public class PBGetRuntimeBoxIDBlock : Block
    {
        public PBGetRuntimeBoxIDBlock(Workspace workspace, string typeName, string id)
            : base(workspace, typeName, id)
        {
            AppendDummyInput().AppendField(Loc("SnippetsCollection_GetBoxID"));

            SetColour(Constants.BlocksHueObdenixRuntime);
            SetOutput(true, "String");
        }
        public override CodeInfo GenerateCode()
        {
            // This reads the same runtime.properties table that PBGetRuntimePropertyBlock indexes
            // by its dropdown choice.
            return ("runtime.properties.BoxID", Order.Atomic);
        }
    }
}
