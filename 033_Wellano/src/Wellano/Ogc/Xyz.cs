/*
 * Represents a three-dimensional coordinate written in binary as X, Y and Z doubles and in text as
 * "X Y Z", for example "1 2 3". FromBinary reads the doubles in the same order, so changing one
 * order without the other would shift every later value.
 */
using System;
using System.Text;
using Wellano.Common;
using static System.FormattableString;

namespace Wellano.Ogc
{
    public readonly struct Xyz : IWellKnownSerializable<Xyz>
    {
        public WkbDimensions WkbDimensions => WkbDimensions.Z;
        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public Xyz(in double x, in double y, in double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public void AsText(in StringBuilder builder) => builder.Append(
            Invariant($"{X:G17} {Y:G17} {Z:G17}"));

        public EwkbWriter AsBinary(in EwkbWriter writer) => writer.Append(X).Append(Y).Append(Z);

        public EwkbReader Read(in EwkbReader reader, out Xyz xyz) => FromBinary(reader, out xyz);
        
        public static EwkbReader FromBinary(in EwkbReader reader, out Xyz xyz)
        {
            // Reads are chained so each value starts where the previous one ended; the returned
            // reader points past Z, ready for the next coordinate.
            var r = reader.ReadDouble(out double x).ReadDouble(out double y);
            r = r.ReadDouble(out double z);
            xyz = new Xyz(x, y, z);
            return r;
        }

        void IWellKnownSerializable<Xyz>.AsText(in StringBuilder builder) => AsText(builder);
        EwkbWriter IWellKnownSerializable<Xyz>.AsBinary(in EwkbWriter writer) => AsBinary(writer);
        EwkbReader IWellKnownSerializable<Xyz>.Read(in EwkbReader reader, out Xyz t) => Read(reader, out t);
    }
}
