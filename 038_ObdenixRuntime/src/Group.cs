using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Xml.Linq;
using Obdenix.Common.Logging;


namespace Obdenix.Runtime
{
    /// <summary>
    /// Defines both group and user lists.
    /// </summary>
    [DebuggerDisplay(value: "{ID,nq} => {SubgroupsDebugDisplay,nq}")]
    internal class Group
    {
        /// <summary>
        /// Gets or sets the name of the group.
        /// </summary>
        public string Name { get; set; }
        
        /// <summary>
        /// Gets or sets the ID of the group.
        /// </summary>
        public int ID { get; set; }
        
        /// <summary>
        /// Gets or sets the IDs of the direct subgroups.
        /// </summary>
        public int[] Subgroups { get; set; }
        
        /// <summary>
        /// Gets a value indicating whether the group has subgoups or not.
        /// </summary>
        public bool HasSubgroups => Subgroups != null && Subgroups.Length > 0; // read-only

        /// <summary>
        /// This is used only by the debugger display and shows, for example, "4,7" or "-" when
        /// there are no subgroups.
        /// </summary>
        private string SubgroupsDebugDisplay => HasSubgroups ? string.Join(",", Subgroups) : "-";


        /// <summary>
        /// The default ID of 0 fails Validate, so a group always needs an explicit positive ID.
        /// </summary>
        public Group()
        {
            Name = "Group";
            ID = 0;
            Subgroups = Array.Empty<int>();
        }


        /// <summary>
        /// IDs must be 1 or greater, while subgroup IDs only need to be non-negative, so 0 passes
        /// as a subgroup.
        /// </summary>
        public bool Validate()
        {
            if (ID < 1) return false;

            if (Subgroups != null && Subgroups.Any(g => g < 0)) return false;

            return true;
        }


        public static Group FromXml(XElement element)
        {
            element.ThrowIfNameAndTypeIsNotValid("Group");

            var group = new Group
            {
                Name = element.AttributeValueOrDefault("Name", defaultValue: "Group"),
                ID = element.AttributeValueOrDefault("ID", defaultValue: 0)
            };

            // A comma list such as "3,x,5" yields {3,5}, because entries that fail to parse are
            // silently dropped.
            var sgref = element.AttributeValueOrDefault("Subgroups", defaultValue: (string)null);
            if (sgref.IsNotNullOrWhiteSpace())
            {
                var gl = new List<int>();

                foreach (var n in sgref.Split(',', StringSplitOptions.RemoveEmptyEntries))
                {
                    if (int.TryParse(n, out var id))
                    {
                        gl.Add(id);
                    }
                }

                // If no entry parses, the empty default array is kept, so Subgroups is never null
                // from XML.
                if (gl.Count > 0)
                {
                    group.Subgroups = gl.ToArray();
                }
            }

            return group;
        }
    }
}
