using System;
using System.Collections.Generic;

namespace Obdenix.Runtime
{
    /// <summary>
    /// Row changes for a hub data list, sent together. Valid when it holds at least one
    /// instruction and each instruction is valid.
    /// </summary>
    public class ObdenixHUBDataInstructionSet
    {
        public List<ObdenixHUBDataListInstruction> ListInstructions { get; } = new List<ObdenixHUBDataListInstruction>();

        public void Validate()
        {
            ListInstructions.ForEach(i => i.Validate());
            if (ListInstructions.Count == 0)
            {
                throw new InvalidOperationException();
            }
        }
    }

    /// <summary>One row change on a hub data list; Data holds the row as a column-to-value map.</summary>
    public class ObdenixHUBDataListInstruction
    {
        public ObdenixHUBDataListInstruction(string dataSourceName)
        {
            if (string.IsNullOrWhiteSpace(dataSourceName))
            {
                throw new ArgumentException("Invalid data source name.");
            }

            DataSourceName = dataSourceName;
        }

        public string DataSourceName { get; set; }

        public Dictionary<string, object> Data { get; set; }

        public ObdenixHUBDataListInstructionType OpCode { get; set; }

        public long LineNumber { get; set; }

        public void Validate()
        {
            if (string.IsNullOrWhiteSpace(DataSourceName))
            {
                throw new InvalidOperationException("Data source name must not be null or whitespace.");
            }

            switch (OpCode)
            {
                case ObdenixHUBDataListInstructionType.Set:
                    return;
                case ObdenixHUBDataListInstructionType.Append:
                    if (LineNumber != 0L)
                    {
                        throw new InvalidOperationException("Invalid line number for append instruction.");
                    }
                    break;
                case ObdenixHUBDataListInstructionType.Remove:
                case ObdenixHUBDataListInstructionType.Clear:
                    if (Data != null)
                    {
                        throw new InvalidOperationException("A clear instruction must not have data.");
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException("Unknown instruction type.");
            }
        }

        public ObdenixHUBDataInstructionSet AsInstructionSet() => new ObdenixHUBDataInstructionSet { ListInstructions = { this } };
    }
}
