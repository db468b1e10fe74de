/*
 * Stores one named value, kept as a string, for an ObdenixLink instance, together with the time it
 * was last updated.
 */
using System;

#nullable disable

namespace Obdenix.HUB.Data.Models
{
    public partial class ObdenixLinkInstanceVariable
    {
        public long ObdenixLinkInstanceVariableId { get; set; }
        public int ObdenixLinkInstanceId { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
        public DateTime UpdatedAt { get; set; }

        public virtual ObdenixLinkInstance ObdenixLinkInstance { get; set; }
    }
}
