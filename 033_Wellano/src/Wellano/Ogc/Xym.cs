/*
 * Represents a coordinate with X, Y and a measure M, written in binary as three doubles in that
 * order and read back the same way; the binary form has no Z slot for it.
 */
using System.Text;
using static System.FormattableString;

namespace Wellano.Ogc
{
    public readonly struct Xym : IWellKnownSerializable<Xym>
    {
        public WkbDimensions WkbDimensions => WkbDimensions.M;
        public double X { get; }
        public double Y { get; }
        public double M { get; }

        public Xym(in double x, in double y, in double m)
        {
            X = x;
            Y = y;
            M = m;
        }

        /// <summary>
        /// The text puts the literal NULL between Y and M, so (1, 2, 5) prints as "1 2 NULL 5".
        /// </summary>
        public void AsText(in StringBuilder builder) => builder.Append(
            Invariant($"{X:G17} {Y:G17} NULL {M:G17}"));

        public EwkbWriter AsBinary(in EwkbWriter writer) => writer.Append(X).Append(Y).Append(M);

        public EwkbReader Read(in EwkbReader reader, out Xym xym) => FromBinary(reader, out xym);
        
        public static EwkbReader FromBinary(in EwkbReader reader, out Xym xym)
        {
            var r = reader.ReadDouble(out double x).ReadDouble(out double y);
            // M is read last, matching the order in which AsBinary writes it.
            r = r.ReadDouble(out double m);
            xym = new Xym(x, y, m);
            return r;
        }

        void IWellKnownSerializable<Xym>.AsText(in StringBuilder builder) => AsText(builder);
        EwkbWriter IWellKnownSerializable<Xym>.AsBinary(in EwkbWriter writer) => AsBinary(writer);
        EwkbReader IWellKnownSerializable<Xym>.Read(in EwkbReader reader, out Xym t) => Read(reader, out t);
    }
}
