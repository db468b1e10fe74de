using Obdenix.HUB.Common.JsonConverters;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Obdenix.HUB.Common.Models
{
    /// <summary>
    /// Represents the complete parsed upload defined variable definition.
    /// </summary>
    public class UploadDefinedVariable
    {
        /// <summary>
        /// The variable name.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// The variable value is processed in the HUB space only.
        /// </summary>
        public object DesignerValue { get; set; }
        /// <summary>
        /// The Box variable value is typed to the original Box value, except in the case where no Box value has been set.
        /// In this case the Designer value is taken, but subsequently typed to the appropriate value.
        /// </summary>
        public object BoxValue { get; set; }
        /// <summary>
        /// The Type property sets how BoxValue gets typed when it falls back to the Designer value.
        /// </summary>
        public ObdenixDatatypeEnum Type { get; set; }
        /// <summary>
        /// The set Constraint of type <see cref="NumberConstraint"/>, <see cref="StringConstraint"/> OR NULL.
        /// </summary>
        public object Constraint { get; set; }
    }

    /// <summary>
    /// Represents a parsed number constraint for an upload defined variable.
    /// </summary>
    public class NumberConstraint
    {
        /// <summary>
        /// Min, Max and TickSize describe the allowed numeric range and its step.
        /// </summary>
        public double Min { get; set; }
        public double Max { get; set; }
        public double TickSize { get; set; }
    }

    /// <summary>
    /// Represents a parsed text constraint for an upload defined variable.
    /// </summary>
    public class StringConstraint
    {
        /// <summary>
        /// Values lists the allowed texts and Regex holds a pattern; either one may be set.
        /// </summary>
        public List<string> Values { get; set; }
        public string Regex { get; set; }
    }
}
