using System;
using Obdenix.Common;

namespace Obdenix.BuildingBlocks;

/// <summary>
/// This attribute may be applied to block definition classes to prevent a button
/// from being created at all.
/// </summary>
/// <remarks>
/// Block providers will automatically create an add block button for each block
/// type. In addition to the <see cref="BlocklyBlockAttribute">BlocklyBlock</see> attribute, this attribute can be
/// used to prevent a button from being created at all.
/// </remarks>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
public class IgnoreAddBlockButtonAttribute : Attribute
{
}
