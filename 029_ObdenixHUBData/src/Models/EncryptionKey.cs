/*
 * Stores a key string with its type label, an integer id and a creation time.
 */
#pragma warning disable CS8632
using System;

namespace Obdenix.HUB.Data.Models
{
    public class EncryptionKey
    {
        public int Id { get; set; }
        public string KeyType { get; set; }
        public string Key { get; set; }
        public DateTime CreatedAt { get; set; }
    }
}
