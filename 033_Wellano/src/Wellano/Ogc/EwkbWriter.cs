/*
 * Builds extended well-known binary in a growable byte array, using an immutable struct in which
 * every append returns a new writer at the advanced offset, possibly over a larger buffer. The
 * returned writer must therefore be used for the next append. AppendHeader writes the byte order,
 * the type code and an optional SRID in the layout that EwkbReader.ReadHeader expects, and ToArray
 * copies out only the bytes written so far.
 */
using System;
using Wellano.Common;

namespace Wellano.Ogc
{
    public readonly struct EwkbWriter
    {
        readonly WkbByteOrder byteOrder;
        readonly byte[] buffer;
        readonly int offset;
        readonly ByteSerializer bufferHelper;

        public byte[] ToArray()
        {
            byte[] ret = new byte[offset];
            System.Buffer.BlockCopy(buffer, 0, ret, 0, offset);
            return ret;
        }

        internal EwkbWriter(in WkbByteOrder byteOrder)
        {
            buffer = new byte[32];
            this.byteOrder = byteOrder;
            bufferHelper = ByteSerializer.New(
                this.byteOrder == WkbByteOrder.Ndr ? ByteSerializer.Endianness.LittleEndian : ByteSerializer.Endianness.BigEndian);
            offset = 0;
        }

        EwkbWriter(in WkbByteOrder byteOrder, in byte[] buffer, in int offset, ByteSerializer bufferHelper)
        {
            this.byteOrder = byteOrder;
            this.buffer = buffer;
            this.offset = offset;
            this.bufferHelper = bufferHelper;
        }

        EwkbWriter IncreaseOffset(in int delta)
        {
            int newOffset = checked(offset + delta);

            int bufferLength = buffer.Length;

            // Keeps at least 8 free bytes after the new offset, so the next write of a byte, uint
            // or double lands inside the buffer before the offset moves; for example, offset 20
            // plus 8 gives 28, 36 exceeds 32, and the buffer doubles to 64.
            if (bufferLength >= checked(newOffset + 8))
                return new EwkbWriter(byteOrder, buffer, newOffset, bufferHelper);

            byte[] newBuffer = new byte[checked(2 * bufferLength)];
            System.Buffer.BlockCopy(buffer, 0, newBuffer, 0, bufferLength);
            return new EwkbWriter(byteOrder, newBuffer, newOffset, bufferHelper);
        }

        EwkbWriter AppendByteOrder()
        {
            bufferHelper.Write(buffer, offset, (byte)byteOrder);
            return IncreaseOffset(1);
        }

        internal EwkbWriter Append(in uint uint32)
        {
            bufferHelper.Write(buffer, offset, uint32);
            return IncreaseOffset(4);
        }

        internal EwkbWriter AppendHeader(in WkbDimensions dimensions, in WkbGeometryType geometryType,
            in Srid? maybeSrid)
        {
            EwkbWriter ret = AppendByteOrder();
            // The type code is dimensions plus geometry type, with 0x20000000 added when an SRID
            // follows, matching the decoding in EwkbReader.ReadGeometryType.
            uint wkbGeometryType = checked((uint)dimensions + (uint)geometryType);

            if (!maybeSrid.HasValue)
                return ret.Append(wkbGeometryType);

            wkbGeometryType = checked(wkbGeometryType + 0x20000000);
            ret = ret.Append(wkbGeometryType);
            uint srid = (uint)maybeSrid.Value;
            return ret.Append(srid);
        }

        internal EwkbWriter Append(in double d)
        {
            bufferHelper.Write(buffer, offset, d);
            return IncreaseOffset(8);
        }
    }
}
