/*
 * A text message with an optional numeric code, where 0 means no code.
 */
using System;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace Obdenix.ExtensionKit
{
    [DataContract]
    public class Message
    {
        [DataMember(Order = 0)]
        [JsonPropertyName("c")]
        public int Code { get; set; }

        [DataMember(Order = 1)]
        [JsonPropertyName("t")]
        public string Text { get; set; }

        /// <summary>
        /// Gives "n/a" for empty text, turns line breaks into spaces and appends a non-zero code,
        /// so "Disk full" with code 5 becomes "Disk full [Code 5]".
        /// </summary>
        public override string ToString()
        {
            if (string.IsNullOrEmpty(Text))
            {
                return "n/a";
            }

            var result = Text.Replace(Environment.NewLine, " ");
            if (Code != 0) return $"{result} [Code {Code}]";

            return result;
        }
    }
}
