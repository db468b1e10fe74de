/*
 * Groups list and scalar instructions into one batch. Callers fill the two lists, directly or
 * through an instruction's AsInstructionSet, and then call Validate. Validate checks every list
 * instruction, then every scalar instruction, and rejects a batch that holds none. Clear empties
 * both lists so the same set can be filled again.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

#nullable enable
namespace Obdenix.Designer.DataModels
{
    public class ObdenixDataInstructionSet
    {
        /// <summary>
        /// Get-only and created with the set, so callers add to and remove from this list but
        /// cannot replace it. ScalarInstructions works the same way.
        /// </summary>
        public List<ObdenixDataListInstruction> ListInstructions { get; } = new List<ObdenixDataListInstruction>();

        public List<ObdenixDataScalarInstruction> ScalarInstructions { get; } = new List<ObdenixDataScalarInstruction>();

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
            this.ScalarInstructions.Clear();
        }

        /// <summary>
        /// Stops at the first invalid instruction, so later ones go unchecked and the caller sees
        /// that instruction's own exception.
        /// </summary>
        public void Validate()
        {
            if (this.ListInstructions == null || this.ScalarInstructions == null)
            {
                throw new InvalidOperationException();
            }

            int instructionCount = 0;
            using (List<ObdenixDataListInstruction>.Enumerator enumerator = this.ListInstructions.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    ObdenixDataListInstruction obdenixDataListInstruction = enumerator.Current;
                    obdenixDataListInstruction.Validate();
                    instructionCount++;
                }
            }

            using (List<ObdenixDataScalarInstruction>.Enumerator enumerator = this.ScalarInstructions.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    ObdenixDataScalarInstruction obdenixDataScalarInstruction = enumerator.Current;
                    obdenixDataScalarInstruction.Validate();
                    instructionCount++;
                }
            }

            // The count covers instructions in both lists, so one instruction of either kind is enough.
            if (instructionCount == 0)
            {
                // An empty batch throws with no message.
                throw new InvalidOperationException();
            }
        }
    }
}
