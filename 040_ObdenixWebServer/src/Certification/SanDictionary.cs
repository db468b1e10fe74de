using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;

namespace Obdenix.WebServer.Certification
{
    /// <summary>
    /// Maps each SAN type tag to its encoded values and keeps a running byte count (_length) of the
    /// whole extension, starting at 2 for the outer sequence header, so ToAsnEncodedData can size
    /// its buffer in one step.
    /// </summary>
    public class SanDictionary : Dictionary<TypeTag, List<byte[]>>
    {
        #region function members

        /// <summary>
        /// Adds a DNS name identifier to the dictionary.
        /// </summary>
        /// <param name="dns">The DNS name.</param>
        public void AddDnsName(string dns)
        {
            if (String.IsNullOrWhiteSpace(dns))
            {
                throw new ArgumentException(Messages.Get("SAN_Dictionary_DNS_empty"));
            }
            // Each char is cut to one byte, so only names whose characters fit in a single byte
            // keep their value.
            byte[] encodedDns = dns.Select(c => (byte)c).ToArray();
            this.TryAdd(TypeTag.DnsName, encodedDns);
        }

        /// <summary>
        /// Adds the IP identifier to the dictionary.
        /// </summary>
        /// <param name="ip">The IP address.</param>
        public void AddIpAddress(IPAddress ip)
        {
            if (ip == null)
            {
                throw new ArgumentNullException("ip");
            }
            byte[] encodedIp = ip.GetAddressBytes();
            this.TryAdd(TypeTag.IpAddress, encodedIp);
        }

        /// <summary>
        /// Add the URI identifier to the dictionary.
        /// </summary>
        /// <param name="uri">The URI</param>
        public void AddUri(Uri uri)
        {
            if (uri == null)
            {
                throw new ArgumentNullException("uri");
            }
            byte[] encodedUri = uri.ToString().Select(c => (byte)c).ToArray();
            // The URI text is stored under the uniformResourceIdentifier tag ([6], 0x86).
            this.TryAdd(TypeTag.UniformResourceLocator, encodedUri);
        }

        private bool TryAdd(TypeTag tag, byte[] data)
        {
            try
            {
                // Every entry costs 2 header bytes plus its data, and the total is capped at 128
                // so every length fits the single-byte short form; e.g. with _length 2, a 20-byte
                // name makes it 24. An entry over the cap is dropped and false is returned, which
                // the Add methods ignore.
                if (_length + data.Length + 2 > 128)
                {
                    return false;
                }
                if (!this.ContainsKey(tag))
                {
                    this.Add(tag, new List<byte[]>());
                }
                this[tag].Add(data);
                // Kept in step with the entries so the buffer in ToAsnEncodedData is exactly
                // filled.
                _length += 2;
                _length += data.Length;
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Convert the dictionary to ASN.1 encoded data.
        /// </summary>
        /// <returns>The ASN encoded data.</returns>
        public AsnEncodedData ToAsnEncodedData()
        {
            // Subject Alternative Names syntax: { tag, length, value }+
            byte[] extValue = new byte[_length];
            // 0x30 opens a DER SEQUENCE; its length excludes these two header bytes.
            extValue[0] = 0x30;
            extValue[1] = (byte)(_length - 2);
            int offset = 2;
            // Output follows dictionary key order, then insertion order within each tag.
            foreach (TypeTag key in this.Keys)
            {
                foreach (byte[] data in this[key])
                {
                    extValue[offset] = (byte)key;
                    offset++; // space for type tag
                    extValue[offset] = (byte)data.Length;
                    offset++; // space for length
                    Array.Copy(data, 0, extValue, offset, data.Length);
                    offset += data.Length;
                }
            }
            return new AsnEncodedData(new Oid(SanOid), extValue);
        }

        #endregion

        #region fields

        public const string SanOid = "2.5.29.17";

        /// <summary>
        /// Starts at 2 to reserve the SEQUENCE tag and length bytes.
        /// </summary>
        private int _length = 2;

        #endregion
    }
}
