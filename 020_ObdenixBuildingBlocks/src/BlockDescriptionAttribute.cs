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
    public string Description { get; }

    /// <summary>
    /// Gets the description of the output.
    /// </summary>
    /// <value>The description of the output.</value>
    public string Output { get; }

    /// <summary>
    /// Gets the description of the parameters.
    /// </summary>
    /// <value>The description of the parameters.</value>
    public string Parameters { get; }

    /// <summary>
    /// Gets the notes.
    /// </summary>
    /// <value>The notes.</value>
    public string Notes { get; }

    /// <summary>
    /// Gets the example.
    /// </summary>
    /// <value>The example.</value>
    public string Example { get; }

    /// <summary>
    /// Gets the reason for obsoleting.
    /// </summary>
    /// <value>
    /// The obsolete reason.
    /// </value>
    public string ObsoleteReason { get; }
}
