/*
 * Sends a prompt, along with a user hash derived from the host, the current process id, a language
 * and a development flag, as JSON to a remote function. It then reads the reply line by line and
 * reports the growing text through static events, and a second call posts a vote with the same
 * user hash. The nested XmlCleaner turns block XML into compact text for such prompts: it strips
 * some attributes, unpacks Base64 JSON "state" attributes into ordinary attributes and collapses
 * whitespace. It can also close tags left open in a cut-off fragment. The events are static, so
 * every call notifies the same subscribers, who must attach before calling AskOpenAiAsync.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Obdenix.Common.Helpers
{
    public static class GPTHelper
    {
        /// <summary>
        /// Raised for each non-empty reply line with all text accumulated so far, not only the new
        /// line.
        /// </summary>
        public static event System.Action<string> DeltaReceived;
        /// <summary>
        /// Raised once with the full text when the ": Done" marker line arrives; a reply that ends
        /// without that marker raises nothing.
        /// </summary>
        public static event System.Action<string> StreamCompleted;
        public static event System.Action<Exception> StreamError;

      

        public static async Task AskOpenAiAsync(string prompt, string language, bool isDev)
        {
            using var http = new HttpClient();
            http.Timeout = TimeSpan.FromMinutes(5);

            // AssistentId is the id of the running OS process, so separate instances on one host
            // send different values while sharing the same UserHashCode.
            var json = JsonSerializer.Serialize(new
            {
                prompt,
                UserHashCode = CreateUserHash(),
                AssistentId = System.Diagnostics.Process.GetCurrentProcess().Id.ToString(),
                Language = language,
                Development = isDev
            });

            using var req = new HttpRequestMessage(
                HttpMethod.Post,
                "https://functions.example/api/CreateBuildingBlock?code=<FUNCTION_KEY>")
            {
                Content = new StringContent(json, Encoding.UTF8, "application/json")
            };

            using var res = await http.SendAsync(req);
            // A non-success status throws HttpRequestException here, before any event is raised.
            res.EnsureSuccessStatusCode();

            using var body = await res.Content.ReadAsStreamAsync();
            using var reader = new System.IO.StreamReader(body);

            var sb = new StringBuilder();

            // Empty lines and ": keep-alive" lines are skipped; the other lines are appended
            // without separators, so line breaks between them are not kept.
            while (!reader.EndOfStream)
            {
                var line = await reader.ReadLineAsync();
                if (line == null) break;
                if (line.Length == 0 || line.Equals(": keep-alive")) continue;
                if (line.Equals(": Done"))
                {
                    // Anything after the marker is ignored because the method returns here.
                    StreamCompleted.Invoke(sb.ToString());
                    return;
                }

                sb.Append(line);
                DeltaReceived?.Invoke(sb.ToString());
            }
        }

        /// <summary>
        /// Posts the vote with the same user hash as AskOpenAiAsync; the response status is not
        /// checked, so only transport errors or the five-minute timeout surface as exceptions.
        /// </summary>
        public static async Task VoteAnwerAsync(int vote)
        {
            using var http = new HttpClient();
            http.Timeout = TimeSpan.FromMinutes(5);

            var json = JsonSerializer.Serialize(new
            {
                UserHashCode = CreateUserHash(),
                Vote = vote
            });

            using var req = new HttpRequestMessage(
                HttpMethod.Post,
                "https://functions.example/api/VoteAnswer?code=<FUNCTION_KEY>")
            {
                Content = new StringContent(json, Encoding.UTF8, "application/json")
            };

            using var res = await http.SendAsync(req);
        }


        /// <summary>
        /// Hashes the host name with MD5 and keeps 10 of the 32 lowercase hex characters. For
        /// example, digest bytes 3F A0 … become "3F-A0-…", then "3fa0…", then the first 10
        /// characters. The same machine therefore always yields the same id.
        /// </summary>
        public static string CreateUserHash()
        {
            var hostname = Dns.GetHostName();

            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                byte[] data = md5.ComputeHash(Encoding.UTF8.GetBytes(hostname));

                return BitConverter.ToString(data).Replace("-", "").ToLowerInvariant().Substring(0, 10);
            }
        }


        public static class XmlCleaner
        {
            /// <summary>
            /// Repairs a fragment by dropping a trailing partial tag and appending end tags for
            /// elements still open. Example: "&lt;a&gt;&lt;b&gt;t&lt;/b&gt;&lt;c" is cut to
            /// "&lt;a&gt;&lt;b&gt;t&lt;/b&gt;". Then a and b are pushed, "&lt;/b&gt;" pops b, and
            /// "&lt;/a&gt;" is appended, giving "&lt;a&gt;&lt;b&gt;t&lt;/b&gt;&lt;/a&gt;". Null or
            /// empty input returns an empty string.
            /// </summary>
            public static string CloseOpenXmlTags(string xmlFragment)
            {
                if (string.IsNullOrEmpty(xmlFragment))
                    return xmlFragment ?? string.Empty;

                string s = xmlFragment;

                // 1) Unvollständigen Endtag direkt am Ende kappen (z. B. "<Label A..." nach Abschluss)
                var lastLt = s.LastIndexOf('<');
                var lastGt = s.LastIndexOf('>');
                // Only a '<' after the last '>' marks an unfinished tag; if the text ends with
                // '>', nothing is cut.
                if (lastLt > lastGt && lastLt >= 0)
                {
                    s = s.Substring(0, lastLt);
                }

                // 2) Tags scannen (ohne Kommentare, CDATA, PIs)
                var tagRe = new Regex(
                    @"<!--.*?-->|<!\[CDATA\[.*?\]\]>|<\?.*?\?>|" +
                    @"<\s*(/?)([A-Za-z_][\w\-.:]*)[^>]*?(\/?)\s*>",
                    RegexOptions.Singleline | RegexOptions.Compiled);

                // Open element names, innermost on top. The regex matches comments, CDATA and
                // processing instructions whole, so markup inside them is not read as tags; for
                // those matches group 2 fails. Group 1 captures a leading '/' and group 3 a
                // trailing '/'.
                var stack = new Stack<string>();

                foreach (Match m in tagRe.Matches(s))
                {
                    if (m.Groups[2].Success) // echtes Tag (kein Kommentar/CDATA)
                    {
                        bool isClosing = m.Groups[1].Value == "/";
                        bool isSelfClosing = m.Groups[3].Value == "/";
                        string name = m.Groups[2].Value;

                        // A closing tag pops entries until its name is on top, then pops that too.
                        // For "<a><b></a>" it pops b, then a. A closing name that is not open
                        // empties the whole stack.
                        if (isClosing)
                        {
                            // Falls der letzte offene Name dieses sein sollte, poppen;
                            // sonst "fehlerhafte" Ketten robust abbauen:
                            while (stack.Count > 0 && !string.Equals(stack.Peek(), name, StringComparison.Ordinal))
                                stack.Pop();

                            if (stack.Count > 0)
                                stack.Pop();
                        }
                        else if (!isSelfClosing)
                        {
                            stack.Push(name);
                        }
                    }
                }

                // 3) Nötige Endtags in korrekter Reihenfolge anhängen
                if (stack.Count > 0)
                {
                    var sb = new StringBuilder(s);
                    // Popping gives the innermost name first, so the stack a,b produces "</b></a>"
                    // and the appended closers nest correctly.
                    while (stack.Count > 0)
                    {
                        string name = stack.Pop();
                        sb.Append("</").Append(name).Append('>');
                    }
                    return sb.ToString();
                }

                return s;
            }


            /// <summary>
            /// entfernt bestimmte attribute
            /// fügt die attribute in state attribute zu jedem element
            /// entfernt zeilenumbrüche und vereinfacht alle leerschritte und tabs auf maximal 1 leerschritt
            /// </summary>
            public static string PrepareBlocksForAI(string xml)
            {
                // Removal works on the raw text before state is expanded, so it only affects
                // attributes written literally in the markup.
                xml = RemoveAttributes(xml);
                xml = ExpandStateAttributes(xml);
                // Line breaks are deleted rather than replaced by a space, so "a\nb" becomes "ab".
                xml = xml.Replace("\r\n", string.Empty).Replace("\n", string.Empty);
                // Turns escaped double quotes back into literal quotes in the final text.
                xml = xml.Replace("&quot;", "\"");

                // Collapses any whitespace run to a single space, for example "a \t  b" becomes "a
                // b".
                xml = System.Text.RegularExpressions.Regex.Replace(xml, @"\s+", " ");

                return xml;
            }

            /// <summary>
            /// Deletes whitespace plus name="value" for the listed attribute names, handling only
            /// double-quoted values.
            /// </summary>
            static string RemoveAttributes(string xml)
            {
                var regex = new Regex(
                    @"\s*(?:id|x|y|xmlns|xml:space)=""[^""]*""",
                    RegexOptions.Compiled);

                return regex.Replace(xml, "");
            }

            /// <summary>
            /// Replaces each Base64 "state" attribute with one attribute per property of the JSON
            /// object it contains. PrepareBlocksForAI relies on the default overwriteExisting true,
            /// so state values replace same-named attributes.
            /// </summary>
            static string ExpandStateAttributes(string xml, bool overwriteExisting = true)
            {
                // Input must be well-formed XML with one root; otherwise Parse throws, and nothing
                // here catches it.
                var doc = XDocument.Parse(xml, LoadOptions.PreserveWhitespace);

                // In-place traversal; wir erlauben Add/Remove während der Iteration
                foreach (var el in doc.Descendants().Where(e => e.Attribute("state") != null).ToList())
                {
                    var stateAttr = el.Attribute("state");
                    if (stateAttr == null) continue;

                    string b64 = (stateAttr.Value ?? string.Empty).Trim();
                    if (b64.Length == 0)
                    {
                        // leeres state-Attribut einfach entfernen
                        stateAttr.Remove();
                        continue;
                    }

                    try
                    {
                        // Any failure from here to the end of the block leaves state in place,
                        // whether bad Base64, bad JSON, or an attribute name XML rejects.
                        // Attributes already set before the failure stay.
                        byte[] bytes = Convert.FromBase64String(b64);
                        string json = System.Text.Encoding.UTF8.GetString(bytes);

                        using var stateDocument = JsonDocument.Parse(json);
                        var root = stateDocument.RootElement;
                        // A non-object root such as an array leaves the state attribute unchanged.
                        if (root.ValueKind != JsonValueKind.Object)
                            continue; // ungültiges Format → ignorieren

                        foreach (var prop in root.EnumerateObject())
                        {
                            string name = prop.Name;
                            var val = prop.Value;

                            // xmlns/xmlns:* nicht als Attribute übernehmen
                            if (name == "xmlns" || name.StartsWith("xmlns:", StringComparison.Ordinal))
                                continue;

                            // Wert als String erzwingen (falls JSON-Zahlen/Bools/ etc.)
                            string valueStr = (val.ValueKind == JsonValueKind.String ? val.GetString() : val.GetRawText()).Replace("\"", "'");

                            // String values are used as they are; other values use their raw JSON
                            // text with " replaced by '. For example,
                            // {"t":"Hi","n":12,"o":{"a":1}} gives t="Hi", n="12" and o="{'a':1}".
                            if (overwriteExisting || el.Attribute(name) == null)
                                el.SetAttributeValue(name, valueStr);
                        }

                        // state-Attribut nach Expansion entfernen
                        stateAttr.Remove();
                    }
                    catch
                    {
                        // Fehler beim Parsen: state unverändert lassen
                    }
                }

                // ToString on an XDocument omits any XML declaration.
                return doc.ToString(SaveOptions.None);
            }
        }

    }
}
