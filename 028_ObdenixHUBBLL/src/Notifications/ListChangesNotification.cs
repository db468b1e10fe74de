/*
 * MediatR notification carrying a list instruction set and, optionally, the records inserted for
 * each skeleton.
 */
using MediatR;
using Obdenix.HUB.Data.Common.Models.InstructionModels;
using Obdenix.Designer.DataModels;
using System.Collections.Generic;

namespace Obdenix.HUB.BLL.Notifications;

public class ListChangesNotification : INotification
{
    public required ObdenixHUBDataInstructionSet InstructionSet { get; set; }

    /// <summary>
    /// Optional; a null value reaches the Hub as null JSON.
    /// </summary>
    public List<(string skeleton, int records)> InsertedRecordIds { get; set; }
}
