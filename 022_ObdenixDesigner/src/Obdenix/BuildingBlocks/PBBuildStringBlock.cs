/*
 * Builds a string-output block whose text holds #[name]# placeholders and gives each placeholder
 * its own value socket named PH_ plus the name. When text editing finishes, the text is parsed,
 * the placeholders go into _placeholders and are saved as JSON under the PLACEHOLDERS state key,
 * and UpdateInputs makes the sockets match that list. The constructor reads the same key back, so
 * a reloaded block gets its sockets again. GenerateCode emits a string.gsubph call with the text
 * in a Lua long bracket and a table mapping each placeholder name to the code of the value
 * connected to its socket.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Obdenix.Common;
using Obdenix.Designer.Core;
using StringExtensions = Obdenix.StringExtensions;
using PlaceholderText = Obdenix.Runtime.Scripting.PlaceholderText;

namespace Obdenix.BuildingBlocks;

[TypeName("pb_text_build", typeof(Constants), nameof(Constants.TypeKeyPbTextBuild))]
[BlockDescription("Write a text with #[placeholders]# and pass the parameters as strings", "String", "<Parameter>",
    "<block type=\"pb_sql_executenonquery_custom\" data=\"sql\">" +
    "  <field name=\"CONNECTION\">Cl8j9LPkLvKMEXzg39vprCHEsbQ=</field>" +
    "  <value name=\"STATEMENT\">" +
    "    <block type=\"pb_text_build\" PLACEHOLDERS=\"[{'n':'table','r':[{'s':24,'e':32}]},{'n':'text_column','r':[{'s':74,'e':88}]},{'n':'number_column','r':[{'s':93,'e':109}]}]\">" +
    "      <field name=\"TEXT\">INSERT INTO [database].[#[table]#]([TextColumn],[NumberColumn])VALUES(\\'#[text_column]#\\', #[number_column]#)</field>" +
    "      <value name=\"PH_table\">" +
    "        <block type=\"text_2\">" +
    "          <field name=\"TEXT\">MyTab</field>" +
    "        </block>" +
    "      </value>" +
    "      <value name=\"PH_text_column\">" +
    "        <block type=\"text_2\">" +
    "          <field name=\"TEXT\">MyCol</field>" +
    "        </block>" +
    "      </value>" +
    "      <value name=\"PH_number_column\">" +
    "        <block type=\"text_2\">" +
    "          <field name=\"TEXT\">123</field>" +
    "        </block>" +
    "      </value>" +
    "    </block>" +
    "  </value>" +
    "</block>"
)]
public class PBBuildStringBlock : Block
{
    /// <summary>
    /// Current placeholders parsed from the text. UpdateInputs treats this list as the set of
    /// sockets that must exist, so it has to be filled before each UpdateInputs call.
    /// </summary>
    private readonly PlaceholderCollection _placeholders = new PlaceholderCollection();

    public PBBuildStringBlock(Workspace workspace, string typeName, string id, string? data, string? state) :
        base(workspace, typeName, id, data, state)
    {
        // The edit-finished handler rebuilds the placeholder list once, when edit mode ends,
        // rather than on each keystroke.
        var textField = new FieldMultilineTextInput(string.Empty);
        textField.Control.EditModeFinished += OnControlEditModeFinished;

        AppendDummyInput()
            .AppendField(Loc("PbBuildStringBlock_in_text"))
            .AppendFieldImage(FieldImage.CreateEmbeddedResourceStringFor("QuoteOpen.png"), 12, 12, "\"")
            .AppendField(textField, "TEXT")
            .AppendFieldImage(FieldImage.CreateEmbeddedResourceStringFor("QuoteClose.png"), 12, 12, "\"");

        AppendDummyInput().AppendField(Loc("PbBuildStringBlock_replace_placeholders"));
        // Sockets are not saved on their own; they are recreated from this JSON, so an empty value
        // or a null parse result leaves the block with no placeholder sockets.
        string? placeholdersJson = State.Get("PLACEHOLDERS");
        if (StringExtensions.IsNotNullOrEmpty(placeholdersJson))
        {
            var ph = PlaceholderText.FromJsonRepresentation(placeholdersJson);
            if (ph != null)
            {
                _placeholders.AddRange(ph);
            }
        }

        // Passes false so that building the block raises no block-changed event.
        UpdateInputs(false);
        SetColour(Constants.BlocksHueText);
        SetOutput(true, "String");
        SetToolTip(Loc("_General_ALetter_Word_OrLineOfText_WithPlaceholders"));
    }

    protected override void UpdateDynamicInputsForMarker(Block markerBlock)
    {
        // Copies this block's TEXT value onto the marker block.
        markerBlock.SetFieldValue((string?) GetFieldValue("TEXT"), "TEXT");
    }

    private void UpdateInputs(bool raiseEvent)
    {
        bool blockChanged = false;
        // ToArray takes a snapshot because RemoveInput below changes the input collection while it
        // is being looped over.
        foreach (var input in GetInputsWhereNameStartsWith("PH_").ToArray())
        {
            string placeholderName = input.Name.Substring("PH_".Length);
            if (!_placeholders.Any(p => p.Name == placeholderName))
            {
                // A block still plugged into a socket that is going away is disconnected and
                // bumped away from this block before the socket is removed.
                if (input.IsConnected())
                {
                    var connection = input.Connection.TargetConnection;
                    input.Connection.Disconnect();
                    connection.BumpAwayFrom(input.Connection);
                }

                RemoveInput(input.Name, true);
                blockChanged = true;
            }
        }

        // Only missing sockets are appended. Existing ones keep their connections, so editing the
        // text does not detach values of placeholders that are still present. New sockets go to
        // the end, so socket order follows when a placeholder first appeared, not its position in
        // the text.
        if (_placeholders.Count > 0)
        {
            foreach (var ph in _placeholders)
            {
                string pbInputName = "PH_" + ph.Name;
                var pbInput = GetInput(pbInputName);
                if (pbInput == null)
                {
                    var pbVi = AppendValueInput(pbInputName)
                        .SetCheck("String", "Number");
                    pbVi.AppendFieldLabel(ph.Name);
                    // The placeholder name is stored in Data because GenerateCode takes the Lua
                    // table key from Data, not from the input name.
                    pbVi.Data = ph.Name;
                    blockChanged = true;
                }
            }
        }

        // The event fires only when a socket was actually added or removed.
        if (raiseEvent && blockChanged)
        {
            Blockx.Events.RaiseBlockChangedCustomEvent(this, new PBBuildStringEventInfo());
        }
    }

    public override CodeInfo GenerateCode()
    {
        string textFormat = (string?) GetFieldValue("TEXT");

        var paramDefinitions = new List<string>();
        // Inputs whose Data is not a string are skipped. Example: text "Hi #[who]#" with the who
        // socket giving code V yields string.gsubph([[Hi #[who]#]], { who = V }).
        foreach (var input in GetInputsWhereNameStartsWith("PH_"))
        {
            if (input.Data is string paramName)
            {
                // An empty socket becomes '' so the table still has an entry for that placeholder.
                string valuecode = Blockx.Lua.ValueToCode(this, input.Name, Order.None) ?? "''";
                paramDefinitions.Add($"{paramName} = {valuecode}");
            }
        }

        // The text goes inside a Lua long bracket, so quotes in it need no escaping.
        string level = LongBracketLevel(textFormat);
        return ($"string.gsubph([{level}[{textFormat}]{level}], {{ {string.Join(", ", paramDefinitions)} }})", Order.Atomic);
    }

    /// <summary>
    /// Returns the shortest run of '=' whose closing long bracket does not occur in the text.
    /// </summary>
    private static string LongBracketLevel(string? text)
    {
        // The extra "]" stands for the bracket that follows the text, so a text ending in "]" is
        // caught too: for "a]" the content is "a]]", which holds "]]", so the level becomes "="
        // and the literal is [=[a]]=].
        string content = (text ?? string.Empty) + "]";
        string level = string.Empty;
        // Each pass adds one "="; text containing no "]]" gives the empty level and a plain
        // [[...]] literal.
        while (content.Contains("]" + level + "]"))
        {
            level += "=";
        }
        return level;
    }

    /// <summary>
    /// Quick add is always offered for this block, and the default block it adds is the "text_2"
    /// type returned below.
    /// </summary>
    public override bool HasDefaultQuickAddBlock(Connection connection)
    {
        return true;
    }

    public override string GetDefaultQuickAddTooltip(Connection connection)
    {
        return Loc("Block_QuickAdd_AddSimple_0_Block", "text");
    }

    public override object GetDefaultQuickAddBlock(Connection connection)
    {
        return "text_2";
    }

    protected override bool UseWrappingBlockOptionsForContextMenu()
    {
        return true;
    }

    protected override ContextMenuOptions GetWrappingBlockOptionsForContextMenu()
    {
        // Adds the default quick-wrap actions, built with Block.QuickWrapLengthOf, to the base
        // wrapping options.
        return base.CreateDefaultQuickWrapActions(base.GetWrappingBlockOptionsForContextMenu(),
            Block.QuickWrapLengthOf);
    }

    protected override void OnContextMenuItemClicked(object sender, RoutedEventArgs e)
    {
        var actionID = this.GetContextMenuActionID(sender);
        // The quick-wrap action is handled first; the base handler still runs for the same click.
        this.HandleDefaultQuickWrapActionID(actionID);
        base.OnContextMenuItemClicked(sender, e);
    }

    private void OnControlEditModeFinished(object sender, RoutedEventArgs e)
    {
        // The list is rebuilt from scratch, so placeholders removed from the text drop out of it
        // and UpdateInputs then removes their sockets.
        _placeholders.Clear();

        string textFormat = (string?) this.GetFieldValue("TEXT");
        if (textFormat.IsNullOrEmpty())
        {
            // Empty text stores null so no earlier placeholder JSON is restored on reload.
            State.Set("PLACEHOLDERS", null);
        }
        else
        {
            var ph = PlaceholderText.Parse(textFormat, true);
            _placeholders.AddRange(ph);

            // This JSON is what the constructor reads back when the block is loaded again.
            string phJson = PlaceholderText.ToJsonRepresentation(ph);
            State.Set("PLACEHOLDERS", phJson);
        }

        UpdateInputs(raiseEvent: true);
    }
}
