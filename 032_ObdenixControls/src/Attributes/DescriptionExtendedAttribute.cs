/*
 * Extends DescriptionAttribute, usable on any target, with an optional resource key kept beside
 * the plain description text.
 */
using System;
using System.ComponentModel;

namespace Obdenix.Controls.Attributes;

[AttributeUsage(AttributeTargets.All)]
public class DescriptionExtendedAttribute(string description, string? resourceKey = null) : DescriptionAttribute(description)
{
    public string? ResourceKey { get; } = resourceKey;
}
