using static Obdenix.BuildingBlocks.Blockx;

namespace Obdenix.BuildingBlocks;

/// <summary>
/// Sends the text as an alert of type Info to the Obdenix Hub (obdenixhub.sendinfo).
/// </summary>
[TypeName("pb_hub_send_alert_fix")]
[BlockDescription("Sends an alert of type Info to the Obdenix Hub.", "Statement", "VALUE:String")]
public class PBHubSendAlertFixBlock : Block
{
    public PBHubSendAlertFixBlock(Workspace workspace, string typeName, string id)
        : base(workspace, typeName, id)
    {
        AppendValueInput("VALUE")
            .SetCheck("String")
            .AppendField(Loc("_General_SendAlert"));

        SetColour(Constants.BlocksHueObdenixRuntime);
        SetPreviousStatement(true);
        SetNextStatement(true);
        SetToolTip(Loc("SnippetsCollection_SendsAnAlaramOfTypeInfoToTheObdenixHub"));
    }

    public override CodeInfo GenerateCode()
    {
        var text = Lua.ValueToCode(this, "VALUE", Order.High) ?? "''";
        return $"obdenixhub.sendinfo({text})\n";
    }
}
