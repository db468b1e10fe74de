/*
 * Lets scripts change a data-source-backed list either at once or in batches. Each edit builds an
 * instruction aimed at the first data source. With no batch open, the instruction is sent at once
 * as a one-item set and the script blocks until it finishes. After StartInstructionSet,
 * instructions are queued on CurrentInstructionSet until ExecuteInstructionSet sends them and
 * closes the batch. Row edits are refused for Variable data sources, while the scalar SetValue,
 * AddValue and SubstractValue require one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;

namespace Obdenix.Runtime.Scripting
{
    [PublicAPI]
    public class ObdenixDsListElementUserData : ReloadableListElementUserData<ObdenixDsListElement>
    {
        public ObdenixDsListElementUserData(ObdenixDsListElement value) : base(value)
        {
        }

        /// <summary>
        /// Batch under construction; it is null outside a batch and cleared after a successful
        /// send.
        /// </summary>
        internal ObdenixDataInstructionSet CurrentInstructionSet { get; private set; }

        /// <summary>
        /// True from StartInstructionSet until a successful send; every edit method checks it to
        /// choose between queueing and sending.
        /// </summary>
        internal bool InstructionActive { get; private set; }

        [SuppressMessage("ReSharper", "UnusedMember.Global")]
        [MoonSharpVisible(true)]
        public void StartInstructionSet()
        {
            // Calling this again replaces the open batch, so its queued instructions are dropped
            // unsent.
            CurrentInstructionSet = new ObdenixDataInstructionSet();
            InstructionActive = true;
        }

        [SuppressMessage("ReSharper", "UnusedMember.Global")]
        [MoonSharpVisible(true)]
        public void ExecuteInstructionSet(ObdenixDataInstructionSet instructionSet = null)
        {
            // Blocks the script thread. With no argument, the open batch is sent.
            ExecuteInstructionSetInternal(instructionSet).ConfigureAwait(false).GetAwaiter().GetResult();
        }

        public async Task ExecuteInstructionSetInternal(ObdenixDataInstructionSet instructionSet = null)
        {
            // With no open batch and no explicit set there is nothing to send, and the call
            // returns quietly.
            if (!InstructionActive && instructionSet == null)
            {
                return;
            }

            // An explicit set takes priority, but the reset below still clears any open batch,
            // dropping its queued instructions.
            instructionSet ??= CurrentInstructionSet;
            instructionSet.Validate();

            await Value.SendInstructionSetAsync(instructionSet).ConfigureAwait(false);

            // State is reset only after the send completes; if Validate or the send throws, the
            // batch stays open and can be retried.
            CurrentInstructionSet = null;
            InstructionActive = false;
        }

        [SuppressMessage("ReSharper", "UnusedMember.Global")]
        [MoonSharpVisible(true)]
        public bool AppendEntry(object data)
        {
            // Row operations apply only to non-Variable sources.
            if (Value.DataSourceType == ObdenixDataSourceType.Variable)
            {
                throw new InvalidOperationException();
            }
            if (!(data is Table table))
            {
                throw new ArgumentException("Argument must be of type table.");
            }
            Dictionary<string, object> dataDictionary = CollectData(table);
            // A table with no pairs is refused.
            if (dataDictionary.Keys.Count == 0)
            {
                throw new InvalidOperationException();
            }
            // Only the first data source is targeted, so DataSources must be non-empty.
            var change = new ObdenixDataListInstruction(Value.DataSources[0].Name)
            {
                OpCode = ObdenixDataListInstructionType.Append,
                Data = dataDictionary,
            };
            // Outside a batch the send result is returned; inside a batch the result is always
            // true, since nothing is sent yet.
            if (!InstructionActive)
            {
                return Value.SendInstructionSetAsync(change.AsInstructionSet()).ConfigureAwait(false).GetAwaiter().GetResult();
            }
            CurrentInstructionSet.ListInstructions.Add(change);
            return true;
        }

        [SuppressMessage("ReSharper", "UnusedMember.Global")]
        [MoonSharpVisible(true)]
        public bool InsertEntry(ushort index, object data)
        {
            if (Value.DataSourceType == ObdenixDataSourceType.Variable)
            {
                throw new InvalidOperationException();
            }
            // The index may equal Items.Count, which inserts at the end. With 3 items, index 3
            // passes and 4 throws. The count is the local one and ignores queued edits.
            if (Value.Items.Count < index)
            {
                throw new InvalidOperationException();
            }
            if (!(data is Table table))
            {
                throw new ArgumentException("Argument must be of type table.");
            }
            Dictionary<string, object> dataDict = CollectData(table);
            if (dataDict.Keys.Count == 0)
            {
                throw new InvalidOperationException();
            }
            var change = new ObdenixDataListInstruction(Value.DataSources[0].Name)
            {
                OpCode = ObdenixDataListInstructionType.Insert,
                LineNumber = index,
                Data = dataDict
            };
            if (!InstructionActive)
            {
                return Value.SendInstructionSetAsync(change.AsInstructionSet()).ConfigureAwait(false).GetAwaiter().GetResult();
            }
            CurrentInstructionSet.ListInstructions.Add(change);
            return true;
        }

        [SuppressMessage("ReSharper", "UnusedMember.Global")]
        [MoonSharpVisible(true)]
        public bool RemoveEntry(ushort index)
        {
            // Requires an existing row: with 3 items, indexes 0 to 2 pass. There is no data-source
            // type check here.
            if (index >= Value.Items.Count)
            {
                throw new InvalidOperationException();
            }

            var change = new ObdenixDataListInstruction(Value.DataSources[0].Name)
            {
                LineNumber = index,
                OpCode = ObdenixDataListInstructionType.Remove
            };

            if (!InstructionActive)
            {
                return Value.SendInstructionSetAsync(change.AsInstructionSet()).ConfigureAwait(false).GetAwaiter().GetResult();
            }

            CurrentInstructionSet.ListInstructions.Add(change);
            return true;
        }

        [SuppressMessage("ReSharper", "UnusedMember.Global")]
        [MoonSharpVisible(true)]
        public bool SetEntry(ushort index, object data)
        {
            if (Value.DataSourceType == ObdenixDataSourceType.Variable)
            {
                throw new InvalidOperationException();
            }
            // Same bound as InsertEntry, so an index equal to Items.Count also passes.
            if (Value.Items.Count < index)
            {
                throw new InvalidOperationException();
            }
            if (!(data is Table table))
            {
                throw new ArgumentException("Argument must be of type table.");
            }
            Dictionary<string, object> dataDict = CollectData(table);
            if (dataDict.Keys.Count == 0)
            {
                throw new InvalidOperationException();
            }
            var change = new ObdenixDataListInstruction(Value.DataSources[0].Name)
            {
                OpCode = ObdenixDataListInstructionType.Set,
                LineNumber = index,
                Data = dataDict,
            };
            if (!InstructionActive)
            {
                return Value.SendInstructionSetAsync(change.AsInstructionSet()).ConfigureAwait(false).GetAwaiter().GetResult();
            }
            CurrentInstructionSet.ListInstructions.Add(change);
            return true;
        }

        [SuppressMessage("ReSharper", "UnusedMember.Global")]
        [MoonSharpVisible(true)]
        public bool ClearEntries()
        {
            // Clear has no data-source type check and no index check.
            var change = new ObdenixDataListInstruction(Value.DataSources[0].Name)
            {
                OpCode = ObdenixDataListInstructionType.Clear,
            };

            if (!InstructionActive)
            {
                return Value.SendInstructionSetAsync(change.AsInstructionSet()).ConfigureAwait(false).GetAwaiter().GetResult();
            }

            CurrentInstructionSet.ListInstructions.Add(change);
            return true;
        }

        [SuppressMessage("ReSharper", "UnusedMember.Global")]
        [MoonSharpVisible(true)]
        public void SetValue(string column, object obj)
        {
            if (Value.DataSourceType != ObdenixDataSourceType.Variable)
            {
                throw new InvalidOperationException();
            }

            // The column must exist under its exact name.
            if (!Value.Columns.Any((ListElementColumn c) => c.Name == column))
            {
                throw new InvalidOperationException("No column " + column + " found");
            }

            // Accepts strings, bools, and anything whose text parses as a double in the current
            // culture; the original object is sent unchanged.
            if (!(obj is string) && !double.TryParse(obj.ToString(), out _) && !(obj is bool))
            {
                throw new ArgumentException();
            }
            var change = new ObdenixDataScalarInstruction(column)
            {
                OpCode = ObdenixDataScalarInstructionType.Set,
                Data = obj,
            };
            ExecuteInstructionAsync(change).GetAwaiter().GetResult();
        }

        [SuppressMessage("ReSharper", "UnusedMember.Global")]
        [MoonSharpVisible(true)]
        public void AddValue(string column, object obj)
        {
            if (Value.DataSourceType != ObdenixDataSourceType.Variable)
            {
                throw new InvalidOperationException();
            }
            if (!Value.Columns.Any((ListElementColumn c) => c.Name == column))
            {
                throw new InvalidOperationException("No column " + column + " found");
            }
            // The parsed double is sent, not the original object, so the string "2.5" becomes the
            // number 2.5.
            if (!double.TryParse(obj.ToString(), out double result))
            {
                throw new ArgumentException();
            }
            var change = new ObdenixDataScalarInstruction(column)
            {
                OpCode = ObdenixDataScalarInstructionType.Add,
                Data = result,
            };
            ExecuteInstructionAsync(change).GetAwaiter().GetResult();
        }

        [SuppressMessage("ReSharper", "UnusedMember.Global")]
        [MoonSharpVisible(true)]
        public void SubstractValue(string column, object obj)
        {
            if (Value.DataSourceType != ObdenixDataSourceType.Variable)
            {
                throw new InvalidOperationException();
            }
            if (!Value.Columns.Any((ListElementColumn c) => c.Name == column))
            {
                throw new InvalidOperationException("No column " + column + " found");
            }

            if (!double.TryParse(obj.ToString(), out double result))
            {
                throw new ArgumentException();
            }

            var change = new ObdenixDataScalarInstruction(column)
            {
                OpCode = ObdenixDataScalarInstructionType.Subtract,
                Data = result,
            };

            ExecuteInstructionAsync(change).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Queues the scalar instruction in the open batch, or sends it alone through the same path
        /// as ExecuteInstructionSet.
        /// </summary>
        private async Task ExecuteInstructionAsync(ObdenixDataScalarInstruction scalarInstruction)
        {
            if (InstructionActive)
            {
                CurrentInstructionSet.ScalarInstructions.Add(scalarInstruction);
            }
            else
            {
                await ExecuteInstructionSetInternal(scalarInstruction.AsInstructionSet());
            }
        }

        /// <summary>
        /// Flattens a Lua table into key text mapped to a primitive value, with no column check,
        /// unlike the plain list wrapper.
        /// </summary>
        private static Dictionary<string, object> CollectData(Table table)
        {
            var retval = new Dictionary<string, object>();
            
            foreach (var kvp in table.Pairs)
            {
                // One unconvertible value fails the whole call before anything is queued or sent.
                if (kvp.Value.TryConvertToPrimitiveValue(out var val))
                {
                    retval.Add(kvp.Key.String, val);
                }
                else
                {
                    throw new InvalidOperationException();
                }
            }

            return retval;
        }
    }
}
