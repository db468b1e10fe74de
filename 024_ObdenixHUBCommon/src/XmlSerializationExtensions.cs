/*
 * Converts objects to and from XElement through XmlSerializer with a caller-given root element
 * name and namespace. Serializers are cached per type, root and namespace in a concurrent
 * dictionary that both directions share.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Obdenix.HUB.Common
{
    public static class XmlSerializationExtensions
    {
        /// <summary>
        /// A serializer built with a root override is not reused by the runtime, so without this
        /// cache each call would generate new serializer code.
        /// </summary>
        private static readonly ConcurrentDictionary<Tuple<Type, string, string>, XmlSerializer> Serializers =
            new ConcurrentDictionary<Tuple<Type, string, string>, XmlSerializer>();

        private static XmlSerializer GetSerializer(Type type, string rootAttribute, string ns)
        {
            // Under contention GetOrAdd may run the factory more than once, but only one
            // serializer is stored and returned.
            return Serializers.GetOrAdd(Tuple.Create(type, rootAttribute, ns),
                key => new XmlSerializer(key.Item1, null, null, new XmlRootAttribute(key.Item2), key.Item3));
        }

        public static XElement SerializeToXElement<T>(this T obj, string rootAttribute, string ns)
        {
            using (var memoryStream = new MemoryStream())
            using (TextWriter streamWriter = new StreamWriter(memoryStream))
            {
                // A serializer is reused per type, root and namespace with a custom root, so root name and
                // namespace override whatever attributes T declares.
                var xmlSerializer = GetSerializer(typeof(T), rootAttribute, ns);
                xmlSerializer.Serialize(streamWriter, obj);
                return XElement.Parse(Encoding.UTF8.GetString(memoryStream.ToArray()));
            }
        }

        public static T Deserialize<T>(this XElement xElement, string rootAttribute, string ns)
        {
            var xmlSerializer = GetSerializer(typeof(T), rootAttribute, ns);
            // The element's name and namespace must match the root and ns given, or XmlSerializer
            // throws InvalidOperationException.
            return (T)xmlSerializer.Deserialize(xElement.CreateReader());
        }
    }
}
