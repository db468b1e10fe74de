/*
 * Builds the binary frame for a batch read or write of consecutive points in one memory area. The
 * factory methods validate address and count, pick word or bit mode from the area, and fix Length,
 * the byte count that follows the length field. AsReadOnlyMemory then lays out the header and
 * command fields little-endian and, for writes, appends the values either as 16-bit words or as
 * 4-bit nibbles.
 */
using System;
using System.Collections.Generic;

namespace Obdenix.Slmp
{
    public class Request
    {
        private const ushort SubHeader = 0x0050;
        private const byte DstNetwork = 0x00;
        private const byte DstStation = 0xFF;
        private const ushort DstModuleIo = 0xFF03;
        private const byte DstMultiDropStation = 0x00;
        private const byte Terminator = 0x00;


        private readonly List<ushort> _values;
        private byte[] _data;

        /// <summary>
        /// Counts the bytes after the length field: two timer bytes, command, subcommand, three
        /// address bytes, area code and count make the 12 of a read.
        /// </summary>
        public ushort Length { get; }
        public RequestType Command { get; }
        public SubCommand SubCommand { get; }
        private uint Address { get; }
        private MemLocation Location { get; }
        public ushort Count { get; }

        public Request(MemLocation location, RequestType type, uint address, int count)
        {
            // The address goes out in three bytes, so it must be below 0x1000000.
            if (address >> 24 > 0)
                throw new ArgumentException(nameof(address));

            // Count travels as two bytes and must be 1 to 65535.
            if (count > 0xFFFF || count < 1)
                throw new ArgumentException(nameof(count));

            Location = location;
            Command = type;
            SubCommand = location.AsSubCommand();
            Address = address;
            Count = (ushort)count;

            if (type == RequestType.Read)
                Length = 0x0C;
        }
        
        private Request(MemLocation location, RequestType type, uint address, int count, List<ushort> values)
            : this(location, type, address, count)
        {
            // For In and Out each value must fit in a byte and two values share one byte, so 3
            // values give ceil(1.5) = 2 data bytes and Length 14; other areas count two bytes per
            // value.
            if (location == MemLocation.Out || location == MemLocation.In)
            {
                foreach (var value in values)
                    if (value > 0xFF)
                        throw new Exception();

                _values = values;
                Length = (ushort)(Math.Ceiling(_values.Count / 2.0) + 12);
            }
            else
            {
                _values = values;
                Length = (ushort)(_values.Count * 2 + 12);
            }
        }

        public static Request CreateReadRequest(MemLocation location, uint address, int count)
        {
            return new Request(location, RequestType.Read, address, count);
        }

        public static Request CreateWriteRequest(MemLocation location, uint address, int count, List<ushort> values)
        {
            return new Request(location, RequestType.Write, address, count, values);
        }

        public byte[] AsReadOnlyMemory()
        {
            var count = _values?.Count ?? 0;
            // Sized for two bytes per value; bit-mode writes are cut back to 9 + Length at the
            // end.
            _data = new byte[21 + count * 2];
            _data[0] = (byte)SubHeader;
            _data[1] = 0x00;
            _data[2] = DstNetwork;
            _data[3] = DstStation;
            // Writes the high byte first, giving 0xFF then 0x03.
            _data[4] = (byte)(DstModuleIo >> 8);
            _data[5] = unchecked((byte)DstModuleIo);
            _data[6] = DstMultiDropStation;

            _data[7] = (byte)Length;
            _data[8] = (byte)(Length >> 8);

            // Timer field 0x0010, low byte first.
            _data[9] = 0x10;
            _data[10] = 0x00;

            _data[11] = (byte)Command;
            _data[12] = (byte)((ushort)Command >> 8);

            _data[13] = (byte)SubCommand;
            _data[14] = (byte)((ushort)SubCommand >> 8);

            _data[15] = (byte)(Address);
            _data[16] = (byte)(Address >> 8);
            _data[17] = (byte)(Address >> 16);

            _data[18] = (byte)Location;
            _data[19] = (byte)(Count);
            _data[20] = (byte)(Count >> 8);

            if (Command == RequestType.Read)
                return _data;

            if (_values == null)
                throw new InvalidOperationException();

            // In word mode j advances two bytes per value; in bit mode j stays at 21 and i picks
            // the byte, so values 1, 0, 1 fill bytes 21 and 22 with 0x10 and 0x10.
            var j = 21;
            var i = 0;
            foreach (var value in _values)
            {
                if (SubCommand == SubCommand.BitWise)
                {
                    // In bit mode two values share one byte, the first in the high nibble.
                    WriteBitValue(_data, j + i / 2, (uint)i, value);
                    i++;
                }
                else
                {
                    _data[j] = (byte)value;
                    _data[j + 1] = (byte)(value >> 8);
                    j += 2;
                }
            }

            if (SubCommand == SubCommand.BitWise)
                Array.Resize(ref _data, 9 + Length);

            return _data;
        }

        private void WriteBitValue(byte[] data, int offset, uint pos, ushort value)
        {
            // An odd position ORs the value into the low nibble, and an even position ORs it into
            // the high nibble.
            data[offset] = pos % 2 != 0 ?
                (byte)(data[offset] | value) :
                (byte)(data[offset] | (value << 4));
        }
    }
}
