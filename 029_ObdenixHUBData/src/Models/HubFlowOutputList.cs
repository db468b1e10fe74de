/*
 * Describes an output list of a hub flow, referencing a database object by id and name, with
 * optional object and data names and a collection of MQTT variables.
 */
#pragma warning disable CS8632
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace Obdenix.HUB.Data.Models;

public class HubFlowOutputList
{
    public int HubFlowOutputListId { get; set; }
    /// <summary>
    /// HubFlowId is nullable, so a list row can exist without a flow.
    /// </summary>
    public int? HubFlowId { get; set; }
    public int OutputListDbObjectId { get; set; }
    public string OutputListDbObjectName { get; set; }
    public string? DbObjectName { get; set; }

    public string? DataName { get; set; }

    public virtual HubFlow HubFlow { get; set; }
    public virtual ICollection<MqttVariable> MqttVariables { get; set; }
}
