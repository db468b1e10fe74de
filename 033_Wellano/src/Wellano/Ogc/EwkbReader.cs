/*
 * Reads extended well-known binary through an immutable cursor: each read returns a new reader
 * whose offset lies past the bytes it consumed, so callers must chain or reassign the returned
 * value, and a discarded return leaves the position where it was. ReadHeader consumes the
 * byte-order byte, the 32-bit type code and, when flagged, a 32-bit SRID. ReadCount and ReadDouble
 * then feed the list and coordinate readers, with the ByteSerializer chosen from the first byte
 * doing the byte-order conversion.
 */
using System;
using Wellano.Common;

namespace Wellano.Ogc
{
    public readonly struct EwkbReader
    {
        readonly int offset;
        readonly WkbByteOrder byteOrder;
        readonly byte[] buffer;
        readonly ByteSerializer bufferHelper;

        ByteSerializer.Endianness endianness => byteOrder == WkbByteOrder.Ndr ?
            ByteSerializer.Endianness.LittleEndian : ByteSerializer.Endianness.BigEndian;

        /// <summary>
        /// The first byte is used only to choose the serializer; offset stays 0, so ReadByteOrder
        /// reads that same byte again.
        /// </summary>
        internal EwkbReader(in byte[] bytes)
        {
            byteOrder = (WkbByteOrder)bytes[0];
            buffer = bytes;
            offset = 0;
            bufferHelper = ByteSerializer.New(byteOrder == WkbByteOrder.Ndr ?
                ByteSerializer.Endianness.LittleEndian : ByteSerializer.Endianness.BigEndian);
        }

        EwkbReader(in byte[] buffer, in int offset, in WkbByteOrder byteOrder, ByteSerializer bufferHelper)
        {
            this.buffer = buffer;
            this.offset = offset;
            this.byteOrder = byteOrder;
            this.bufferHelper = bufferHelper;
        }

        internal EwkbReader ReadByteOrder()
        {
            bufferHelper.Read(buffer, offset, out byte byteOrder);
            
            // Only byte-order codes 0 and 1 are accepted; anything else throws before the offset
            // moves.
            if (byteOrder > 1)
                throw new WkbByteOrderNotSupportedException(byteOrder);

            return new EwkbReader(buffer, checked(offset + 1), (WkbByteOrder)byteOrder, bufferHelper);
        }

        internal uint ToUint32()
        {
            ByteSerializer.EnsureLittleEndian();

            bufferHelper.Read(buffer, offset, out uint ret);

            return ret;
        }

        internal EwkbReader IncreaseOffset(in int delta) => new EwkbReader(buffer, checked(offset + delta), byteOrder,
            bufferHelper);

        EwkbReader ReadGeometryType(out WkbDimensions dimensions, out WkbGeometryType geometryType, out bool hasSrid)
        {
            uint featureType = ToUint32();

            // The 0x20000000 flag marks that an SRID follows; for example 0x200003EA sets hasSrid
            // and leaves 1002.
            if (featureType >= 0x20000000)
            {
                hasSrid = true;
                featureType -= 0x20000000;
            }
            else
                hasSrid = false;

            // Ranges pick the dimensions: up to 1000 is Xy, 1001 to 2000 is Z, 2001 to 3000 is M
            // and above 3000 is Zm, so 1002 selects Z.
            if (featureType <= 2000)
            {
                if (featureType <= 1000)
                    dimensions = WkbDimensions.Xy;
                else
                    dimensions = WkbDimensions.Z;
            }
            else if (featureType <= 3000)
                dimensions = WkbDimensions.M;
            else
                dimensions = WkbDimensions.Zm;

            // Subtracts the numeric value of the chosen dimensions member; checked throws
            // OverflowException if the code is smaller than that value.
            uint geometryTypePart = checked(featureType - (uint)dimensions);

            if (geometryTypePart > 8 || geometryTypePart == 7)
                throw new NotSupportedException($"Geometry type {featureType} is not supported.");

            geometryType = (WkbGeometryType)geometryTypePart;

            return IncreaseOffset(4);
        }

        EwkbReader ReadSrid(out Srid srid)
        {
            srid = (Srid)ToUint32();
            return IncreaseOffset(4);
        }

        public EwkbReader ReadHeader(out WkbDimensions dimensions, out WkbGeometryType geometryType, out Srid? maybeSrid)
        {
            EwkbReader ret = ReadByteOrder().ReadGeometryType(out dimensions, out geometryType, out bool hasSrid);

            if (hasSrid)
            {
                var r = ret.ReadSrid(out var srid);
                maybeSrid = srid;
                return r;
            }

            maybeSrid = null;
            return ret;
        }

        public EwkbReader ReadCount(out uint count)
        {
            count = ToUint32();

            // Every element of a list occupies at least four bytes, so the count cannot exceed what remains.
            long remaining = (long)buffer.Length - offset - 4;
            // For example, a 20-byte buffer with the count at offset 9 leaves 7 bytes, so any
            // count above 1 throws; a count field that runs past the end gives a negative
            // remainder and throws too.
            if (remaining < 0 || count > remaining / 4)
                throw new IndexOutOfRangeException($"Element count {count} exceeds the remaining data.");

            return IncreaseOffset(4);
        }

        public EwkbReader ReadDouble(out double value)
        {
            ByteSerializer.EnsureLittleEndian();

            int delta = bufferHelper.Read(buffer, offset, out value);
            return IncreaseOffset(delta);
        }
    }
}
