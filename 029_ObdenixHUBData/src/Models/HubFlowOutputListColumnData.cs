/*
 * Describes one output list column by its name, its original name and a column type enum value.
 */
#pragma warning disable CS8632
using System;
using System.ComponentModel.DataAnnotations.Schema;
using Obdenix.HUB.Data.Common.Enums;

namespace Obdenix.HUB.Data.Models;

public class HubFlowOutputListColumnData
{
    public string Name { get; set; }

    public SharedVariableListColumnTypeEnum Type { get; set; }

    public string OriginalName { get; set; }
}
