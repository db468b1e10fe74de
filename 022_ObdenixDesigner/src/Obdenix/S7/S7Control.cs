using Obdenix.S7.Types;
using System;
using System.Threading.Tasks;

namespace Obdenix.S7
{
    public class S7Control : Plc
    {
        #region Constructors
        public S7Control(string ip, short rack, short slot)
            : base(ip, rack, slot)
        { }

        /// <summary>
        /// Opens the S7 connection only if the target is reachable.
        /// Throws a MessageException with a user-friendly message when the PLC
        /// is unavailable or the connection cannot be opened.
        /// </summary>
        public async Task ConnectOrThrowAsync()
        {
            // An already open connection is left as is, so this can be called before every read or
            // write without reopening.
            if (Connected)
            {
                return;
            }

            // Reachability is checked before opening, so an offline controller gets the short
            // "unavailable" message rather than an open error code.
            if (!await CheckConnectionAsync())
            {
                throw new Obdenix.Common.Exceptions.MessageException(
                    $"Siemens S7 PLC at '{IPAddress}' (rack {Rack}, slot {Slot}) is unavailable.")
                {
                    ShowMessageOnly = true
                };
            }

            // Any result other than NoError is shown to the user with the error code's name in the
            // message.
            ErrorCode openError = await OpenAsync();
            if (!openError.Equals(ErrorCode.NoError))
            {
                throw new Obdenix.Common.Exceptions.MessageException(
                    $"Unable to connect to Siemens S7 PLC at '{IPAddress}' (rack {Rack}, slot {Slot}): {openError}.")
                {
                    ShowMessageOnly = true
                };
            }
        }
        #endregion

        #region S7 interface
        /// <summary>
        /// Memory, Input and Output ignore dbnum; only DataBlock reads use it. pos matters for Bit
        /// values only.
        /// </summary>
        public object ReadVar(DataType dt, VarType vt, int dbnum, int offset, int pos = 0)
        {
            switch (dt)
            {
                case DataType.DataBlock:
                    return ReadFromDataBlock(vt, dbnum, offset, pos);
                case DataType.Memory:
                case DataType.Input:
                case DataType.Output:
                    return ReadFromTag(dt, vt, offset, pos);
                default:
                    throw new ArgumentException($"The data type {dt} is unknown.");
            }
        }

        /// <summary>
        /// Reads a raw byte range from a memory area.
        /// </summary>
        /// <param name="dataType">Areas DataBlock, Memory, Input and Output are supported.</param>
        /// <param name="start">First byte index of the range (inclusive).</param>
        /// <param name="end">Last byte index of the range (exclusive).</param>
        /// <param name="dbNum">The id of the data block (relevant for data blocks only).</param>
        /// <returns>Array of bytes with length end - start.</returns>
        public byte[] ReadVarBlock(DataType dataType, int start, int end, int dbNum = -1)
        {
            // end is exclusive: start 10, end 14 reads 4 bytes. end equal to start gives an empty
            // array, and end below start makes the array size negative, which throws
            // OverflowException before any request is sent.
            byte[] byteArray = new byte[end - start];

            int ret = 0;
            switch (dataType)
            {
                case DataType.DataBlock:
                    // The same byte count end - start is passed for every area so the buffer is
                    // always filled exactly.
                    ret = DbRead(dbNum, start, end - start, 0x02, byteArray);
                    break;
                case DataType.Input:
                    ret = EbRead(start, end - start, byteArray);
                    break;
                case DataType.Memory:
                    ret = MbRead(start, end - start, byteArray);
                    break;
                case DataType.Output:
                    ret = AbRead(start, end - start, byteArray);
                    break;
                default:
                    throw new ArgumentException($"The data type {dataType} is unknown.");
            }

            if (ret != 0)
            {
                // Location text reads "DB5.10-14" for data blocks and "Memory 10-14" for the other
                // areas.
                ThrowOnReadError(ret, dataType == DataType.DataBlock ? $"DB{dbNum}.{start}-{end}" : $"{dataType} {start}-{end}");
            }

            return byteArray;
        }

        /// <summary>
        /// Disconnects from the PLC and throws a user-friendly exception for a failed read.
        /// </summary>
        private void ThrowOnReadError(int error, string location)
        {
            // Every failed read drops the connection before the exception leaves, so callers must
            // connect again before the next access.
            Disconnect();
            throw new Obdenix.Common.Exceptions.MessageException(
                $"Unable to read '{location}' from Siemens S7 PLC at '{IPAddress}' (rack {Rack}, slot {Slot}): {ErrorText(error)}.")
            {
                ShowMessageOnly = true
            };
        }

        /// <summary>
        /// dbnumber is used only for DataBlock. Write failures come back as ErrorCode.WriteData
        /// rather than as an exception, unlike reads.
        /// </summary>
        public ErrorCode WriteVar(DataType dt, VarType vt, int dbnumber, int offset, object value, int pos = 0)
        {
            switch (dt)
            {
                case DataType.DataBlock:
                    return WriteToDataBlock(dt, vt, dbnumber, offset, value, pos);
                case DataType.Memory:
                case DataType.Input:
                case DataType.Output:
                    return WriteToTag(dt, vt, offset, value, pos);
                default:
                    throw new ArgumentException($"The data type {dt} is unknown.");
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Gets a value from a data block
        /// </summary>
        /// <param name="vt">The variables type in the data block.</param>
        /// <param name="dbnumber">The id of the data block to read from.</param>
        /// <param name="offset">The byte offset inside the data block where the variable starts.</param>
        /// <param name="pos">The bit position (relevant for bool values only).</param>
        /// <returns>The variable's container containing the read value.</returns>
        private object ReadFromDataBlock(VarType vt, int dbnumber, int offset, int pos = 0)
        {
            // For a String this costs an extra request that reads the two-byte header, so the
            // variable's declared size, not a fixed size, is read.
            int varTypeLengthBytes = ReadVarTypeLength(vt, dbnumber, offset);

            var raw = new byte[varTypeLengthBytes];
            // raw includes the string header, which is why ReadFromDataBlock can pass the whole
            // buffer on for conversion.
            int result = base.ReadArea(132, dbnumber, offset, varTypeLengthBytes, 2, raw);
            if (result != 0)
            {
                ThrowOnReadError(result, $"DB{dbnumber}.{offset}");
            }

            return ByteArrayToData(vt, raw, pos);
        }

        /// <summary>
        /// Gets a value from a memory area other than a data block.
        /// </summary>
        /// <param name="dt">The data type (Memory, Input or Output).</param>
        /// <param name="vt">The variables type.</param>
        /// <param name="offset">The address of the variable.</param>
        /// <param name="pos">The bit position (relevant for bool values only).</param>
        /// <returns>The variable's container containing the read value.</returns>
        private object ReadFromTag(DataType dt, VarType vt, int offset, int pos = 0)
        {
            int varTypeLengthBytes = S7Consts.GetVarTypeLength(vt);
            var raw = new byte[varTypeLengthBytes];

            // Starting at -1 means an area outside the three cases is reported as a failed read.
            int result = -1;
            switch (dt)
            {
                case DataType.Memory:
                    result = MbRead(offset, varTypeLengthBytes, raw);
                    break;
                case DataType.Input:
                    result = EbRead(offset, varTypeLengthBytes, raw);
                    break;
                case DataType.Output:
                    result = AbRead(offset, varTypeLengthBytes, raw);
                    break;
            }
            if (result != 0)
            {
                ThrowOnReadError(result, $"{dt} {offset}");
            }

            return ByteArrayToData(vt, raw, pos);
        }

        /// <summary>
        /// Gets a counter value [C]
        /// </summary>
        /// <param name="vt">The variables type.</param>
        /// <param name="offset">The address of the variable.</param>
        /// <param name="pos">The bit position (relevant for bool values only).</param>
        /// <returns>The variable's container containing the read value.</returns>
        private object ReadFromCounter(VarType vt, int offset, int pos = 0)
        {
            int intLength = S7Consts.GetVarTypeLength(vt);
            var cts = new ushort[intLength];
            CtRead(offset, intLength, cts);
            return S7Conversion.GetCounterValueAt(cts, offset);
        }

        /// <summary>
        /// Gets a timer value [T]
        /// </summary>
        /// <param name="vt">The variables type.</param>
        /// <param name="offset">The address of the variable.</param>
        /// <param name="pos">The bit position (relevant for bool values only).</param>
        /// <returns>The variable's container containing the read value.</returns>
        private object ReadFromTimer(VarType vt, int offset, int pos = 0)
        {
            int intLength = S7Consts.GetVarTypeLength(vt);
            var cts = new ushort[intLength];
            TmRead(offset, intLength, cts);

            return S7Conversion.GetCounterValueAt(cts, offset);
        }

        /// <summary>
        /// Writes a value to a data block
        /// </summary>
        /// <param name="dt">The data type of the memory to write to.</param>
        /// <param name="vt">The variable type.</param>
        /// <param name="dbnumber">The id of the data block to write to.</param>
        /// <param name="offset">The byte offset inside the data block where the variable has to be written to.</param>
        /// <param name="value">The variable's value.</param>
        /// <param name="pos">The bit position (relevant for bool values only).</param>
        /// <returns>An error code that describes any error that might have occurred.</returns>
        private ErrorCode WriteToDataBlock(DataType dt, VarType vt, int dbnumber, int offset, object value, int pos = 0)
        {
            int varTypeLengthBytes = ReadVarTypeLength(vt, dbnumber, offset);
            // The length written comes from the PLC's declared size, not from the buffer's length.
            byte[] buffer = DataToByteArray(vt, value, pos);
            if (vt == VarType.String)
            {
                if (buffer.Length < varTypeLengthBytes)
                {
                    Array.Resize(ref buffer, varTypeLengthBytes);
                }
                buffer[0] = (byte)(varTypeLengthBytes - 2);
            }

            // do not write with DBWrite for bit variables since this results in using bits instead of bytes
            if (!vt.Equals(VarType.Bit))
            {
                if (DbWrite(dbnumber, offset, varTypeLengthBytes, buffer) == 0)
                {
                    return ErrorCode.NoError;
                }
                else
                {
                    return ErrorCode.WriteData;
                }
            }
            else
            {
                // write bit
                if (WriteArea(132, dbnumber, offset * 8 + pos, varTypeLengthBytes, 1, buffer) == 0)
                {
                    return ErrorCode.NoError;
                }
                else
                {
                    return ErrorCode.WriteData;
                }
            }
        }

        private ErrorCode WriteToTag(DataType dt, VarType vt, int offset, object value, int pos = 0)
        {
            int varTypeLengthBytes = S7Consts.GetVarTypeLength(vt);
            byte[] buffer = DataToByteArray(vt, value, pos);

            // Starting at -1 means an area outside the three cases returns WriteData.
            int ret = -1;
            switch (dt)
            {
                case DataType.Memory:
                    if (!vt.Equals(VarType.Bit))
                    {
                        ret = MbWrite(offset, varTypeLengthBytes, buffer);
                    }
                    else
                    {
                        ret = WriteArea(131, 0, offset * 8 + pos, varTypeLengthBytes, 1, buffer);
                    }
                    break;
                case DataType.Input:
                    if (!vt.Equals(VarType.Bit))
                    {
                        ret = EbWrite(offset, varTypeLengthBytes, buffer);
                    }
                    else
                    {
                        // write bit
                        ret = WriteArea(129, 0, offset * 8 + pos, varTypeLengthBytes, 1, buffer);
                    }
                    break;
                case DataType.Output:
                    if (!vt.Equals(VarType.Bit))
                    {
                        ret = AbWrite(offset, varTypeLengthBytes, buffer);
                    }
                    else
                    {
                        ret = WriteArea(130, 0, offset * 8 + pos, varTypeLengthBytes, 1, buffer);
                    }
                    break;
            }

            if (ret != 0)
            {
                return ErrorCode.WriteData;
            }
            else
            {
                return ErrorCode.NoError;
            }
        }

        /// <summary>
        /// pos is used only for Bit. Word and UInt share an unsigned 16-bit read; DInt and Time
        /// share a signed 32-bit read.
        /// </summary>
        private object ByteArrayToData(VarType type, byte[] raw, int pos = 0)
        {
            switch (type)
            {
                case VarType.Bit:
                    return S7Conversion.GetBitAt(raw, 0, pos);
                case VarType.Byte:
                    return raw[0];
                case VarType.Char:
                    return (char)raw[0];
                case VarType.Int:
                    return S7Conversion.GetIntAt(raw, 0);
                case VarType.Real:
                    return S7Conversion.GetRealAt(raw, 0);
                case VarType.Word:
                case VarType.UInt:
                    return S7Conversion.GetUIntAt(raw, 0);
                case VarType.DInt:
                case VarType.Time:
                    return S7Conversion.GetDIntAt(raw, 0);
                case VarType.DWord:
                case VarType.UdInt:
                    return S7Conversion.GetUdIntAt(raw, 0);
                case VarType.String:
                    return S7Conversion.GetStringAt(raw, 0);

                // Types without a conversion come back as an empty string, not null.
                default:    // Date, DateTime, ...
                    return string.Empty;
            }
        }

        /// <summary>
        /// The casts below unbox, so value must hold exactly the named type: a boxed int passed for
        /// Int throws InvalidCastException.
        /// </summary>
        private byte[] DataToByteArray(VarType type, object value, int pos = 0)
        {
            byte[] buffer;

            switch (type)
            {
                case VarType.Bit:
                    // A fresh one-byte buffer means only bit pos can be set; the other seven bits
                    // are zero.
                    buffer = new byte[1];
                    S7Conversion.SetBitAt(ref buffer, 0, pos, (bool)value);
                    return buffer;

                case VarType.Byte:
                case VarType.Char:
                    // Convert.ToByte accepts any convertible value but throws OverflowException
                    // above 255.
                    return new byte[] { Convert.ToByte(value) };

                case VarType.Int:
                    buffer = new byte[2];
                    S7Conversion.SetIntAt(buffer, 0, (short)value);
                    return buffer;

                case VarType.Word:
                case VarType.UInt:
                    buffer = new byte[2];
                    S7Conversion.SetWordAt(buffer, 0, (ushort)value);
                    return buffer;

                case VarType.Real:
                    buffer = new byte[4];
                    S7Conversion.SetRealAt(buffer, 0, (float)value);
                    return buffer;

                case VarType.DInt:
                case VarType.Time:
                    buffer = new byte[4];
                    S7Conversion.SetDIntAt(buffer, 0, (int)value);
                    return buffer;

                case VarType.DWord:
                case VarType.UdInt:
                    buffer = new byte[4];
                    S7Conversion.SetDWordAt(buffer, 0, (uint)value);
                    return buffer;

                case VarType.String:
                    // Two extra bytes make room for the string header before the characters.
                    buffer = new byte[((string)value).Length + 2];
                    S7Conversion.SetStringAt(buffer, 0, 254, (string)value);
                    return buffer;

                // Types without a conversion yield null, not an empty buffer.
                default:    // Date, DateTime, ...
                    return null;
            }
        }
        /// <summary>
        /// Returns the byte length to transfer for vt at this DB offset; for a String this is the
        /// declared size plus the header.
        /// </summary>
        private int ReadVarTypeLength(VarType vt, int dbnumber, int offset)
        {
            int varTypeLengthBytes = -1;

            // if we want to write a string we have to find out its length first...
            if (vt == VarType.String)
            {
                byte[] buffer = new byte[2];
                // The first two bytes of a STRING variable in a DB contain metadata.
                // Firstly, its max is size, which we need to know to find out the size we want to write.
                if (ReadArea(132, dbnumber, offset, 2, 2, buffer) == 0)
                {
                    // buffer[0] is the declared size, so a string declared with 20 characters
                    // spans 22 bytes; the result is always between 2 and 257.
                    varTypeLengthBytes = buffer[0] + 2;
                }
            }

            // Not Initialized
            if (varTypeLengthBytes == -1)
            {
                varTypeLengthBytes = S7Consts.GetVarTypeLength(vt);
            }

            return varTypeLengthBytes;
        }
        #endregion
    }
}
