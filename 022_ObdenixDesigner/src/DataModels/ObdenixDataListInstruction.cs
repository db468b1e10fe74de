/*
 * A single list instruction with an OpCode, a row position in LineNumber and a dictionary payload.
 * Validate adds opcode rules to the base name check. AsInstructionSet wraps the instruction as the
 * only item of a new batch.
 */
using System;
using System.Collections.Generic;

#nullable enable
namespace Obdenix.Designer.DataModels
{
    public class ObdenixDataListInstruction : ObdenixDataInstruction<Dictionary<string, object>>
    {
        public ObdenixDataListInstructionType OpCode { get; set; }

        /// <summary>
        /// A ushort, so the position ranges from 0 to 65535.
        /// </summary>
        public ushort LineNumber { get; set; }

        public ObdenixDataListInstruction(string dataSourceName) : base(dataSourceName)
        {
        }

        public override void Validate()
        {
            base.Validate();
            // Insert, Set and Update pass with no check on LineNumber or Data. Append needs
            // LineNumber 0, and Remove and Clear need Data to be null. Any OpCode value outside
            // the named cases throws.
            switch (this.OpCode)
            {
                case ObdenixDataListInstructionType.Insert:
                case ObdenixDataListInstructionType.Set:
                case ObdenixDataListInstructionType.Update:
                    return;
                case ObdenixDataListInstructionType.Append:
                    if (this.LineNumber != 0)
                    {
                        throw new InvalidOperationException("Invalid line number for append instruction.");
                    }

                    break;
                case ObdenixDataListInstructionType.Remove:
                case ObdenixDataListInstructionType.Clear:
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
        /// The set holds this same instance, not a copy, so changes made to the instruction after
        /// wrapping are seen through the set.
        /// </summary>
        public ObdenixDataInstructionSet AsInstructionSet()
        {
            return new ObdenixDataInstructionSet
            {
                ListInstructions =
                {
                    this
                }
            };
        }
    }
}
