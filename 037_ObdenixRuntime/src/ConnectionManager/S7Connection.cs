/*
 * Reads and writes variables of a Siemens S7 PLC through one S7Control, which is created lazily
 * from Ip, Rack and Slot and connected again before each read or write. ReadVariables groups the
 * requested variables by memory area, sorts each group by offset and merges neighbouring variables
 * into runs. It caches these runs in _varBundels on its first call. A run of one variable is read
 * with a single ReadVar call, and a longer run with one ReadVarBlock call whose bytes are then
 * decoded per variable, each value being stored under its variable name. SetVariableAsync checks
 * the type name, address and value and converts the value before connecting, so bad input fails
 * without any PLC traffic. Offsets and addresses are strings of the form "byte" or "byte.bit".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using Common = Obdenix.Common;
using System.Threading.Tasks;
using Obdenix.S7;

namespace Obdenix.Runtime.ConnectionManager
{
    /// <summary>
    /// Connection type for accessing Siemens S7 PLCs.
    /// </summary>
    public class S7Connection : Connection
    {
        /// <summary>
        /// Created on first use by Connect or SetVariableAsync and kept afterwards; every read and
        /// write goes through it.
        /// </summary>
        private Obdenix.S7.S7Control _plc;
        /// <summary>
        /// Read plan built by the first ReadVariables call and reused by every later one; each
        /// entry is a run of variables read with one request.
        /// </summary>
        private List<S7ListElementPrimitiveVariableCollection> _varBundels;

        /// <summary> Ip address to the Siemens PLC. </summary>
        public string Ip
        {
            get { return _ip; }
            // A null Ip is stored as an empty string; Ip is read only when _plc is first created,
            // so a later change does not reach an existing _plc.
            set { SetProperty(value ?? string.Empty, ref _ip, nameof(Ip)); }
        }
        private string _ip;

        /// <summary> 'Rack' parameter to use when creating an S7 connection. </summary>
        public short Rack
        {
            get { return _rack; }
            // Like Ip, Rack and Slot take effect only when _plc is created.
            set { this.SetProperty(value, ref _rack, nameof(Rack)); }
        }
        private short _rack;

        /// <summary> 'Slot' parameter to use when creating a S7 connection </summary>
        public short Slot
        {
            get { return _slot; }
            set { this.SetProperty(value, ref _slot, nameof(Slot)); }
        }
        private short _slot;

        /// <summary> Ctor </summary>
        public S7Connection()
        {
        }

        /// <summary>
        /// Actual Connect function.
        /// </summary>
        /// <returns></returns>
        public async Task Connect()
        {
            // Only the first call builds the S7Control; later calls reuse it whatever the
            // properties now hold.
            if (_plc == null)
                _plc = new S7Control(Ip, Rack, Slot);
            // Awaited on every call, not only after creation, so each ReadVariables call passes
            // through it before reading.
            await _plc.ConnectOrThrowAsync(); // we could also use 'CanConnect' here, but we want some error message if connection is not possible (otherwise the whole thing might simply fail later without any clue). 
        }

        /// <summary>
        /// Reads data from multiple variables (called 'primitives') from a Siemens PLC.
        /// Variables are queried for in blocks. The maximum size of a block is stored in 'S7Consts.MaxBundelSize'. 
        /// </summary>
        /// <param name="primitives"></param>
        /// <returns></returns>
        public async Task<Dictionary<string, Object>> ReadVariables(S7ListElementPrimitiveVariableCollection primitives)
        {
            // A new dictionary per call, so values from earlier reads are not carried over.
            var results = new Dictionary<string, Object>();
            await Connect();

            // The plan is built only when _varBundels is still null, so variables passed in on
            // later calls are not looked at and changes to the list are not picked up.
            if (_varBundels == null)
            {
                _varBundels = new List<S7ListElementPrimitiveVariableCollection>();

                var dict = new Dictionary<int, List<S7ListElementPrimitiveVariable>>();
                int current = 0;
                foreach (S7ListElementPrimitiveVariable toQuery in primitives)
                {
                    // Data blocks are keyed by their DBNum, so DB 3 and DB 4 form separate groups;
                    // inputs, outputs and memory get -1, -2 and -3, and every other area shares
                    // -4.
                    var newCurrent = toQuery.Datatype switch
                    {
                        DataType.DataBlock => toQuery.DBNum,
                        DataType.Input => -1,
                        DataType.Output => -2,
                        DataType.Memory => -3,
                        _ => -4
                    };
                    current = newCurrent;
                    // Only variables of the same group can later be merged, so a block read never
                    // spans two areas or two data blocks.
                    if (!dict.ContainsKey(current))
                    {
                        dict.Add(current, new List<S7ListElementPrimitiveVariable>());
                    }
                    dict[current].Add(toQuery);
                }

                // toAdd holds the current run; lastIsBoolean tells whether its last variable was a
                // bit, and lastOffset is compared with the next variable's byte: after a non-bit
                // value it is normally the first byte past that value, after a bit the byte
                // holding the bit, and -1 means no variable of this group has been seen.
                List<S7ListElementPrimitiveVariable> toAdd = new List<S7ListElementPrimitiveVariable>();
                bool lastIsBoolean = false;
                int lastOffset = -1;

                // Each group is planned on its own; the shared run state is reset after each one.
                foreach (int dbNumber in dict.Keys)
                {
                    // A group with one variable becomes a single-variable run without any merging.
                    if (dict[dbNumber].Count == 1)
                    {
                        _varBundels.Add(new S7ListElementPrimitiveVariableCollection { dict[dbNumber].First() });
                    }
                    else
                    {
                        // Sorts by the numeric value of the whole offset, so "4.3" falls between
                        // "4" and "5" and "10" comes after "9", where a string sort would put "10"
                        // first; the invariant culture keeps the dot a decimal separator on any
                        // locale.
                        dict[dbNumber].Sort((t1, t2) => double.Parse(t1.Offset, CultureInfo.InvariantCulture).CompareTo(double.Parse(t2.Offset, CultureInfo.InvariantCulture)));
                        foreach (var toQuery in dict[dbNumber]) // iterate over all variables that belong to the same db number
                        {
                            // The first variable of a group always opens a run.
                            if (lastOffset == -1)
                            {
                                //First Times
                                if (toQuery.Offset.Contains('.'))
                                {
                                    // For the first variable the bit case is chosen by a dot in
                                    // the offset rather than by Vartype; "6.1" gives lastOffset 6.
                                    lastOffset = int.Parse(toQuery.Offset.Split('.')[0]);
                                    lastIsBoolean = true;
                                }
                                else
                                {
                                    // A value at "0" whose type length is 2 gives lastOffset 2,
                                    // the first byte after it.
                                    lastOffset = int.Parse(toQuery.Offset.Split('.')[0]) + S7Consts.GetVarTypeLength(toQuery.Vartype);
                                    lastIsBoolean = false;
                                }
                                toAdd.Add(toQuery);
                            }
                            else
                            {
                                // The previous variable was a bit, so lastOffset is the byte
                                // holding that bit.
                                if ((lastIsBoolean))
                                {
                                    if (toQuery.Vartype != VarType.Bit)
                                    {
                                        // A value joins only if it starts in the byte right after
                                        // the bit's byte, e.g. a bit at "6.1" then a value at "7";
                                        // a value at "6" or "8" closes the run.
                                        if (int.Parse(toQuery.Offset.Split('.')[0]) == lastOffset + 1)
                                        {
                                            lastOffset = int.Parse(toQuery.Offset.Split('.')[0]) + S7Consts.GetVarTypeLength(toQuery.Vartype);
                                            toAdd.Add(toQuery);
                                        }
                                        else
                                        {
                                            // Closes the current run as one entry; a one-element
                                            // run is later read with S7ReadOperation, a longer one
                                            // with ReadMultipleVars.
                                            if (toAdd.Count == 1)
                                            {
                                                _varBundels.Add(new S7ListElementPrimitiveVariableCollection { toAdd.First() });
                                            }
                                            else
                                            {
                                                _varBundels.Add(new S7ListElementPrimitiveVariableCollection());
                                                toAdd.ForEach(_varBundels.Last().Add);
                                            }
                                            // The variable that did not fit opens the next run.
                                            toAdd.Clear();
                                            toAdd.Add(toQuery);
                                            lastOffset = int.Parse(toQuery.Offset.Split('.')[0]) + S7Consts.GetVarTypeLength(toQuery.Vartype);
                                        }
                                        // After any non-bit value the next variable is compared in
                                        // non-bit mode.
                                        lastIsBoolean = false;
                                    }
                                    else
                                    {
                                        // Another bit in the same byte, e.g. "6.1" then "6.4",
                                        // joins without moving lastOffset.
                                        if (int.Parse(toQuery.Offset.Split('.')[0]) == lastOffset)
                                        {
                                            toAdd.Add(toQuery);
                                        }
                                        else if (int.Parse(toQuery.Offset.Split('.')[0]) == lastOffset + 1)
                                        {
                                            // A bit in the next byte, e.g. "6.7" then "7.0", also
                                            // joins and moves lastOffset to that byte.
                                            toAdd.Add(toQuery);
                                            lastOffset += 1;
                                        }
                                        else
                                        {
                                            if (toAdd.Count == 1)
                                            {
                                                _varBundels.Add(new S7ListElementPrimitiveVariableCollection { toAdd.First() });
                                            }
                                            else
                                            {
                                                _varBundels.Add(new S7ListElementPrimitiveVariableCollection());
                                                toAdd.ForEach(_varBundels.Last().Add);
                                            }
                                            toAdd.Clear();
                                            toAdd.Add(toQuery);
                                            // The new run starts at this bit, so lastOffset is its
                                            // byte, as for a first variable with a dot.
                                            lastOffset = int.Parse(toQuery.Offset.Split('.')[0]);
                                        }
                                    }
                                }
                                else
                                {
                                    // The previous variable was not a bit, so lastOffset is the
                                    // first byte after it.
                                    if (toQuery.Vartype != VarType.Bit)
                                    {
                                        // Only a value starting exactly where the previous one
                                        // ended joins: with lastOffset 2, a value at "2" joins,
                                        // while one at "3" closes the run.
                                        if (int.Parse(toQuery.Offset.Split('.')[0]) == lastOffset)
                                        {
                                            lastOffset = int.Parse(toQuery.Offset.Split('.')[0]) + S7Consts.GetVarTypeLength(toQuery.Vartype);
                                            toAdd.Add(toQuery);
                                        }
                                        else
                                        {
                                            // Same closing of the run as in the bit branch above.
                                            if (toAdd.Count == 1)
                                            {
                                                _varBundels.Add(new S7ListElementPrimitiveVariableCollection { toAdd.First() });
                                            }
                                            else
                                            {
                                                _varBundels.Add(new S7ListElementPrimitiveVariableCollection());
                                                toAdd.ForEach(_varBundels.Last().Add);
                                            }
                                            toAdd.Clear();
                                            toAdd.Add(toQuery);
                                            lastOffset = int.Parse(toQuery.Offset.Split('.')[0]) + S7Consts.GetVarTypeLength(toQuery.Vartype);
                                        }
                                    }
                                    else
                                    {
                                        // A bit in the byte right after the previous value joins,
                                        // e.g. a value at "0" with type length 2 and then a bit at
                                        // "2.0"; lastOffset is then already the bit's byte.
                                        if (int.Parse(toQuery.Offset.Split('.')[0]) == lastOffset)
                                        {
                                            toAdd.Add(toQuery);
                                        }
                                        else if (int.Parse(toQuery.Offset.Split('.')[0]) == lastOffset + 1)
                                        {
                                            // A bit one byte further also joins, leaving a
                                            // one-byte gap that the block read simply covers;
                                            // lastOffset moves to the bit's byte.
                                            toAdd.Add(toQuery);
                                            lastOffset += 1;
                                        }
                                        else
                                        {
                                            if (toAdd.Count == 1)
                                            {
                                                _varBundels.Add(new S7ListElementPrimitiveVariableCollection { toAdd.First() });
                                            }
                                            else
                                            {
                                                _varBundels.Add(new S7ListElementPrimitiveVariableCollection());
                                                toAdd.ForEach(_varBundels.Last().Add);
                                            }
                                            toAdd.Clear();
                                            toAdd.Add(toQuery);
                                            lastOffset = int.Parse(toQuery.Offset.Split('.')[0]) + S7Consts.GetVarTypeLength(toQuery.Vartype);
                                        }
                                        // From here the next variable is compared in bit mode.
                                        lastIsBoolean = true;
                                    }
                                }
                            }
                        }
                        // Closes the last run of the group; toAdd is not empty here, because the
                        // group's first variable was added.
                        if (toAdd.Count == 1)
                        {
                            _varBundels.Add(new S7ListElementPrimitiveVariableCollection { toAdd.First() });
                        }
                        else
                        {
                            _varBundels.Add(new S7ListElementPrimitiveVariableCollection());
                            toAdd.ForEach(_varBundels.Last().Add);
                        }
                        toAdd.Clear();
                        // Resetting makes the next group's first variable open a new run instead
                        // of being compared with offsets from another area.
                        lastOffset = -1;
                        lastIsBoolean = false;
                    }
                }
            }

            // Runs on every call, one PLC request per entry of the plan.
            foreach (var varBundel in _varBundels)
            {
                // A run of one uses a direct variable read; longer runs use one block read.
                if (varBundel.Count == 1)
                {
                    S7ReadOperation(varBundel[0], results);
                }
                else
                {
                    ReadMultipleVars(varBundel, results);
                }
            }

            return results;
        }

        /// <summary>
        /// Reads the current value of one variable from the PLC.
        /// </summary>
        /// <param name="prim"></param>
        /// <param name="values"></param>
        private void S7ReadOperation(S7ListElementPrimitiveVariable prim, Dictionary<string, Object> values)
        {
            Object readObject = null;
            try
            {
                // The byte part of the offset is the start byte, and the bit number is used only
                // for Bit variables, so "12.3" reads bit 3 of byte 12 as a Bit but simply byte 12
                // for any other type.
                string[] offsetParts = prim.Offset.Split('.');
                readObject = _plc.ReadVar(prim.Datatype, prim.Vartype, prim.DBNum, int.Parse(offsetParts[0]), prim.Vartype == VarType.Bit && offsetParts.Length >= 2 ? int.Parse(offsetParts[1]) : 0);
                // A null result leaves the name out of values.
                if (readObject != null)
                {
                    // A name seen twice is overwritten, so the last read wins.
                    if (values.Keys.Contains(prim.Name))
                    {
                        values[prim.Name] = readObject;
                    }
                    else
                    {
                        values.Add(prim.Name, readObject);
                    }
                }
            }
            catch (ArgumentException ex)
            {
                // Only ArgumentException is wrapped into a MessageException that names the
                // variable; int.Parse on a malformed offset throws FormatException, which is not
                // an ArgumentException and passes through unchanged.
                throw new MessageException("Invalid input for S7 read operation to get variable '" + prim.Name + "': " + ex.Message, ex)
                {
                    ShowMessageOnly = true
                };
            }
        }

        /// <summary>
        /// Reads the current values of multiple variables from the same memory block (or input/output/memory).
        /// </summary>
        /// <param name="vars"></param>
        /// <param name="values"></param>
        private void ReadMultipleVars(S7ListElementPrimitiveVariableCollection vars, Dictionary<string, Object> values)
        {
            try
            {
                int length = 0; // end byte (exclusive) of the block, which ReadVarBlock takes as its end
                int offset = 0;

                // The end comes from the last variable of the sorted run, its byte plus its type
                // length, e.g. a last variable at "8" with type length 4 gives 12.
                length = (vars[vars.Count - 1].Offset.Contains(".") ? int.Parse(vars[vars.Count - 1].Offset.Split('.')[0]) : int.Parse(vars[vars.Count - 1].Offset)) + S7Consts.GetVarTypeLength(vars[vars.Count - 1].Vartype);
                // The first variable's byte is the start of the block; a bit offset such as "6.1"
                // gives 6.
                offset = vars[0].Offset.Contains(".") ? int.Parse(vars[0].Offset.Split('.')[0]) : int.Parse(vars[0].Offset);

                byte[] read;
                // Data blocks pass their DBNum; other areas pass -1 as the block number.
                if (vars.First().Datatype == DataType.DataBlock)
                {
                    read = _plc.ReadVarBlock(vars.First().Datatype, offset, length, vars.First().DBNum);
                }
                else
                {
                    read = _plc.ReadVarBlock(vars.First().Datatype, offset, length, -1);
                }

                // Position of the current variable inside read, counted from the block start.
                double arrayOffset = 0;
                Object readObject = new Object();
                foreach (S7ListElementPrimitiveVariable toRead in vars)
                {
                    // The first variable sits at index 0 by construction; later ones are measured
                    // from the start, e.g. a start of 4 and an offset of "9.5" give 5.5, and the
                    // int cast below turns that into byte index 5.
                    if (vars.IndexOf(toRead) != 0)
                    {
                        arrayOffset = double.Parse(toRead.Offset, CultureInfo.InvariantCulture) - offset;
                    }
                    if (toRead.Vartype == VarType.Bit)
                    {
                        string[] offsetParts = toRead.Offset.Split('.');
                        // The bit number comes from the offset text, e.g. 5 in "9.5"; a bit offset
                        // without a dot reads bit 0.
                        readObject = S7Conversion.GetValueForVarType(read, toRead.Vartype, (int)arrayOffset, offsetParts.Length >= 2 ? int.Parse(offsetParts[1]) : 0);
                    }
                    else
                    {
                        // Non-bit values are decoded at the byte index with bit number 0.
                        readObject = S7Conversion.GetValueForVarType(read, toRead.Vartype, (int)arrayOffset, 0);
                        arrayOffset += S7Consts.GetVarTypeLength(toRead.Vartype);
                    }
                    // Same insert-or-overwrite by name as for single reads.
                    if (values.Keys.Contains(toRead.Name))
                    {
                        values[toRead.Name] = readObject;
                    }
                    else
                    {
                        values.Add(toRead.Name, readObject);
                    }
                }
            }
            catch (ArgumentException ex)
            {
                // The message names only the first variable of the run, although any of them may
                // have caused it.
                throw new MessageException("Invalid input for S7 read operation to get variables of '" + vars.First().Name + "': " + ex.Message, ex)
                {
                    ShowMessageOnly = true
                };
            }
        }

        /// <summary>
        /// Task for setting a variable, given its addressing within a PLC and a value, which will be converted according to the given data type.
        /// </summary>
        /// <param name="dataType">What type of memory shall be set.</param>
        /// <param name="dbNr">Number of the data block to write at</param>
        /// <param name="address">byte address</param>
        /// <param name="varType">Type as string (will be converted to 'VarType')</param>
        /// <param name="value">Value to set, as string</param>
        /// <returns></returns>
        /// <exception cref="MessageException"></exception>
        public async Task SetVariableAsync(DataType dataType, int dbNr, string address, string varType, string value)
        {
            // Stays 0 for every type except Bit.
            int bitpos = 0;
            // Enum.TryParse here is case-sensitive, so "bit" fails while "Bit" passes; a numeric
            // string is also accepted as the enum value with that number.
            if (!Enum.TryParse(varType, out VarType myvartype))
            {
                throw new MessageException("'" + varType + "' is not a valid variable type.")
                {
                    ShowMessageOnly = true
                };
            }

            // Only the part before the first dot has to parse as an unsigned 16-bit number, so
            // "12.3" yields byte 12, while "70000" or "-1" is rejected.
            if (!GetAddress(address, out ushort myaddress))
            {
                throw new MessageException("'" + address + "' is not a valid address.")
                {
                    ShowMessageOnly = true
                };
            }

            // Receives a boxed value whose .NET type follows the variable type and is handed to
            // WriteVar as is.
            object towrite;
            switch (myvartype)
            {
                case VarType.Bit:
                    // For "12.3" the bit number is 3; an address without a dot writes bit 0, and a
                    // part like "12.x" fails this parse.
                    string[] addressParts = address.Split('.');
                    if (!ushort.TryParse(addressParts.Length >= 2 ? addressParts[1] : "0", out ushort resultUShort))
                    {
                        throw new MessageException("'" + address + "' does not contain a valid bit position.")
                        {
                            ShowMessageOnly = true
                        };
                    }
                    // Positions above 7, e.g. "12.8", are refused.
                    if (resultUShort < 0 || resultUShort > 7)
                    {
                        throw new MessageException($"'{resultUShort}' is not a valid bit position, it has to be between 0 and 7.")
                        {
                            ShowMessageOnly = true
                        };
                    }
                    bitpos = resultUShort;

                    // Accepts "1" or "true" and "0" or "false", with the words in any letter case;
                    // anything else, e.g. "yes", is refused.
                    if (value == "1" || value.ToLower() == "true")
                    {
                        towrite = true;
                    }
                    else if (value == "0" || value.ToLower() == "false")
                    {
                        towrite = false;
                    }
                    else
                    {
                        throw new MessageException($"'{value}' is not a valid {myvartype} value for '{address}'.")
                        {
                            ShowMessageOnly = true
                        };
                    }
                    break;
                case VarType.Byte:
                    // Byte, UInt, Int, DInt and UdInt use TryParse of the matching .NET type, so
                    // out-of-range input such as "256" for a Byte is refused instead of wrapped.
                    if (!byte.TryParse(value, out byte resultByte))
                    {
                        throw new MessageException($"'{value}' is not a valid {myvartype} value for '{address}'.")
                        {
                            ShowMessageOnly = true
                        };
                    }
                    towrite = resultByte;
                    break;
                case VarType.Char:
                    // char.TryParse succeeds only for exactly one character, so "ab" or an empty
                    // string is refused.
                    if (!char.TryParse(value, out char resultChar))
                    {
                        throw new MessageException($"'{value}' is not a valid {myvartype} value for '{address}'.")
                        {
                            ShowMessageOnly = true
                        };
                    }
                    towrite = resultChar;
                    break;
                case VarType.UInt:
                    if (!ushort.TryParse(value, out ushort resultUInt))
                    {
                        throw new MessageException($"'{value}' is not a valid {myvartype} value for '{address}'.")
                        {
                            ShowMessageOnly = true
                        };
                    }
                    towrite = resultUInt;
                    break;
                case VarType.Word:
                    // A lowercase "0x" prefix selects hexadecimal, e.g. "0x1F" gives 31; invalid
                    // or oversized hex makes Convert.ToUInt16 throw its own exception instead of a
                    // MessageException, and "0X" falls through to decimal parsing and fails.
                    if (value.StartsWith("0x"))
                    {
                        towrite = Convert.ToUInt16(value, 16);
                    }
                    else if (ushort.TryParse(value, out ushort resultWord))
                    {
                        towrite = resultWord;
                    }
                    else
                    {
                        throw new MessageException($"'{value}' is not a valid {myvartype} value for '{address}'.")
                        {
                            ShowMessageOnly = true
                        };
                    }
                    break;
                case VarType.Int:
                    if (!short.TryParse(value, out short resultInt))
                    {
                        throw new MessageException($"'{value}' is not a valid {myvartype} value for '{address}'.")
                        {
                            ShowMessageOnly = true
                        };
                    }
                    towrite = resultInt;
                    break;
                case VarType.Real:
                    // Parsed with the current culture, so how "." and "," in the value are read
                    // depends on the machine's locale.
                    if (!float.TryParse(value, out float resultReal))
                    {
                        throw new MessageException($"'{value}' is not a valid {myvartype} value for '{address}'.")
                        {
                            ShowMessageOnly = true
                        };
                    }
                    towrite = resultReal;
                    break;
                case VarType.DInt:
                    if (!int.TryParse(value, out int resultDInt))
                    {
                        throw new MessageException($"'{value}' is not a valid {myvartype} value for '{address}'.")
                        {
                            ShowMessageOnly = true
                        };
                    }
                    towrite = resultDInt;
                    break;
                case VarType.UdInt:
                    if (!uint.TryParse(value, out uint resultUdInt))
                    {
                        throw new MessageException($"'{value}' is not a valid {myvartype} value for '{address}'.")
                        {
                            ShowMessageOnly = true
                        };
                    }
                    towrite = resultUdInt;
                    break;
                case VarType.DWord:
                    // Same hex-or-decimal rules as Word, for 32 bits.
                    if (value.StartsWith("0x"))
                    {
                        towrite = Convert.ToUInt32(value, 16);
                    }
                    else if (uint.TryParse(value, out uint resultDWord))
                    {
                        towrite = resultDWord;
                    }
                    else
                    {
                        throw new MessageException($"'{value}' is not a valid {myvartype} value for '{address}'.")
                        {
                            ShowMessageOnly = true
                        };
                    }
                    break;
                case VarType.String:
                    // The length check runs before the area check, so an overlong string is
                    // reported as too long even for an input area.
                    if (value.Length > 254)
                    {
                        throw new MessageException("The value for '" + address + "' exceeds the maximum string length of 254 characters.")
                        {
                            ShowMessageOnly = true
                        };
                    }
                    // Strings are accepted only for data blocks.
                    if (dataType != DataType.DataBlock)
                    {
                        throw new MessageException($"Strings can only be written to data blocks, not to '{dataType}'.")
                        {
                            ShowMessageOnly = true
                        };
                    }
                    towrite = value;
                    break;
                case VarType.Time:
                    // A plain integer is taken as milliseconds. Otherwise the TimeSpan form is
                    // written as total milliseconds in a double, e.g. "00:00:01.5" becomes 1500.
                    if (int.TryParse(value, out int resultMillis))
                    {
                        towrite = resultMillis;
                    }
                    else if (TimeSpan.TryParse(value, out TimeSpan ts))
                    {
                        towrite = ts.TotalMilliseconds;
                    }
                    else
                    {
                        throw new MessageException($"'{value}' is not a valid Time value for '{address}', expected a timespan or a number of milliseconds.")
                        {
                            ShowMessageOnly = true
                        };
                    }
                    break;
                default:
                    throw new MessageException($"Writing variables of type '{myvartype}' is not supported.")
                    {
                        ShowMessageOnly = true
                    };
            }

            // All validation is done by now, so bad input throws without touching the PLC; _plc is
            // built here if neither Connect nor an earlier write built it.
            if (this._plc == null)
                this._plc = new S7Control(Ip, Rack, Slot);
            await this._plc.ConnectOrThrowAsync();

            // The address passed is only the byte part; the bit number goes separately in bitpos.
            ErrorCode result = this._plc.WriteVar(dataType, myvartype, dbNr, myaddress, towrite, bitpos);
            // Any code other than NoError becomes a MessageException that shows the code.
            if (!result.Equals(ErrorCode.NoError))
            {
                throw new MessageException($"Unable to write variable at '{address}' on Siemens S7 PLC at '{Ip}': {result}.")
                {
                    ShowMessageOnly = true
                };
            }
        }

        /// <summary>
        /// Checks and returns only the byte part before the first dot; text after the dot is
        /// checked only by the Bit case of SetVariableAsync.
        /// </summary>
        private bool GetAddress(string address, out ushort us)
        {
            return ushort.TryParse(address.Split('.')[0], out us);
        }

        private double GetNextOffset(VarType varType, double offset)
        {
            if (varType is VarType.Bit or VarType.Byte or VarType.Char)
                return offset + 2;
            else
                return offset + S7Consts.GetVarTypeLength(varType);
        }
    }
}
