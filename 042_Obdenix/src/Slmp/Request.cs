using System;
using System.Collections.Generic;
using Obdenix.SlmpNet462;

namespace Obdenix.Slmp
{
    /// <summary>
    /// Builds one binary read or write frame for a single block of consecutive device addresses;
    /// the layout is fixed at 21 header bytes followed by any write data.
    /// </summary>
    public class Request
    {
        private const ushort SubHeader = 0x50;
        private const byte DstNetwork = 0x00;
        private const byte DstStation = 0xFF;
        private const ushort DstModuleIo = 0xFF_03;
        private const byte DstMultiDropStation = 0x00;
        private const byte Terminator = 0x00;

        private readonly List<ushort> _values;

        private byte[] _data;

        public Request(MemLocation location, RequestType type, uint address, int count)
        {
            // The address is sent in three bytes, so anything at or above 0x1000000 is rejected.
            if (address >> 24 > 0)
            {
                throw new ArgumentException(nameof(address));
            }

            // The count is sent as two bytes, so it must lie between 1 and 65535.
            if (count > ushort.MaxValue || count < 1)
            {
                throw new ArgumentException(nameof(count));
            }

            Location = location;
            Command = type;
            SubCommand = location.AsSubCommand();
            Address = address;
            Count = (ushort) count;

            // For a read the length field covers only the fixed 12 bytes that follow it; for a
            // write the length is set by the private constructor.
            if (type == RequestType.Read)
            {
                Length = 0x00_0C;
            }
        }

        private Request(MemLocation location, RequestType type, uint address, int count, List<ushort> values) : this(location, type, address, count)
        {
            // In and Out values are checked to fit in one byte, and two values are counted per
            // byte of data, so 5 values give 3 + 12 = 15.
            if (location == MemLocation.Out || location == MemLocation.In)
            {
                foreach (var value in values)
                {
                    if (value > byte.MaxValue)
                    {
                        throw new Exception();
                    }
                }

                _values = values;
                Length = (ushort) (Math.Ceiling(_values.Count / 2D) + 0x00_0C);
            }
            else
            {
                _values = values;
                Length = (ushort) (_values.Count * 2 + 0x00_0C);
            }
        }

        /// <summary>
        /// Number of bytes after the length field itself; the header up to and including the length
        /// field takes 9 bytes, so the full frame is 9 + Length bytes.
        /// </summary>
        public ushort Length { get; }

        public RequestType Command { get; }

        public SubCommand SubCommand { get; }

        private uint Address { get; }

        private MemLocation Location { get; }

        public ushort Count { get; }

        public static Request CreateReadRequest(MemLocation location, uint address, int count)
        {
            return new Request(location, RequestType.Read, address, count);
        }

        public static Request CreateWriteRequest(MemLocation location, uint address, int count, List<ushort> values)
        {
            return new Request(location, RequestType.Write, address, count, values);
        }

        /// <summary>
        /// Builds a new buffer on every call and keeps it in _data. A read request stops after the
        /// header.
        /// </summary>
        public byte[] AsReadOnlyMemory()
        {
            var valueLength = _values?.Count ?? 0;

            // The buffer always reserves two bytes per value. A bit write uses fewer of them, so
            // trailing bytes can stay zero.
            _data = new byte[21 + valueLength * 2];

            _data[0] = (byte) SubHeader;
            _data[1] = DstNetwork;
            _data[2] = 0x00;
            _data[3] = DstStation;
            _data[4] = DstModuleIo >> 8;
            _data[5] = DstModuleIo & 0xFF;
            _data[6] = DstMultiDropStation;
            // Multi-byte fields are little-endian, low byte first.
            _data[7] = (byte) (Length & 0xFF);
            _data[8] = (byte) (Length >> 8);
            // These two bytes are sent unchanged in every frame.
            _data[9] = 0x10;
            _data[10] = 0x00;
            _data[11] = (byte) ((ushort) Command & 0xFF);
            _data[12] = (byte) ((ushort) Command >> 8);
            _data[13] = (byte) ((ushort) SubCommand & 0xFF);
            _data[14] = (byte) ((ushort) SubCommand >> 8);
            _data[15] = (byte) (Address & 0xFF);
            _data[16] = (byte) (Address >> 8 & 0xFF);
            _data[17] = (byte) (Address >> 16 & 0xFF);
            _data[18] = (byte) Location;
            _data[19] = (byte) (Count & 0xFF);
            _data[20] = (byte) (Count >> 8);

            // A read carries no data after the header.
            if (Command == RequestType.Read)
            {
                return _data;
            }

            // A write built by the public constructor has no values and cannot be serialized.
            if (_values == null)
            {
                throw new InvalidOperationException();
            }

            var offset = 21;
            var index = 0;
            foreach (var value in _values)
            {
                // In bit mode two values share one byte, the first in the high nibble.
                if (SubCommand == SubCommand.BitWise)
                {
                    WriteBitValue(_data, offset + index / 2, (uint) index, value);
                    index++;
                }
                else
                {
                    _data[offset] = (byte) (value & 0xFF);
                    _data[offset + 1] = (byte) (value >> 8);
                    offset += 2;
                }
            }

            return _data;
        }

        private void WriteBitValue(byte[] data, int offset, uint pos, ushort value)
        {
            // An odd position keeps the value in the low nibble. An even position shifts it into
            // the high nibble.
            data[offset] = pos % 2 != 0 ? (byte) (data[offset] | value) : (byte) (data[offset] | value << 4);
        }
    }
}
