using System;
using Obdenix.Common;

namespace Obdenix.BuildingBlocks;

/// <summary>
/// This attribute may be applied to block definition classes to
/// customize the button which can be used to create new blocks.
/// </summary>
/// <remarks>
/// In addition to the <see cref="BlocklyBlockAttribute">BlocklyBlock</see> attribute, this attribute can be
/// used to provide a custom display name for an add block button.
/// The <see cref="IgnoreAddBlockButtonAttribute">IgnoreAddBlockButton</see> can be used to prevent a button
/// from being created at all.
/// </remarks>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
public class AddBlockButtonAttribute : Attribute
{
    /// <summary>
    /// Initializes a new instance of the <see cref="AddBlockButtonAttribute" /> class.
    /// </summary>
    /// <param name="displayName">The custom button display name.</param>
    public AddBlockButtonAttribute(string displayName)
    {
        // A display name is required; null is rejected.
        DisplayName = displayName.GetOrThrowIfNull(nameof(displayName));
    }

    /// <summary>
    /// Gets the custom display name.
    /// </summary>
    /// <value>
    /// The custom display name.
    /// </value>
    public string DisplayName { get; }
}
