/*
 * Holds a sequence of serializable items and writes it as WKT or binary, or reads a new list from
 * binary. A static empty T created by Activator supplies WkbDimensions and acts as the dispatcher
 * whose Read parses each element, so T needs a public parameterless constructor. The binary form
 * is a 32-bit count followed by each item's own encoding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Wellano.Ogc
{
    public sealed class WellKnownSerializableList<T> : IWellKnownSerializable<WellKnownSerializableList<T>>
        where T : IWellKnownSerializable<T>, new()
    {
        readonly IEnumerable<T> items;
        static readonly T Empty = Activator.CreateInstance<T>();
        public WkbDimensions WkbDimensions => Empty.WkbDimensions;

        public WellKnownSerializableList(in IEnumerable<T> items) => this.items = items;

        public WellKnownSerializableList() : this(Array.Empty<T>()) { }

        public void AsText(in StringBuilder builder)
        {
            // Stays true until the first item is written, so it chooses "(" over ", " and, after
            // the loop, marks an empty list, which is written as EMPTY.
            bool hasItems = true;

            foreach (var item in items)
            {
                if (hasItems)
                {
                    builder.Append('(');
                    hasItems = false;
                }
                else
                    builder.Append(", ");

                item.AsText(builder);
            }

            if (hasItems)
            {
                builder.Append("EMPTY");
                return;
            }
                
            builder.Append(')');
        }

        public EwkbWriter AsBinary(in EwkbWriter writer)
        {
            // The sequence is enumerated once to count it and again to write the items.
            var ret = writer.Append(checked((uint)items.Count()));

            foreach (var item in items)
                ret = item.AsBinary(ret);

            return ret;
        }
        
        void IWellKnownSerializable<WellKnownSerializableList<T>>.AsText(in StringBuilder builder) =>
            AsText(builder);
        EwkbWriter IWellKnownSerializable<WellKnownSerializableList<T>>.AsBinary(in EwkbWriter writer) =>
            AsBinary(writer);
        EwkbReader IWellKnownSerializable<WellKnownSerializableList<T>>.Read(in EwkbReader reader,
            out WellKnownSerializableList<T> t) => Read(reader, out t);

        public EwkbReader Read(in EwkbReader reader, out WellKnownSerializableList<T> t)
        {
            var r = reader.ReadCount(out var count);
            // ReadCount has already bounded count by the bytes remaining, so this allocation stays
            // in proportion to the input.
            var a = new T[count];

            for (uint i = 0; i < count; i = checked(i + 1))
            {
                r = Empty.Read(r, out var item);
                a[i] = item;
            }

            t = new WellKnownSerializableList<T>(a);

            return r;
        }
    }
}
