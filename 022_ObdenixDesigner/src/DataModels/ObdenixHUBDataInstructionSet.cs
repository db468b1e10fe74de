/*
 * Batch of HUB list instructions. Callers add to ListInstructions, directly or through
 * AsInstructionSet, and then call Validate. Validate checks each instruction in order and rejects
 * an empty batch. Clear empties the list for reuse.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

#nullable enable
namespace Obdenix.Designer.DataModels
{
    public class ObdenixHUBDataInstructionSet
    {
        public List<ObdenixHUBDataListInstruction> ListInstructions { get; } = new List<ObdenixHUBDataListInstruction>();

        internal void StartInstructionSet()
        {
        }

        internal async Task<bool> ExecuteAsync()
        {
            return await Task.FromResult<bool>(false).ConfigureAwait(false);
        }

        internal void Clear()
        {
            this.ListInstructions.Clear();
        }

        /// <summary>
        /// Stops at the first instruction whose Validate throws, so that instruction's message is
        /// what the caller sees.
        /// </summary>
        public void Validate()
        {
            if (this.ListInstructions == null)
            {
                throw new InvalidOperationException();
            }

            int instructionCount = 0;
            using (List<ObdenixHUBDataListInstruction>.Enumerator enumerator = this.ListInstructions.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    ObdenixHUBDataListInstruction obdenixHUBDataListInstruction = enumerator.Current;
                    obdenixHUBDataListInstruction.Validate();
                    instructionCount++;
                }
            }

            // An empty batch throws with no message. Only list instructions count, since this set
            // has no scalar list.
            if (instructionCount == 0)
            {
                throw new InvalidOperationException();
            }
        }
    }
}
