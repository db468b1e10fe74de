/*
 * Describes one ObdenixLink instance within a project, with a string instance id, a name, an
 * active flag, creation and last activation times, an access code, and the client connections and
 * variables recorded for it.
 */
using System;
using System.Collections.Generic;

#nullable disable

namespace Obdenix.HUB.Data.Models
{
    public partial class ObdenixLinkInstance
    {
        /// <summary>
        /// These collections start as empty lists rather than the sets most models here use, so
        /// they are not null on a new instance.
        /// </summary>
        public ObdenixLinkInstance()
        {
            ObdenixLinkClientConnections = new List<ObdenixLinkClientConnection>();
            ObdenixLinkInstanceVariables = new List<ObdenixLinkInstanceVariable>();
        }

        public int ObdenixLinkInstanceId { get; set; }
        public int ObdenixLinkProjectId { get; set; }
        public string InstanceId { get; set; }
        public string Name { get; set; }
        public bool IsActive { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime? LastActivated { get; set; }
        public string AccessCode { get; set; }

        public virtual ObdenixLinkProject ObdenixLinkProject { get; set; }
        public virtual ICollection<ObdenixLinkClientConnection> ObdenixLinkClientConnections { get; set; }
        public virtual ICollection<ObdenixLinkInstanceVariable> ObdenixLinkInstanceVariables { get; set; }
    }
}
