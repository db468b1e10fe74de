using Obdenix.BuildingBlocks;
using Obdenix.Designer.DataModels;
using System.Windows;
using Constants = Obdenix.BuildingBlocks.Constants;

#nullable enable

namespace Obdenix.Designer.Scripting;

/// <summary>
/// Represents a single instance of a scripting block.
/// </summary>
public class BlockInfo
{
    public const string XmlNone = "---";
    public const string XmlPrefix = "~XML#:";
    public const string VariableIDParameterFormat = "___~VAR{0}ID~___";
    public const string VariableNameParameterFormat = "___~VAR{0}NAME~___";

    /// <summary>
    /// Gets the xml string defining the block.
    /// </summary>
    public string? Xml { get; private set; }

    /// <summary>
    /// Gets the type of this <see cref="BlockInfo"/>.
    /// </summary>
    public string? Type { get; private set; }

    /// <summary>
    /// Gets the data part of the definition. This is mainly used for custom data elements.
    /// </summary>
    public string? Data { get; private set; }

    /// <summary>
    /// Gets or sets additional extra parameters. This is usually static additional information,
    /// like tooltips or formatting hints.
    /// </summary>
    public string? Extra { get; set; }

    /// <summary>
    /// Gets or sets a collection with variable type definitions.
    /// Each type can be a fully qualified type or an alias type.
    /// </summary>
    public string[]? Variables { get; set; }

    /// <summary>
    /// Gets or sets a collection with variable instances.
    /// </summary>
    public VariableCollection? VariableInstances { get; set; }

    private BlockInfo()
    {
    }

    /// <summary>
    /// Creates a block of the given type whose data carries a label resource key and the
    /// declaration of the method it calls, as "label~declaration" (e.g. "pb_runtime_method").
    /// </summary>
    public BlockInfo(string declaration, string labelKey, string type)
    {
        this.Type = type;
        this.Data = $"{labelKey}~{declaration}";
    }

    /// <summary>
    /// Determines whether the current instance is considered valid.
    /// </summary>
    public bool IsValid()
    {
        // XmlNone counts as "no XML", so a definition that is only "---" is valid only through a
        // non-empty Type.
        if (this.Xml is not null && this.Xml != XmlNone)
        {
            return true;
        }

        if (!String.IsNullOrEmpty(this.Type))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Adds a block instance to the workspace.
    /// </summary>
    public Block? AddBlock(Workspace workspace)
    {
        if (this.CreateBlock(workspace) is Block block)
        {
            var offset = workspace.GetWorkspaceOffsetPoint();
            // Drops the new block 10 units inside the visible area, rounding the offset up so the
            // position is whole.
            var point = new Point(10 + Math.Ceiling(offset.X), 10 + Math.Ceiling(offset.Y));
            workspace.AddBlock(block, point.X, point.Y, true, true);
            return block;
        }

        return null;
    }

    /// <summary>
    /// Creates a block instance for the workspace.
    /// Depending on the definition a Xml based of a standard block is created.
    /// </summary>
    public Block? CreateBlock(Workspace workspace, VariableCollection? instance = null)
    {
        Block? block = null;

        if (workspace is not null)
        {
            if (this.Xml is not null)
            {
                // XmlNone marks an intentionally empty XML definition. It produces no block and
                // does not fall through to Type.
                if (this.Xml != XmlNone)
                {
                    var xml = this.Xml;

                    if (this.Variables is not null && this.Variables.Length > 0)
                    {
                        for (int i = 0; i < this.Variables.Length; i++)
                        {
                            Variable? variable = null;

                            // The caller's instance collection may be null or shorter than
                            // Variables. In that case each missing slot falls back to a variable
                            // looked up or created by type.
                            if (instance.IsIndexValid(i))
                            {
                                variable = instance[i];
                            }

                            if (variable is null)
                            {
                                variable = VariableHelper.GetOrCreateVariable(workspace, null, null, this.Variables[i], false);
                            }

                            // Placeholders are numbered from 1 while the loop index starts at 0.
                            // So Variables[0] fills the placeholders built from 1, which are
                            // "___~VAR1ID~___" and "___~VAR1NAME~___".
                            xml = xml.
                                Replace(BlockInfo.CreateVariableIDParameter(i + 1), variable.ID).
                                Replace(BlockInfo.CreateVariableNameParameter(i + 1), variable.Name);
                        }
                    }

                    block = Block.FromXml(xml, workspace, true);
                }
            }
            else if (this.Type is not null)
            {
                block = workspace.CreateBlock(this.Type, null, this.Data, null, false);
                block.SetVariables(instance);
            }
        }

        return block;
    }

    /// <summary>
    /// Creates a block xml string.
    /// </summary>
    public static string? CreateXmlDefinition(string? xml)
    {
        // Whitespace-only XML gives null, so no prefixed definition with an empty body is ever
        // produced.
        if (!xml.IsNotNullOrWhiteSpace())
        {
            return null;
        }

        return $"{XmlPrefix}{xml}";
    }

    /// <summary>
    /// Creates a template string for an id of a variable instance inside an xml definiton.
    /// </summary>
    public static string CreateVariableIDParameter(int variableNumber)
    {
        // The sign is dropped, so -2 and 2 produce the same placeholder.
        return String.Format(VariableIDParameterFormat, Math.Abs(variableNumber));
    }

    /// <summary>
    /// Creates a template string for a name of a variable instance inside an xml definiton.
    /// </summary>
    public static string CreateVariableNameParameter(int variableNumber)
    {
        return String.Format(VariableNameParameterFormat, Math.Abs(variableNumber));
    }

    /// <summary>
    /// Creates a variables definition from a set of variable type strings.
    /// </summary>
    public static string[] CreateVariableDefinitions(params string[] types)
    {
        return types;
    }

    /// <summary>
    /// Converts a stored definition string into a block description. Null, empty or whitespace
    /// input yields null rather than an empty instance.
    /// </summary>
    public static implicit operator BlockInfo?(string? definition)
    {
        if (definition.IsNullOrWhiteSpace())
        {
            return null;
        }

        BlockInfo result = new BlockInfo();

        // A definition that starts with XmlPrefix carries raw block XML after the prefix. The
        // prefix comparison is ordinal-like and culture independent.
        if (definition.StartsWith(XmlPrefix, StringComparison.InvariantCulture))
        {
            result.Xml = definition.Substring(XmlPrefix.Length);
        }
        else
        {
            // Any other definition has the form "Type|Data", for example
            // "pb_get_string_variable|Temperature". Only the first two segments are read; a
            // definition without '|' sets only Type.
            var parts = definition.Split('|');

            if (parts.Length > 0)
            {
                result.Type = parts[0];
            }

            if (parts.Length > 1)
            {
                result.Data = parts[1];
            }
        }

        return result;
    }

    public static implicit operator BlockInfo?(DataElementInfo element)
    {
        return (element, false);
    }

    public static implicit operator BlockInfo?((DataElementInfo element, bool withAssign) tuple)
    {
        DataElementInfo? element = tuple.element;
        bool withAssign = tuple.withAssign;

        // Only string, number, boolean and list elements map to blocks. Any other element type, or
        // null, yields null.
        if (element == null ||
            (element is not ObdenixStringElementInfo &&
            element is not ObdenixNumberElementInfo &&
            element is not ObdenixBooleanElementInfo &&
            element is not ObdenixListElementInfo &&
            element is not ListElementInfo))
        {
            return null;
        }

        if (element is ListElementInfo listElement)
        {
            return XmlBlocks.ListBlock(listElement);
        }

        // With assignment, the result is a setter block preset with a default value: empty text, 0
        // or TRUE. Element types that match none of the three setters fall through to null.
        if (withAssign)
        {
            if (element is ObdenixStringElementInfo)
            {
                // The element name goes straight into the data attribute, so a name containing
                // quotes or '<' would break the XML.
                return BlockInfo.CreateXmlDefinition(
                    $@"
                        <block type=""pb_set_string_variable"" data=""{element.Name}"" xmlns=""{Constants.XmlNamespace}"">
                            <value name=""VALUE"">
                                <block type=""text"">
                                    <field name=""TEXT""></field>
                                </block>
                            </value>
                        </block>");
            }

            if (element is ObdenixNumberElementInfo)
            {
                return BlockInfo.CreateXmlDefinition(
                    $@"
                        <block type=""pb_set_number_variable"" data=""{element.Name}"" xmlns=""{Constants.XmlNamespace}"">
                            <value name=""VALUE"">
                                <block type=""math_number"">
                                    <field name=""NUM"">0</field>
                                </block>
                            </value>
                        </block>");
            }

            if (element is ObdenixBooleanElementInfo)
            {
                return BlockInfo.CreateXmlDefinition(
                    $@"
                        <block type=""pb_set_boolean_variable"" data=""{element.Name}"" xmlns=""{Constants.XmlNamespace}"">
                            <value name=""VALUE"">
                                <block type=""logic_boolean"">
                                    <field name=""BOOL"">TRUE</field>
                                </block>
                            </value>
                        </block>");
            }
        }
        else
        {
            BlockInfo info = new BlockInfo();

            // For a list-type element this branch is never reached, because list elements returned
            // earlier. The getter type is chosen from the element kind.
            if (element is ObdenixStringElementInfo)
            {
                info.Type = "pb_get_string_variable";
            }
            else if (element is ObdenixNumberElementInfo)
            {
                info.Type = "pb_get_number_variable";
            }
            else if (element is ObdenixBooleanElementInfo)
            {
                info.Type = "pb_get_boolean_variable";
            }

            info.Data = element.Name;
            return info;
        }

        return null;
    }
}
