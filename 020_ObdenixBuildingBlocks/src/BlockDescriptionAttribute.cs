using System;

namespace Obdenix.BuildingBlocks;

/// <summary>
/// This attribute may be applied to block definition classes to
/// describe the behavior of this block.
/// </summary>
/// <remarks>
/// The <see cref="T:Obdenix.BuildingBlocks.BlocklyBlockAttribute">BlocklyBlock</see> attribute allows you to specify a textual description of the block.
/// </remarks>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
public class BlockDescriptionAttribute : Attribute
{
    /// <summary>
    /// Initializes a new instance of the <see cref="BlockDescriptionAttribute" /> class.
    /// </summary>
    /// <param name="description">The description.</param>
    /// <param name="output">The description of the output.</param>
    /// <param name="parameters">The description of the parameters.</param>
    /// <param name="notes">Additional notes for the description.</param>
    /// <param name="example">The example XML content.</param>
    public BlockDescriptionAttribute(string description, string output, string parameters, string notes, string example)
    {
        // Full form: description, output, parameters, notes and example.
        Description = description;
        Output = output;
        Parameters = parameters;
        Notes = notes;
        Example = example;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="BlockDescriptionAttribute" /> class.
    /// </summary>
    /// <param name="description">The description.</param>
    /// <param name="output">The description of the output.</param>
    /// <param name="parameters">The description of the parameters.</param>
    /// <param name="example">The example XML content.</param>
    public BlockDescriptionAttribute(string description, string output, string parameters, string example)
    {
        // Same as the full form without notes, which stay null.
        Description = description;
        Output = output;
        Parameters = parameters;
        Example = example;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="BlockDescriptionAttribute" /> class.
    /// </summary>
    /// <param name="description">The description.</param>
    /// <param name="output">The description of the output.</param>
    /// <param name="parameters">The description of the parameters.</param>
    public BlockDescriptionAttribute(string description, string output, string parameters)
    {
        // Form without notes and example, which stay null.
        Description = description;
        Output = output;
        Parameters = parameters;
    }

    /// <summary>
    /// Named form for callers that spell the parts differently: output type, fields or
    /// parameter info, details or usage description, and examples. With no arguments, the parts
    /// are set as named properties.
    /// </summary>
    public BlockDescriptionAttribute(string description = null, string output = null, string parameters = null,
        string notes = null, string example = null, string outputType = null, string fields = null,
        string paramsInfo = null, string details = null, string usageDescription = null, string examples = null)
        : this(description, output ?? outputType, parameters ?? fields ?? paramsInfo, notes ?? details ?? usageDescription, example ?? examples)
    {
    }

    /// <summary>
    /// Initializes the <see cref="BlockDescriptionAttribute" /> class.
    /// </summary>
    /// <param name="obsoleteReason">The reason for obsoleting.</param>
    public BlockDescriptionAttribute(string obsoleteReason)
    {
        // Marks the block as obsolete; Description, Output, Parameters, Notes and Example all stay
        // null.
        ObsoleteReason = obsoleteReason;
    }

    /// <summary>
    /// Gets the description.
    /// </summary>
    /// <value>The description.</value>
    public string Description { get; set; }

    /// <summary>
    /// Gets the description of the output.
    /// </summary>
    /// <value>The description of the output.</value>
    public string Output { get; set; }

    /// <summary>
    /// Gets the description of the parameters.
    /// </summary>
    /// <value>The description of the parameters.</value>
    public string Parameters { get; set; }

    /// <summary>
    /// Gets the notes.
    /// </summary>
    /// <value>The notes.</value>
    public string Notes { get; set; }

    /// <summary>
    /// Gets the example.
    /// </summary>
    /// <value>The example.</value>
    public string Example { get; set; }

    // Other names callers use for the same parts.
    public string ReturnType { get => Output; set => Output = value; }
    public string Outputs { get => Output; set => Output = value; }
    public string Type { get => Output; set => Output = value; }
    public string ReturnInfo { get => Output; set => Output = value; }
    public string InputType { get => Parameters; set => Parameters = value; }
    public string Block_I { get => Parameters; set => Parameters = value; }
    public string Parameter { get => Parameters; set => Parameters = value; }
    public string Values { get => Parameters; set => Parameters = value; }
    public string Warning { get => Notes; set => Notes = value; }
    public string XmlExample { get => Example; set => Example = value; }
    public string Xml { get => Example; set => Example = value; }

    /// <summary>
    /// Gets the reason for obsoleting.
    /// </summary>
    /// <value>
    /// The obsolete reason.
    /// </value>
    public string ObsoleteReason { get; }
}
