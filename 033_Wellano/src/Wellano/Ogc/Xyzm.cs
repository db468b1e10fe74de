/*
 * Represents a coordinate with X, Y, Z and measure M, written as four doubles in that order, shown
 * as "X Y Z M" text, and read back in the same order through FromBinary. The explicit interface
 * members forward to the public ones, so a list of Xyzm can serialize and read its elements
 * through an empty instance.
 */
using System;
using System.Text;
using Wellano.Common;
using static System.FormattableString;

namespace Wellano.Ogc
{
    public readonly struct Xyzm : IWellKnownSerializable<Xyzm>
    {
        public WkbDimensions WkbDimensions => WkbDimensions.Zm;
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public double M { get; }

        public Xyzm(in double x, in double y, in double z, in double m)
        {
            X = x;
            Y = y;
            Z = z;
            M = m;
        }

        public void AsText(in StringBuilder builder) => builder.Append(
            Invariant($"{X:G17} {Y:G17} {Z:G17} {M:G17}"));

        public EwkbWriter AsBinary(in EwkbWriter writer) => writer.Append(X).Append(Y).Append(Z).Append(M);

        public EwkbReader Read(in EwkbReader reader, out Xyzm xyzm) => FromBinary(reader, out xyzm);
        
        public static EwkbReader FromBinary(in EwkbReader reader, out Xyzm xyzm)
        {
            var r = reader.ReadDouble(out double x).ReadDouble(out double y);
            // Z and M follow X and Y in the order AsBinary writes them, and the final reader is
            // returned so the caller continues right after M.
            r = r.ReadDouble(out double z).ReadDouble(out double m);
            xyzm = new Xyzm(x, y, z, m);
            return r;
        }

        void IWellKnownSerializable<Xyzm>.AsText(in StringBuilder builder) => AsText(builder);
        EwkbWriter IWellKnownSerializable<Xyzm>.AsBinary(in EwkbWriter writer) => AsBinary(writer);
        EwkbReader IWellKnownSerializable<Xyzm>.Read(in EwkbReader reader, out Xyzm t) => Read(reader, out t);
    }
}
