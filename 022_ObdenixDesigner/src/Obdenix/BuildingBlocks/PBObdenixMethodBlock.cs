namespace Obdenix.BuildingBlocks;


/// <summary>
/// Block for calling a parameterless runtime method.
/// </summary>
[TypeName("pb_obdenix_method")]
[BlockDescription("TBD")]
public class PBObdenixMethodBlock : Block
{
    /// <summary>
    /// The lua method.
    /// </summary>
    private string _luaMethod;

    /// <summary>
    /// Initializes a new instance of the <see cref="PBObdenixMethodBlock"/> class.
    /// </summary>
    /// <param name="workspace">The tool window.</param>
    /// <param name="typeName">The type name of the block.</param>
    /// <param name="id">The ID of the block.</param>
    /// <param name="data">The data of the block.</param>
    public PBObdenixMethodBlock(Workspace workspace, string typeName, string id, string data)
        : base(workspace, typeName, id, data)
    {
        // Block data holds two parts: a localisation key for the label and the runtime method
        // name.
        var (setUp, luaMethod) = DataHelper.SplitData<string, string>(data);

        setUp = this.Loc(setUp);
        // Kept for code generation; the name is used exactly as it stands.
        this._luaMethod = luaMethod;

        AppendDummyInput()
            .AppendField(setUp);

        SetColour(Constants.BlocksHueObdenixRuntime);
        SetPreviousStatement(true);
        SetNextStatement(true);
        SetToolTip(Loc("_General_CallMethod_"));
    }

    /// <summary>
    /// Generates code for the block.
    /// </summary>
    public override CodeInfo GenerateCode()
    {
        // Emits obdenix.<method>() with no arguments; the name goes in unquoted.
        return "obdenix." + this._luaMethod + "()\n";
    }
}
