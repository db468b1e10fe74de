using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System.Windows;
using Obdenix.Common;
using Obdenix.ExtensionKit;
using Obdenix.Designer;
using Obdenix.Designer.Helpers;
using System.Windows.Controls;

namespace Obdenix.BuildingBlocks {
    /// <summary>
    /// Gespeicherter Block
    /// </summary>
    internal class SavedBlock {

        /// <summary>
        /// Eindeutiger Name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// BlockXml
        /// </summary>
        public string BlockXml { get; set; }

    }
    /// <summary>
    /// Liste
    /// </summary>
    internal class SavedBlockCollection : ValueCollection<SavedBlock> {
        /// <param name="name">eindeutiger Schluessel</param>
        /// <param name="blockXml">Xml des Blocks</param>
        public void Add(string name, string blockXml) {
            // Entries whose name or XML is empty or whitespace are ignored without error; the
            // method does not check for duplicate names.
            if (name.IsNotNullOrWhiteSpace() && blockXml.IsNotNullOrWhiteSpace()) {
                this.Add(new SavedBlock() { Name = name, BlockXml = blockXml });
            }
        }
        /// <param name="name">eindeutiger Schluessel</param>
        public void Remove(string name) {
            if (name.IsNotNullOrWhiteSpace()) {
                // Only the first entry with that name is removed, and the match is case-sensitive.
                var item = this.FirstOrDefault(i => i.Name == name);
                if (item != null) {
                    this.Remove(item);
                }
            }
        }

        /// <summary>
        /// Serialisiert die Liste nach Json
        /// </summary>
        public string ToJson() {
            return JsonConvert.SerializeObject(this);
        }



        /// <summary>
        /// Serialisiert die Liste nach Json und wandelt Zeichenkette danach in Base64
        /// </summary>
        public string ToJsonBase64() {
            string json = ToJson();

            // The JSON is encoded as UTF-8 before Base64, so FromJsonBase64 must decode with the
            // same encoding.
            return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(json));
        }



        /// <summary>
        /// Deserialisiert die angegebene Json-Zeichenkette in eine Liste
        /// </summary>
        /// <param name="json"></param>
        public static SavedBlockCollection FromJson(string? json) {
            // A null input is replaced by an empty string, for which Json.NET returns null rather
            // than an empty list.
            return JsonConvert.DeserializeObject<SavedBlockCollection>(json ?? string.Empty);
        }

        /// <summary>
        /// Dekodiert die angegebene Base64-Zeichenkette und deserialisiert sie in eine Liste
        /// </summary>
        /// <param name="jsonBase64"></param>
        public static SavedBlockCollection FromJsonBase64(string? jsonBase64) {
            // A null or badly formed Base64 string makes Convert.FromBase64String throw before any
            // JSON is read.
            string json = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(jsonBase64));

            return FromJson(json);
        }
    }
}
