/*
 * A single HUB list instruction with an opcode, a long row position and a dictionary payload.
 * Validate applies opcode rules after the base name check. AsInstructionSet wraps the instruction
 * as the only item of a new HUB batch.
 */
using System;
using System.Collections.Generic;

#nullable enable
namespace Obdenix.Designer.DataModels
{
    public partial class ObdenixHUBDataListInstruction : ObdenixHUBDataInstruction<Dictionary<string, object>>
    {
        public ObdenixHUBDataListInstructionType OpCode { get; set; }

        /// <summary>
        /// A long, unlike the ushort LineNumber of the non-HUB list instruction.
        /// </summary>
        public long LineNumber { get; set; }

        public ObdenixHUBDataListInstruction(string dataSourceName) : base(dataSourceName)
        {
        }

        public override void Validate()
        {
            base.Validate();
            // Only Set, Append, Remove and Clear are accepted. Set gets no further check, Append
            // needs LineNumber 0, and Remove and Clear need null Data. Any other OpCode throws.
            switch (this.OpCode)
            {
                case ObdenixHUBDataListInstructionType.Set:
                    return;
                case ObdenixHUBDataListInstructionType.Append:
                    if (this.LineNumber != 0L)
                    {
                        throw new InvalidOperationException("Invalid line number for append instruction.");
                    }
                    break;
                case ObdenixHUBDataListInstructionType.Remove:
                case ObdenixHUBDataListInstructionType.Clear:
                    if (this.Data != null)
                    {
                        throw new InvalidOperationException("A clear instruction must not have data.");
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException("Unknown instruction type.");
            }
        }

        /// <summary>
        /// The batch holds this same instance, so changes made after wrapping are visible through
        /// it.
        /// </summary>
        public ObdenixHUBDataInstructionSet AsInstructionSet()
        {
            return new ObdenixHUBDataInstructionSet
            {
                ListInstructions =
                {
                    this
                }
            };
        }
    }
}
