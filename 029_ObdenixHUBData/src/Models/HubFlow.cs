/*
 * Models a named flow inside a hub flow project, with an optional project flow id and last start
 * time, plus its output lists and per-user trigger preferences; the constructor creates both
 * collections empty.
 */
#pragma warning disable CS8632
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace Obdenix.HUB.Data.Models;

public class HubFlow
{
    public HubFlow()
    {
        HubFlowOutputLists = new HashSet<HubFlowOutputList>();
        HubFlowTriggerUserPreferences = new HashSet<HubFlowTriggerUserPreference>();
    }

    public int HubFlowId { get; set; }

    public int HubFlowProjectId { get; set; }

    public string Name { get; set; }

    public string? ProjectFlowId { get; set; }

    public DateTime? LastStarted { get; set; }

    public virtual HubFlowProject HubFlowProject { get; set; }

    public virtual ICollection<HubFlowOutputList> HubFlowOutputLists { get; set; }

    public virtual ICollection<HubFlowTriggerUserPreference> HubFlowTriggerUserPreferences { get; set; }
}
