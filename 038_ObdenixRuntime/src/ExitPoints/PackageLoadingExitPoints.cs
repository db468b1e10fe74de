/*
 * Upgrades a stored visualization package, an XML string plus a JSON object of connections, from
 * older product versions to the current format. BeforeDeserializingObdenixAsync first passes the
 * string to the runtime application's own exit point. It then runs version-gated steps in a fixed
 * order; most reparse the text with LINQ to XML, edit the tree and serialize it back, so each step
 * sees the previous step's output. Several steps move endpoints and credentials out of data and
 * resource elements into connectionsObject, keyed by a generated id that the XML then refers to
 * through ConnectionId. AfterDeserializingObdenix later builds the model's connection collection
 * from that shared JObject and adjusts the deserialized model. Script rewrites replace comments
 * and string literals with marker text, change the screen references, and then put the saved text
 * back in its original order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Xml;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.Runtime.ConnectionManager;
using Obdenix.Runtime.Controls;
using Obdenix.Runtime.Helpers;
using Obdenix.Runtime.Mitsubishi;
using Obdenix.Common.DataReload;
using Obdenix.Common.Helpers;
using Obdenix.Common.Logging;
using Obdenix.Common.Core.Versioning;

namespace Obdenix.Runtime.ExitPoints
{
    /// <summary>
    /// Gives the possibility to modify the xml string directly after loading and before serialization.
    /// Mainly used for backwards compatibility.
    /// </summary>
    class PackageLoadingExitPoints
    {
        /// <summary>
        /// Returns all nodes of specified name with detailed information.
        /// Returns tuples (xmlnode, xmlnode name, xmlnode inner xml/outer xml)
        /// </summary>
        /// <returns>tuple of (xmlnode, xmlnode name, xmlnode inner xml/outer xml)</returns>
        [Obsolete("Dont use this anymore. Use XmlHelper Methods and Linq (XElement) instead")]
        static List<Tuple<string, string, string>> GetNodes(string xml, List<string> nodeNames,
            bool withOuterXml)
        {
            // Tuples are added in document order. An empty list means no start element carried one
            // of the requested names.
            var retVal = new List<Tuple<string, string, string>>();

            // The text goes through a StreamWriter into a memory stream, because XmlReader.Create
            // is given a stream here rather than a string.
            using (var stream = new MemoryStream())
            {
                using (StreamWriter writer = new StreamWriter(stream))
                {
                    writer.Write(xml);
                    // Flush pushes the writer's buffered characters into the stream before
                    // reading. Setting Position back to 0 makes the reader start at the first byte
                    // instead of at the end, where it would find nothing.
                    writer.Flush();
                    stream.Position = 0;

                    // The reader is nested inside the writer's using block because disposing a
                    // StreamWriter also closes the stream it writes to, and the reader still needs
                    // that stream.
                    using (var r = XmlReader.Create(stream))
                    {
                        while (r.Read())
                        {
                            // IsStartElement first moves past whitespace, comments and processing
                            // instructions to the next content node. End tags and text therefore
                            // fall through to the next Read.
                            if (r.IsStartElement())
                            {
                                // The match uses r.Name, which is the qualified name including any
                                // prefix, and List.Contains compares case-sensitively. So
                                // "XmlList" matches, but "xmllist" and "p:XmlList" do not.
                                if (nodeNames.Contains(r.Name))
                                {
                                    // The Name attribute is read before ReadOuterXml or
                                    // ReadInnerXml, because both calls consume the whole element
                                    // and leave the reader past it. Matched elements nested inside
                                    // another match are therefore not reported on their own. Only
                                    // newline characters are trimmed from the ends, so surrounding
                                    // spaces or tabs stay.
                                    if (withOuterXml)
                                        retVal.Add(
                                                new Tuple<string, string, string>(r.Name, r["Name"],
                                                    r.ReadOuterXml().TrimEnd('\n').TrimStart('\n')
                                                )
                                            );
                                    else
                                        retVal.Add(
                                                new Tuple<string, string, string>(r.Name, r["Name"],
                                                    r.ReadInnerXml().TrimEnd('\n').TrimStart('\n')
                                                )
                                            );
                                }
                            }
                        }
                    }
                }
            }

            // Malformed input makes XmlReader throw an XmlException, which passes straight to the
            // caller because nothing here catches it.
            return retVal;
        }
        /// <summary>
        /// Runs every upgrade step whose version gate applies to the package. A null version runs
        /// them all. The steps work on one string in a fixed order and later ones rely on earlier
        /// output. For example, the 2.8 connection transfer parses the FileSource attribute that
        /// the 2.7 block writes. UpdateListVariableRowDataConstraints looks for ObdenixList, which
        /// exists only after the renames at the end of the 2.7 block.
        /// </summary>
        public static async Task<string> BeforeDeserializingObdenixAsync(string xml, JObject connectionsObject, ProductVersion version)
        {
            // This exit point runs on every load, whatever the package version. Every gated step
            // below works on the string it returns.
            xml = await RuntimeApplication.ExitPoints.BeforeDeserializingObdenixAsync(xml, connectionsObject);

            if (version == null || version <= new ProductVersion(2, 7, 0, 0, 0))
            {
                // The null check guards only the prefix rename and the sampling interval step. The
                // Replace call after this block runs in either case.
                if (xml != null)
                {
                    // The rename of "ObdeNix" namespace prefixes runs only when the document
                    // starts with that casing. Other packages already use "Obdenix".
                    if (xml.StartsWith("<ObdeNix ", StringComparison.InvariantCulture)) // some xmls (not all) have this casing
                    {
                        // Only prefixed control names and "using:" namespace values change. For
                        // example, "controls:ObdeNixButton" becomes "controls:ObdenixButton",
                        // while other text with the old casing is left as it was.
                        xml = xml.Replace("controls:ObdeNix", "controls:Obdenix");
                        xml = xml.Replace("using:ObdeNix.", "using:Obdenix.");
                    }

                    // Runs only when the text holds both "S7ListElementInfo" and
                    // "SamplingInterval". It divides each quoted numeric SamplingInterval by 1000
                    // and renames the key to ReloadInterval.
                    xml = ReplaceSamplingInterval(xml);
                }

                // A plain text replace, so every occurrence in the document changes, whether it is
                // an attribute name, an element name or script text. For example,
                // "MyBackgroundImageSource" becomes "MySource".
                xml = xml.Replace("BackgroundImageSource", "Source");

                // Outer xml is requested so each element's start tag can be rebuilt and the whole
                // element swapped back by regex below. The list is taken once, before any of those
                // replacements run.
                var nodesWithOuterXml = GetNodes(xml, new List<string> { "XmlList", "CsvList", "JSonList" },
                    true); // FileList, Mail,MqttList is new

                // Only elements whose first text line, normally the start tag, contains a Uri
                // attribute are rewritten. The others keep their original markup.
                foreach (Tuple<string, string, string> n in nodesWithOuterXml.Where(n => n.Item3.Split('\n').First().Contains(" Uri=\"")))
                {
                    // Find Schema (WebAuth has 2 types: basic & bearer - specified over Schema)
                    var wAuth = GetNodes(xml, new List<string> { "WebAuthScheme", "WebAuthParameter" }, false);

                    // old xml wasnt a valid xml (namespace problems)

                    var sb = new StringBuilder();
                    // headlength records the length of the original first line. After that line is
                    // rewritten, the rest of the element can be appended unchanged from that
                    // offset.
                    var l = n.Item3.Split('\n').First();
                    var headlength = l.Length;

                    // The Uri attribute becomes Source. The 2.8 block below reads the Source
                    // attribute back to build the URL connection.
                    l = l.Replace(" Uri=\"", " Source=\"");
                    // Trailing '>' characters are trimmed so further attributes can be appended to
                    // the start tag before it is closed again.
                    l = l.TrimEnd('>');
                    sb.Append(l);

                    // wAuth holds WebAuthScheme and WebAuthParameter elements from the whole
                    // document, not only from this list element. Their text is copied in as
                    // attributes only when exactly two were found, for example one of each.
                    if (wAuth.Count == 2)
                        sb.Append(
                            $"WebAuthScheme=\"{wAuth.First(r => r.Item1.Equals("WebAuthScheme", StringComparison.OrdinalIgnoreCase)).Item3}\" WebAuthParameter=\"{wAuth.First(r => r.Item1.Equals("WebAuthParameter", StringComparison.OrdinalIgnoreCase)).Item3}\" ");
                    // FileSource="URL" is added unless the tag already has a FileSource. The 2.8
                    // block parses this attribute into FileSourceType to choose the connection
                    // type, and without it Enum.Parse would receive null.
                    if (!l.Contains("FileSource=\""))
                        sb.Append("FileSource=\"URL\">");
                    else
                        sb.Append(">"); // added FileSource as we have FileList and UrlList

                    // Everything after the original first line is appended as it was: child
                    // elements, text and the closing tag.
                    sb.Append(n.Item3.Substring(headlength));
                    // Removes one fixed default namespace declaration from the rebuilt element, so
                    // the element takes its namespace from the surrounding document once it is put
                    // back.
                    sb.Replace("xmlns=\"http://schemas.wellano-software.com/pbmx/2015\"", String.Empty);

                    var ss = Regex.Replace(Regex.Replace(Regex.Replace(sb.ToString(), "<WebAuthTypeName>(.*?)</WebAuthTypeName>", string.Empty), "<WebAuthScheme>(.*?)</WebAuthScheme>", string.Empty), "<WebAuthParameter>(.*?)</WebAuthParameter>", string.Empty)
                        ;

                    string tmp = xml;
                    // The pattern runs from "<" plus the element's qualified name, across "Name="
                    // with the same value, lazily to the first matching closing tag, and the
                    // rebuilt text replaces that span. For example, <CsvList ... Name="A"> up to
                    // </CsvList> becomes the rewritten CsvList.
                    xml = Regex.Replace(tmp, $"<{n.Item1}(.*)Name=\"{n.Item2}\"(.|\n)*?</{n.Item1}>", sb.ToString());
                }

                // This pass reparses the text produced above, so the Uri rewrites are already part
                // of the tree.
                using (TextReader s = new StringReader(xml))
                {
                    var r = XElement.Load(s);
                    var ns = r.GetDefaultNamespace();

                    // Takes the first Screen found anywhere in the tree and its first child node,
                    // then that node's first child. The namespace for the rectangle search comes
                    // from that inner element's name, so rectangles are matched in whatever
                    // namespace the first screen's layout uses.
                    var descendants = new List<XElement>(r.Descendants(ns + "Screen"))[0]?.FirstNode as XElement;
                    var rectangles = new List<XElement>(r.Descendants(((XElement)descendants?.FirstNode).Name.Namespace + "ObdenixRectangle"));

                    // The text is reserialized only when at least one rectangle changed. Packages
                    // without BorderThickness keep their exact text, formatting included.
                    var changed = false;

                    foreach (XElement rectangle in rectangles)
                    {
                        // BorderThickness moves to StrokeThickness with the same value, for
                        // example "2" or "1,2,1,2".
                        var border = rectangle.Attribute("BorderThickness")?.Value;
                        if (border != null)
                        {
                            changed = true;
                            // Passing null to SetAttributeValue removes the attribute, so the old
                            // name does not remain next to the new one.
                            rectangle.SetAttributeValue("BorderThickness", null);
                            rectangle.SetAttributeValue("StrokeThickness", border);
                        }
                    }

                    if (changed)
                    {
                        xml = r.ToString();
                    }
                }


                // This pass moves timers from each Screen into one root-level Timers collection.
                // Each script is rewritten so that bare screen references name their screen.
                using (TextReader ts = new StringReader(xml))
                {
                    var r = XElement.Load(ts);
                    var ns = r.GetDefaultNamespace();

                    // Runs only while the root has no Timers element. A package that already has
                    // one is treated as converted and left alone.
                    if (!r.Elements(ns + "Timers").Any())
                    {
                        r.AddEmptyToken("Timers");

                        // Collects the titles seen so far, so that a generated title is unique
                        // among the screens processed before it. Titles of screens that come later
                        // are not considered.
                        var screenNames = new List<string>();

                        foreach (XElement scr in r.Elements(ns + "Screen"))
                        {
                            IEnumerable<XElement> timers = null;
                            string prefix = string.Empty;
                            string screenName;
                            bool isEnabled = true;

                            // IsEnabled defaults to true when the attribute is absent. Otherwise
                            // only the exact text "True" counts as enabled, so "true" gives false.
                            if (scr.Attribute("IsEnabled") != null)
                            {
                                isEnabled = scr.Attribute("IsEnabled").Value == "True";
                            }

                            // A screen without a Title gets a generated one, starting from
                            // "Screen1", and the title is written back. Script rewrites and timer
                            // names below always have a title to use.
                            if (scr.Attribute("Title") != null)
                            {
                                screenName = scr.Attribute("Title").Value;
                            }
                            else
                            {
                                screenName = NameHelper.CreateUniqueName("Screen1", screenNames.ToArray(), 0);
                                scr.SetAttributeValue("Title", screenName);
                            }

                            // A title that does not start with a letter gets the prefix "s" in
                            // timer names. For example, title "1 Main" with timer "T1" gives the
                            // timer name "s1 Main_T1".
                            if (!char.IsLetter(screenName[0])) 
                            {
                                prefix = "s";
                            }
                            
                            // The title is recorded after it is chosen, so the next generated
                            // title avoids it.
                            screenNames.Add(screenName);

                            // The order is fixed: comments are saved, then quotes, then screen
                            // references are replaced, then comments and quotes are restored.
                            // Because comments are saved first, a "--" inside a string literal
                            // hides the rest of that line as a comment, and that part is not
                            // rewritten.
                            if (scr.Attribute("ActivationScript") != null)
                            {
                                string sAValue = scr.Attribute("ActivationScript").Value;
                                var comments = SaveComments(ref sAValue);
                                var quotes = SaveQuotes(ref sAValue);
                                // Only references outside comments and string literals are
                                // changed. For example, with title "Main", "x = screen.visible"
                                // becomes "x = screens['Main'].visible", while print("screen")
                                // stays as it is.
                                sAValue = ReplaceScreen(sAValue, screenName);
                                sAValue = RevertComments(sAValue, comments);
                                sAValue = RevertQuotes(sAValue, quotes);
                                scr.Attribute("ActivationScript").Value = sAValue;
                            }

                            // Only screens with their own Timers element contribute timers. Other
                            // screens keep just the title and script updates.
                            if (scr.Elements(ns + "Timers").Any())
                            {
                                timers = scr.GetToken("Timers").Elements(ns + "Timer");
                                foreach (XElement timerEl in timers)
                                {
                                    // Each timer's Script gets the same save, replace and restore
                                    // sequence as the activation script, so a timer's bare screen
                                    // references point to the screen that owned it.
                                    string s = timerEl.Attribute("Script").Value;
                                    var comments = SaveComments(ref s);
                                    var quotes = SaveQuotes(ref s);

                                    s = ReplaceScreen(s, screenName);
                                    s = RevertComments(s, comments);
                                    s = RevertQuotes(s, quotes);
                                    // The timer then takes the screen's enabled state, written as
                                    // "True" or "False", and a new name. For example, screen
                                    // "Main" with timer "T1" gives "Main_T1".
                                    timerEl.Attribute("Script").Value = s;
                                    // IsEnabled of timer needs to be screens isenabled property
                                    timerEl.SetAttributeValue("IsEnabled", isEnabled.ToString(CultureInfo.InvariantCulture));
                                    // To have some kind of uniqueness query for existing screen names and screen nr + timer name
                                    timerEl.Attribute("Name").Value = prefix + screenName + "_" + timerEl.Attribute("Name").Value;
                                }

                                // The renamed timers are added to the root Timers element before
                                // the screen's own Timers element is removed, so they are moved
                                // rather than lost.
                                r.AddTokens(timers, "Timers");
                                scr.RemoveToken("Timers");
                            }
                        }
                        
                        // The xml is reserialized only in this branch. When the root already had
                        // Timers, the string is returned untouched.
                        xml = r.ToString();
                    }
                }

                // use new authentication
                using (TextReader tr = new StringReader(xml))
                {
                    // Moves the older flat WebAuthScheme and WebAuthParameter children of each
                    // Data element into a nested Authentication element.
                    var r = XElement.Load(tr);
                    var ns = r.GetDefaultNamespace();

                    if (r.Element(ns + "Data") != null)
                    {
                        foreach (var el in r.Element(ns + "Data").Elements())
                        {
                            // Only elements that still carry WebAuthTypeName are converted.
                            // WebAuthTypeName is removed even when no WebAuthScheme follows, so
                            // the element ends up with no authentication children.
                            if (el.Element(ns + "WebAuthTypeName") != null)
                            {
                                // ignore name - can be retrieved from rest serializer
                                el.Element(ns + "WebAuthTypeName").Remove();

                                // Bearer & Basic Auth
                                if (el.Element(ns + "WebAuthScheme") != null)
                                {
                                    // A missing WebAuthParameter becomes an empty Parameter rather
                                    // than leaving the element out.
                                    var scheme = el.Element(ns + "WebAuthScheme").Value;
                                    var param = el.Element(ns + "WebAuthParameter")?.Value ?? string.Empty;
                                    el.Element(ns + "WebAuthScheme").Remove();
                                    el.Element(ns + "WebAuthParameter")?.Remove();

                                    el.AddEmptyToken("Authentication");
                                    var auth = el.Element(ns + "Authentication");

                                    auth.AddEmptyToken("AuthenticationType");
                                    // AuthenticationType receives the scheme text as well, for
                                    // example "Bearer". The FeedList and WebpageList steps later
                                    // parse it with a case-insensitive Enum.TryParse, so "bearer"
                                    // and "Bearer" give the same value.
                                    auth.Element(ns + "AuthenticationType").Value = scheme; // new attribute type 'Bearer'

                                    auth.AddEmptyToken("Scheme");
                                    auth.Element(ns + "Scheme").Value = scheme;

                                    auth.AddEmptyToken("Parameter");
                                    auth.Element(ns + "Parameter").Value = param;
                                }
                            }
                        }

                        // Reserialized whenever a Data element exists, even if no element inside
                        // it changed.
                        xml = r.ToString();
                    }
                }
                
                // let Data/Time know that is has the new pbm server setting & no longer the parameter "LocalIP"
                try
                {
                    // Builds a root TimeServer element from the first Data/Time element that still
                    // has a LocalIP attribute.
                    using (TextReader tr = new StringReader(xml))
                    {
                        var r = XElement.Load(tr);
                        var ns = r.GetDefaultNamespace();

                        if (r.Element(ns + "Data") != null)
                        {
                            foreach (var el in r.Element(ns + "Data").Elements())
                            {
                                // Only the first Time element with LocalIP is used. The break
                                // below stops the loop, so other Time elements stay as they are.
                                if (el.Name == ns + "Time" &&
                                    el.Attribute("LocalIP") != null) // the only element of namespace Data/Time
                                {
                                    r.AddEmptyToken("TimeServer");
                                    var timeServer = r.Element(ns + "TimeServer");

                                    timeServer.AddEmptyToken("Server");
                                    // The server address is the old LocalIP value, copied
                                    // unchanged.
                                    timeServer.Element(ns + "Server").Value = el.Attribute("LocalIP").Value;

                                    timeServer.AddEmptyToken("TimeZone");
                                    // A Time element without a Timezone attribute throws here. The
                                    // catch below then logs the message, and the text stays as it
                                    // was before this block, because xml is assigned only after
                                    // the loop.
                                    timeServer.Element(ns + "TimeZone").Value = el.Attribute("Timezone").Value;


                                    break;
                                }
                            }

                            // Any Data element causes reserialization, whether or not a Time
                            // element was found.
                            xml = r.ToString();
                        }
                    }
                }
                catch (Exception)
                {
                    // Loading continues after this log entry with the unchanged text. The package
                    // then has no TimeServer element.
                    Log.Critical("Time server could not be updated correctly, loading time server for package failed!");
                }

                // These renames are plain text. A start tag must have a space after its name to
                // match, so "<List>" without attributes keeps its start tag while "</List>" is
                // still renamed. The later list constraint update expects the ObdenixList name.
                xml = xml.Replace("<List ", "<ObdenixList ");
                xml = xml.Replace("</List>", "</ObdenixList>");

                // The same rule applies as for List: "<Boolean " needs the trailing space, while
                // "</Boolean>" always changes.
                xml = xml.Replace("<Boolean ", "<ObdenixBoolean ");
                xml = xml.Replace("</Boolean>", "</ObdenixBoolean>");

                // For example, <Number Name="N"> becomes <ObdenixNumber Name="N">, and </Number>
                // becomes </ObdenixNumber>.
                xml = xml.Replace("<Number ", "<ObdenixNumber ");
                xml = xml.Replace("</Number>", "</ObdenixNumber>");

                // This also renames String elements nested anywhere in the document, for example
                // inside list objects, because it is a plain text replace and not limited to Data.
                xml = xml.Replace("<String ", "<ObdenixString ");
                xml = xml.Replace("</String>", "</ObdenixString>");
            }

            // Moves endpoints and credentials of data lists and resources into connectionsObject.
            // Each converted element keeps only a ConnectionId that refers to the new entry.
            if (version == null || version < new ProductVersion(2, 8, 0, 0, 0))
            {
                // Connections transfer and empty token (to avoid default situations) - all visualizations <2.8 will have empty tokens
                try
                {
                    // Everything up to the final assignment sits in one try block. If any element
                    // throws, the text is left as the earlier steps produced it, but connections
                    // already added to connectionsObject stay there.
                    using (TextReader ts = new StringReader(xml))
                    {
                        var r = XElement.Load(ts);
                        var ns = r.GetDefaultNamespace();

                        if (r.Element(ns + "Data") != null)
                        {
                            foreach (var el in r.Element(ns + "Data").Elements())
                            {
                                // Set only for the JSON, CSV and XML lists. It decides whether the
                                // id is written as a ConnectionId attribute (true) or as a
                                // ConnectionId child element (false).
                                var headerInfoFound = false;
                                Connection conn = null;
                                // The element's Name child is the seed for the generated
                                // connection id, so list elements are expected to carry one.
                                var elementName = el.Element(ns + "Name")?.Value ?? string.Empty;

                                // A ConnectionId child element is checked first, then a
                                // ConnectionId attribute. Either one marks the element as already
                                // linked to a connection.
                                var connId = el.Element(ns + "ConnectionId")?.Value ?? string.Empty;
                                if (string.IsNullOrEmpty(connId)) // or the right namespace for connectionId tag
                                {
                                    connId = el.Attribute("ConnectionId")?.Value ?? string.Empty;
                                }

                                // Elements without an id are converted. A MqttList also enters
                                // when it already has an id, but only when version is not null,
                                // because this whole block already requires a version below 2.8.
                                if (string.IsNullOrEmpty(connId) ||
                                    (el.Name.Equals(ns + "MqttList") && version != null &&
                                     version < new ProductVersion(2, 8, 0, 0, 0)))
                                {
                                    Connection excelCon;

                                    // For ExcelList, the FileSourceType text, "File" when absent,
                                    // chooses the concrete connection type through the factory.
                                    if (el.Name.Equals(ns + "ExcelList"))
                                    {
                                        string[] excelFileIdentifierTokens;

                                        // The factory result is both conn and excelCon. The
                                        // exact-type checks below keep subclasses of the two
                                        // credential types out of these branches.
                                        conn = ExcelConnection.CreateFromFileSourceType(el.Element(ns + "FileSourceType")?.Value ?? "File");

                                        excelCon = conn;
                                        if (excelCon is ExcelTokenConnection ecc && excelCon.GetType().Equals(typeof(ExcelTokenConnection)))
                                        {
                                            // The decrypted AccessToken becomes the refresh token.
                                            // If decryption fails, the token is empty rather than
                                            // the raw stored text.
                                            if (!CryptoHelper.TryDecryptText(el.Element(ns + "AccessToken")?.Value ?? string.Empty, out var t))
                                            {
                                                t = string.Empty;
                                            }
                                            ecc.RefreshToken = t;
                                        }
                                        else if (excelCon is ExcelUsernamePasswordConnection excelNet &&
                                                 excelCon.GetType().Equals(typeof(ExcelUsernamePasswordConnection)))
                                        {
                                            // FileIdentifier is split on '§' into URL, user and
                                            // password. For example, "U§a§b" gives URL "U", user
                                            // decrypted from "a" and password decrypted from "b".
                                            // A single part sets only the URL.
                                            excelFileIdentifierTokens =
                                                el.Element(ns + "FileIdentifier")?.Value?.Split(new[] { '§' }) ??
                                                Array.Empty<string>();

                                            // 0: Url
                                            if (excelFileIdentifierTokens.Length >= 1)
                                            {
                                                // Only the URL part is written back to
                                                // FileIdentifier. The connection's FileIdentifier,
                                                // read just after this branch, therefore holds no
                                                // credentials.
                                                el.Element(ns + "FileIdentifier").Value =
                                                    excelFileIdentifierTokens[0];
                                            }

                                            // 1: User
                                            if (excelFileIdentifierTokens.Length >= 2)
                                            {
                                                // User and password entries that fail to decrypt
                                                // become empty strings, not the stored text.
                                                if (!CryptoHelper.TryDecryptText(excelFileIdentifierTokens[1],
                                                        out var username))
                                                {
                                                    username = string.Empty;
                                                }
                                                excelNet.Username = username;
                                            }

                                            // 2: Password
                                            if (excelFileIdentifierTokens.Length >= 3)
                                            {
                                                if (!CryptoHelper.TryDecryptText(excelFileIdentifierTokens[2],
                                                        out var password))
                                                {
                                                    password = string.Empty;
                                                }
                                                excelNet.Password = password;
                                            }
                                        }

                                        ((ExcelConnection)conn).FileIdentifier =
                                            el.Element(ns + "FileIdentifier")?.Value ?? string.Empty;
                                        ((ExcelConnection)conn).DisplayName = el.Element(ns + "DisplayName")?.Value ?? string.Empty;

                                        // Cleanup
                                        el.Element(ns + "RefreshToken")?.Remove();
                                        // With the connection built, the credential and source
                                        // children are removed from the list element.
                                        // FileIdentifier and DisplayName are removed only after
                                        // being copied into the connection above.
                                        el.Element(ns + "Username")?.Remove();
                                        el.Element(ns + "Password")?.Remove();
                                        el.Element(ns + "BridgeServer")?.Remove();
                                        el.Element(ns + "FileSourceType")?.Remove();
                                        el.Element(ns + "FileIdentifier")?.Remove();
                                        el.Element(ns + "DisplayName")?.Remove();
                                    }
                                    else if (el.Name.Equals(ns + "MailList"))
                                    {
                                        // For MailList, server, port, user and password move into
                                        // a MailConnection.
                                        conn= new MailConnection();
                                        ((MailConnection)conn).Server =
                                            el.Element(ns + "Server")?.Value ?? string.Empty;
                                        // A missing Port gives int.Parse(null), which throws and
                                        // is caught like any text that is not a number. In every
                                        // failing case the port becomes 993.
                                        try
                                        {
                                            ((MailConnection)conn).Port =
                                                int.Parse(el.Element(ns + "Port")?.Value,
                                                    CultureInfo.InvariantCulture);
                                        }
                                        catch (Exception e)
                                        {
                                            Log.Error(e);
                                            ((MailConnection)conn).Port =
                                                993; // fallback...if something else went wrong
                                        }

                                        ((MailConnection)conn).UserName =
                                            el.Element(ns + "UserName")?.Value ?? string.Empty;

                                        // If the stored password does not decrypt, the stored text
                                        // itself is kept as the password. This differs from the
                                        // Excel branch, where a failed decryption gives an empty
                                        // value.
                                        if (!CryptoHelper.TryDecryptText(
                                                el.Element(ns + "Password")?.Value ?? string.Empty, out var p))
                                            p = el.Element(ns + "Password")?.Value ?? string.Empty;
                                        ((MailConnection)conn).Password = p;

                                        // cleanup
                                        el.Element(ns + "Server")?.Remove();
                                        el.Element(ns + "Port")?.Remove();
                                        el.Element(ns + "UserName")?.Remove();
                                        el.Element(ns + "Password")?.Remove();
                                    }
                                    else if (el.Name.Equals(ns + "SapList"))
                                    {
                                        // For SapList, AccessType chooses the connection. Any
                                        // value other than "Gateway" or "Direct" leaves conn null,
                                        // so the element is neither cleaned up nor linked.
                                        string accessType = el.Element(ns + "AccessType")?.Value ?? string.Empty;

                                        switch (accessType)
                                        {
                                            case "Gateway":
                                                var gateCon = new SapGatewayConnection();

                                                gateCon.Uri = el.Element(ns + "Uri")?.Value ?? string.Empty;

                                                // The Authentication child is deserialized with
                                                // XmlSerializer into WebAuth. A missing
                                                // Authentication element throws here and ends the
                                                // whole 2.8 block through the outer catch.
                                                var ser = new System.Xml.Serialization.XmlSerializer(typeof(WebAuth));
                                                gateCon.Authentication =
                                                    (WebAuth)ser.Deserialize(el.Element(ns + "Authentication")
                                                        .CreateReader());
                                                conn = gateCon;

                                                break;
                                            case "Direct":
                                                // As in the mail branch, a password that does not
                                                // decrypt is kept as stored.
                                                if (!CryptoHelper.TryDecryptText(
                                                        el.Element(ns + "Password")?.Value ?? string.Empty, out var s))
                                                    s = el.Element(ns + "Password")?.Value ?? string.Empty;

                                                var sapCon = new SapDirectRfcConnection()
                                                {
                                                    UserName = el.Element(ns + "UserName")?.Value ?? string.Empty,
                                                    Password = s,
                                                    MessageServer = el.Element(ns + "MessageServer")?.Value ??
                                                                    string.Empty,
                                                    LogonGroup = el.Element(ns + "LogonGroup")?.Value ?? string.Empty,
                                                    SID = el.Element(ns + "SID")?.Value ?? string.Empty,
                                                    SystemNumber = el.Element(ns + "SystemNumber")?.Value ?? string.Empty,
                                                    AppServer = el.Element(ns + "AppServer")?.Value ?? string.Empty,
                                                };

                                                conn = sapCon;

                                                break;
                                        }

                                        // The client and language settings and the cleanup apply
                                        // to both SAP kinds, so they run once after the switch.
                                        var sapC = conn as SapConnection;
                                        if (sapC != null)
                                        {
                                            sapC.Client = el.Element(ns + "Client")?.Value ?? string.Empty;
                                            sapC.Language = el.Element(ns + "Language")?.Value ?? string.Empty;

                                            // cleanup
                                            el.Element(ns + "AccessType")?.Remove();
                                            el.Element(ns + "Uri")?.Remove();
                                            el.Element(ns + "Authentication")?.Remove();
                                            el.Element(ns + "UserName")?.Remove();
                                            el.Element(ns + "Password")?.Remove();
                                            el.Element(ns + "MessageServer")?.Remove();
                                            el.Element(ns + "LogonGroup")?.Remove();
                                            el.Element(ns + "SID")?.Remove();
                                            el.Element(ns + "SystemNumber")?.Remove();
                                            el.Element(ns + "AppServer")?.Remove();
                                            el.Element(ns + "Client")?.Remove();
                                            el.Element(ns + "Language")?.Remove();
                                        }
                                    }
                                    else if (el.Name.Equals(ns + "SqlServerNativeList"))
                                    {
                                        // For SqlServerNativeList, server, user and catalog are
                                        // copied as stored, while the password goes through the
                                        // decrypt-or-keep rule.
                                        var sqlServer = new SqlServerConnection()
                                        {
                                            Server = el.Element(ns + "Server")?.Value ?? string.Empty,
                                            UserName = el.Element(ns + "UserName")?.Value ?? string.Empty,
                                            Catalog = el.Element(ns + "Catalog")?.Value ?? string.Empty,
                                        };

                                        if (!CryptoHelper.TryDecryptText(el.Element(ns + "Password")?.Value ?? string.Empty,
                                                out var p))
                                            p = el.Element(ns + "Password")?.Value ?? string.Empty;
                                        sqlServer.Password = p;
                                        
                                        conn = sqlServer;
                                        
                                        // cleanup
                                        el.Element(ns + "AccessType")?.Remove();
                                        // The cleanup removes only the children listed here. Any
                                        // other children of the SQL element stay in the XML.
                                        el.Element(ns + "Uri")?.Remove();
                                        el.Element(ns + "Authentication")?.Remove();
                                        el.Element(ns + "UserName")?.Remove();
                                    }
                                    else if (el.Name.Equals(ns + "OracleList"))
                                    {
                                        // For OracleList, a connection string that does not
                                        // decrypt becomes empty, so the new connection then has no
                                        // connection string.
                                        if (!CryptoHelper.TryDecryptText(el.Element(ns + "ConnectionString")?.Value ?? string.Empty,
                                                out var s))
                                            s = string.Empty;

                                        conn = new OracleConnection(s);

                                        // cleanup
                                        el.Element(ns + "ConnectionString")?.Remove();
                                    }
                                    else if (el.Name.Equals(ns + "OdbcList"))
                                    {
                                        // For OdbcList, a connection string that does not decrypt
                                        // is used as stored.
                                        if (!CryptoHelper.TryDecryptText(el.Element(ns + "ConnectionString")?.Value ?? string.Empty,
                                                out var s))
                                            s =  el.Element(ns + "ConnectionString")?.Value ?? string.Empty;

                                        conn = new GenericOdbcConnection(s);
                                        
                                        // cleanup
                                        el.Element(ns + "ConnectionString")?.Remove();
                                    }
                                    else if (el.Name.Equals(ns + "GoogleSpreadsheet"))
                                    {
                                        var conG = new GoogleSpreadsheetConnection();

                                        // For GoogleSpreadsheet, the AccessToken goes through the
                                        // decrypt-or-keep rule and becomes the refresh token;
                                        // FileIdentifier is copied as it is.
                                        if (!CryptoHelper.TryDecryptText(
                                                el.Element(ns + "AccessToken")?.Value ?? string.Empty, out var s))
                                            s = el.Element(ns + "AccessToken")?.Value ?? string.Empty;
                                        conG.RefreshToken = s;

                                        conG.FileIdentifier = el.Element(ns + "FileIdentifier")?.Value ?? string.Empty;

                                        conn = conG;


                                        el.Element(ns + "AccessToken")?.Remove();
                                        el.Element(ns + "FileIdentifier")?.Remove();
                                    }
                                    else if (el.Name.Equals(ns + "JSonList") || el.Name.Equals(ns + "CsvList") ||
                                             el.Name.Equals(ns + "XmlList"))
                                    {
                                        // These lists take their id as an attribute, because their
                                        // settings live in attributes such as Source and
                                        // FileSource.
                                        headerInfoFound = true;
                                        // Enum.Parse is case-sensitive. A missing FileSource
                                        // attribute passes null, which throws and ends the whole
                                        // block through the outer catch.
                                        FileSourceType sourceType =
                                            (FileSourceType)Enum.Parse(typeof(FileSourceType),
                                                el.Attribute("FileSource")?.Value);

                                        switch (sourceType)
                                        {
                                            case FileSourceType.URL:
                                                conn = new UrlResourceConnection();
                                                break;
                                            case FileSourceType.NetworkShareFileDirect:
                                                conn = new NetworkShareFileDirectResourceConnection();
                                                break;
                                            // Source types other than URL and
                                            // NetworkShareFileDirect create no connection. The
                                            // continue below leaves such a list element unchanged,
                                            // without a ConnectionId.
                                            default:
                                                conn = null;
                                                break;
                                        }

                                        if (conn == null)
                                            continue;

                                        var urlCon = conn as UrlResourceConnection;
                                        var netCon = conn as NetworkShareFileDirectResourceConnection;
                                        if (urlCon != null)
                                        {
                                            // The Source attribute must hold an absolute URI here.
                                            // An empty or relative value makes the Uri constructor
                                            // throw, which ends the block.
                                            var uriValue = new Uri(el.Attribute("Source")?.Value ?? string.Empty);
                                            // Host always includes the port, using the scheme's
                                            // default when none was given. For example, an http
                                            // source without a port gives a host ending in ":80",
                                            // and the path and query go to UrlPath.
                                            urlCon.Host = $"{uriValue.Scheme}://{uriValue.Host}:{uriValue.Port}";

                                            el.Add(new XAttribute("UrlPath", uriValue.PathAndQuery)); // ?query=

                                            // New URL connections get fixed request defaults: GET,
                                            // a User-Agent header of "Obdenix" and SkipRows 0.
                                            el.AddEmptyToken("HttpMethod");
                                            el.Element(ns + "HttpMethod").Value = "GET";

                                            var headersEl = new XElement(ns + "Headers");
                                            headersEl.Add(new XElement(ns + "User-Agent", "Obdenix"));
                                            el.Add(headersEl);

                                            el.AddEmptyToken("SkipRows");
                                            el.Element(ns + "SkipRows").Value = "0";

                                            // Source is removed once Host and UrlPath hold its
                                            // parts.
                                            el.Attribute("Source")?.Remove();
                                        }
                                        else if (netCon != null)
                                        {
                                            // Source is split on '§' into path, user and password.
                                            // One part means no credentials; two parts set only
                                            // the user, with an empty password; three parts set
                                            // both.
                                            var tmp = el.Attribute("Source")?.Value?.Split(new[] { '§' });

                                            // check if URI IS BASIC AUTH OR NONE

                                            if (tmp.Length == 2)
                                            {
                                                // Each credential part is decrypted. A part that
                                                // does not decrypt is used as stored.
                                                if (!CryptoHelper.TryDecryptText(tmp[1], out var tx))
                                                    tx = tmp[1];

                                                netCon.UserName = tx;
                                                netCon.Password = string.Empty;
                                            }
                                            else if (tmp.Length == 3)
                                            {
                                                if (!CryptoHelper.TryDecryptText(tmp[1], out var tx))
                                                    tx = tmp[1];
                                                if (!CryptoHelper.TryDecryptText(tmp[2], out var tUser))
                                                    tUser = tmp[2];

                                                netCon.UserName = tx;
                                                netCon.Password = tUser;
                                            }

                                            // Only the path part stays in Source, so the list
                                            // element no longer holds credentials.
                                            el.Attribute("Source").Value = tmp[0];
                                        }
                                    }
                                    else if (el.Name.Equals(ns + "MqttList"))
                                    {
                                        // A MqttList with an id already has an entry in
                                        // connectionsObject. Missing ClientID and CleanSession
                                        // values are copied into that entry from the element.
                                        if (!string.IsNullOrEmpty(connId))
                                        {
                                            var j = connectionsObject.GetValue(connId, StringComparison.InvariantCulture) as
                                                JObject;
                                            // Values already present in the JSON are kept, so
                                            // running this again does not overwrite them.
                                            if (!j.ContainsKey("ClientID"))
                                            {
                                                j.Add("ClientID",
                                                    el.Element(ns + "ClientID")?.Value ?? string.Empty);
                                            }

                                            if (!j.ContainsKey("CleanSession"))
                                            {
                                                // bool.Parse accepts only "True" or "False", in any
                                                // casing. A missing or other value throws and ends
                                                // the block.
                                                j.Add("CleanSession", bool.Parse(el.Element(ns + "CleanSession")?.Value));
                                            }
                                        }
                                    }

                                    if (conn != null)
                                    {
                                        // The id comes from the element's Name text and the
                                        // display name from the element's local name, for example
                                        // "CsvList".
                                        conn.Id = ConnectionManagerHelper.CreateUniqueIdFromString(elementName);
                                        conn.Name =
                                            ConnectionManagerHelper.CreateNameFromString(el.Name.LocalName);

                                        // JObject.Add throws when the id already exists as a
                                        // property, for example when two elements produce the same
                                        // id. The outer catch then logs the message.
                                        var jo = JObject.FromObject(conn);
                                        connectionsObject.Add(conn.Id, jo);

                                        if (headerInfoFound)
                                        {
                                            el.Add(new XAttribute("ConnectionId", conn.Id));
                                            // The element's own xmlns attribute, if it has one, is
                                            // dropped after the id attribute is added.
                                            el.Attribute("xmlns")?.Remove();
                                        }
                                        else
                                        {
                                            el.AddEmptyToken("ConnectionId");
                                            el.Element(ns + "ConnectionId").Value = conn.Id;
                                        }
                                    }
                                }
                            }
                        }

                        // Resources get the same conversion. The id is seeded from the ID
                        // attribute and always written as a ConnectionId attribute.
                        if (r.Element(ns + "Resources") != null)
                        {
                            foreach (var tmp in r.Element(ns + "Resources").Elements())
                            {
                                Connection conn = null;

                                // Resources that already have a ConnectionId attribute are
                                // skipped.
                                if (string.IsNullOrEmpty(tmp.Attribute("ConnectionId")?.Value ?? string.Empty))
                                {
                                    var resName = tmp.Attribute("ID")?.Value ?? string.Empty;
                                    if (tmp.Name.Equals(ns + "UrlResource"))
                                    {
                                        var urlRes = new UrlResourceConnection();
                                        var v = new Uri(tmp.Attribute("Source")?.Value ?? string.Empty);
                                        urlRes.Host = $"{v.Scheme}://{v.Host}";
                                        tmp.Add(new XAttribute("UrlPath", v.PathAndQuery)); // ?query=

                                        tmp.AddEmptyToken("HttpMethod");
                                        tmp.Element(ns + "HttpMethod").Value = "GET";

                                        var headersEl = new XElement(ns + "Headers");
                                        headersEl.Add(new XElement(ns + "User-Agent", "Obdenix"));
                                        tmp.Add(headersEl);

                                        tmp.AddEmptyToken("SkipRows");
                                        tmp.Element(ns + "SkipRows").Value = "0";

                                        tmp.Attribute("Source")?.Remove();
                                        conn = urlRes;
                                    }
                                    else if (tmp.Name.Equals(ns + "NetworkShareFileDirectResource"))
                                    {
                                        var fileRes = new NetworkShareFileDirectResourceConnection();

                                        // The '§' split works as for network share lists: path,
                                        // then user, then password, each decrypted or kept as
                                        // stored.
                                        var sList = tmp.Attribute("Source")?.Value?.Split(new[] { '§' });
                                        if (sList.Length == 2)
                                        {
                                            if (!CryptoHelper.TryDecryptText(sList[1], out var user))
                                                user = sList[1];
                                            fileRes.UserName = user;
                                            fileRes.Password = string.Empty;
                                        }
                                        else if (sList.Length == 3)
                                        {
                                            if (!CryptoHelper.TryDecryptText(sList[1], out var user))
                                                user = sList[1];
                                            if (!CryptoHelper.TryDecryptText(sList[2], out var pass))
                                                pass = sList[2];

                                            fileRes.UserName = user;
                                            fileRes.Password = pass;
                                        }
                                        
                                        tmp.Attribute("Source").Value = sList[0];
                                        conn = fileRes;
                                    }
                                    else if (tmp.Name.Equals(ns + "DropboxResource") ||
                                             tmp.Name.Equals(ns + "GoogleDriveResource") ||
                                             tmp.Name.Equals(ns + "OneDriveResource") ||
                                             tmp.Name.Equals(ns + "SharePointResource"))
                                    {
                                        // The local name selects the cloud connection type. The
                                        // enclosing condition limits it to the four names handled
                                        // here, so the default case is never reached.
                                        string con = tmp.Name.LocalName;
                                        CloudResourceConnection cloudRes;
                                        switch (con)
                                        {
                                            case "DropboxResource":
                                                cloudRes = new DropboxResourceConnection();
                                                break;
                                            case "GoogleDriveResource":
                                                cloudRes = new GoogleDriveResourceConnection();
                                                break;
                                            case "OneDriveResource":
                                                cloudRes = new OneDriveResourceConnection();
                                                break;
                                            case "SharePointResource":
                                                cloudRes = new SharePointResourceConnection();
                                                break;
                                            default:
                                                cloudRes = null;
                                                break;
                                        }

                                        // The Token attribute moves to the connection unchanged,
                                        // with no decryption, and is then removed from the
                                        // element.
                                        var refrToken = (tmp.Attribute("Token")?.Value ?? string.Empty);
                                        cloudRes.Token = refrToken;
                                        tmp.Attribute("Token")?.Remove();
                                        conn = cloudRes;
                                    }

                                    if (conn != null)
                                    {
                                        conn.Id = ConnectionManagerHelper.CreateUniqueIdFromString(resName);
                                        conn.Name = ConnectionManagerHelper.CreateNameFromString(tmp.Name.LocalName);
                                        JObject jo = JObject.FromObject(conn);
                                        connectionsObject.Add(conn.Id, jo);
                                        tmp.Add(new XAttribute("ConnectionId", conn.Id));
                                    }
                                }
                            }
                        }

                        // The text is replaced only after the whole Data and Resources pass has
                        // finished without an exception.
                        xml = r.ToString();

                    }
                }
                catch
                {
                    // The package still loads with the text from the earlier steps, but lists
                    // whose conversion did not complete have no connection.
                    Log.Critical($"There was a problem with parsing credentials from an older pbmx version.\r\nPlease try opening the file in a older Designer Version or contact the Obdenix support.");
                }
            }

            // Each remaining gate runs one or more steps in the order written, not in version
            // order, and each step receives the previous step's result.
            if (version == null || version < new ProductVersion(2, 10, 0, 0, 0))
            {
                // Push Permission Update
                xml = SplitPushPermissionInReadWrite(xml);
            }

            if (version == null || version < new ProductVersion(2, 12, 0, 0, 0))
            {
                // Removes the last argument from filterColumnsByDateTime calls in scripts.
                xml = UpdateIgnoreTime(xml);
            }

            if (version == null || version < new ProductVersion(2, 13, 0, 0, 0))
            {
                // Wraps each UserAgent element in a Browser element with the certificate and
                // cross-platform flags set to False.
                xml = TransferUserAgentToBrowser(xml);
            }

            if (version == null || version < new ProductVersion(2, 15, 0, 519, 0))
            {
                // Copies a table grid's body background to Background when DynamicHeight is False.
                xml = UpdateTableGridBodyBackgroundColorProperty(xml);
            }

            // This 2.15.2.1.331 gate comes before the 2.15.0.0.24 and 2.15.0.0.105 gates, so a
            // package below all three gets the Excel update before the feed and webpage updates.
            if (version == null || version < new ProductVersion(2, 15, 2, 1, 331))
            {
                // Relies on the ConnectionId children added by the 2.8 block in the same call. For
                // packages below 2.8, ExcelList elements reach this step already linked.
                xml = UpdateExcelDataSource(xml, connectionsObject);
            }

            // Moves FeedList endpoints and authentication into new URL connections in
            // connectionsObject.
            if (version == null || version < new ProductVersion(2, 15, 0, 0, 24))
            {
                xml = UpdateFeedDataSources(xml, connectionsObject);
            }

            // Applies the same conversion to WebpageList elements.
            if (version == null || version < new ProductVersion(2, 15, 0, 0, 105))
            {
                xml = UpdateWebpageDataSources(xml, connectionsObject);
            }

            if (version == null || version < new ProductVersion(2, 16, 0, 0, 0))
            {
                // Moves PLC settings of S7List elements into S7 connections and flattens struct
                // primitives.
                xml = SiemensS7Update(xml, connectionsObject);
            }

            if (version == null || version < new ProductVersion(2, 16, 0, 0, 78))
            {
                // Both steps reparse the text separately. The gauge font change runs first, and
                // the table grid line split works on its result.
                xml = UpdateGaugeValueFont(xml);
                xml = ChangeTableGridLines(xml);
            }

            if (version == null || version < new ProductVersion(2, 18, 0, 0, 0))
            {
                // Converts edge device lists into mapping objects and sets a default edge type.
                xml = AddObdenixEdgeAdc(xml);
            }

            if (version == null || version < new ProductVersion(3, 3, 0, 0, 0))
            {
                // Sets QR code colors and adds read and write permissions to file resources.
                xml = SetQRCodeBlackAndWhite(xml);
                xml = AddPermissionnsToResources(xml);
            }

            if (version == null || version < new ProductVersion(3, 4, 0, 0, 0))
            {
                // Replaces cookie container calls in scripts with nil.
                xml = RemoveCookieContainer(xml);
            }

            if (version == null || version < new ProductVersion(3, 5, 0, 57, 0))
            {
                // Adds a left padding of 5 to combo boxes that have none.
                xml = SetDropDownPaddingLeft(xml);
            }

            if (version == null || version < new ProductVersion(3, 7, 0, 0, 0))
            {
                // Adds IsEnabled to MQTT and OPC UA lists that have none.
                xml = SetMqttOpcUAEnabled(xml);
            }

            if (version == null || version < new ProductVersion(3, 8, 0, 0, 40))
            {
                // Adds a default ReloadState to CSV lists that have a reload interval.
                xml = AddReloadState(xml);
            }

            if (version == null || version < new ProductVersion(3, 9, 1, 0, 27))
            {
                // Wraps Power BI report settings, then maps the IconPosition value None to Left.
                xml = UpdatePowerBiReportSettings(xml);
                xml = UpdateButtonIconPosition(xml);
            }

            // UpdateReloadState must run before UpdateReloadFlows. It reads
            // TriggerReloadFlowOnDataChange on QueryList elements, and UpdateReloadFlows removes
            // that element.
            if (version == null || version < new ProductVersion(3, 10, 0, 1, 71))
            {
                xml = UpdateReloadState(xml);
                xml = UpdateReloadFlows(xml);
            }

            // Shares the 3.10.0.1.71 gate with the block above and runs after the reload flow
            // conversion.
            if (version == null || version < new ProductVersion(3, 10, 0, 1, 71))
            {
                xml = UpdateTableBinding(xml);
            }

            if (version == null || version < new ProductVersion(3, 11, 0, 0, 1))
            {
                // Replaces IsGradient on gauges with a gradient setting attribute.
                xml = UpdateGaugeGradients(xml);
            }

            if (version == null || version < new ProductVersion(3, 12, 0, 2, 15))
            {
                // Renames controls not flagged as new to their Old variants, then makes PDF
                // viewers interactive.
                xml = UpdateOldCheckboxRadioButtonAndToggleToSupportOldControls(xml);
                xml = SetPdfViewerToInteractive(xml);
            }

            if (version == null || version < new ProductVersion(4, 0, 0, 0, 2))
            {
                // Converts conditional formatting right values inside item templates to the
                // index-based format.
                xml = MakeConditionalFormattingRightValueOutOfTemplateBindingPossible(xml);
            }

            // Adding xml:space="preserve" to constraints first means the constraint copies made by
            // the list update below carry that attribute too.
            if (version == null || version < new ProductVersion(4, 2, 0, 0, 0))
            {
                xml = AddPreserveSpacesToConstraintsToMaintainSpaceValues(xml);
                xml = UpdateScreenReloadState(xml);
            }

            if (version == null || version < new ProductVersion(4, 2, 0, 0, 10))
            {
                // Converts String, Number and Boolean values in list objects to their Obdenix
                // forms, each with a copy of its column constraint.
                xml = UpdateListVariableRowDataConstraints(xml);
            }
            
            if (version == null || version < new ProductVersion(4, 3, 0, 0, 1))
            {
                // Reworks button icon positions and adds a default Align.
                xml = UpdateButtonIconPositionAndPaddings(xml);
            }
            
            if (version == null || version < new ProductVersion(4, 3, 0, 1, 0))
            {
                // Gives date and time pickers an IconColor taken from their Background.
                xml = AddMissingPickerIconColor(xml);
            }
            
            if (version == null || version < new ProductVersion(4, 4, 0, 0, 0))
            {
                // Adds FullPower="False" to web view and web widget controls that have none.
                xml = DisablePerformanceModeForLegacyBrowserControls(xml);
            }

            // The returned string still has to be deserialized by the caller, and the same
            // connectionsObject is passed on to AfterDeserializingObdenix.
            return xml;
        }

        /// <summary>
        /// Runs after the upgraded text has been deserialized. It logs warnings for MQTT and OPC UA
        /// lists that could not be converted, fills the model's connection collection from
        /// connectionsObject and adjusts flags in the model; it returns the same object it
        /// received.
        /// </summary>
        public static ObdenixDef AfterDeserializingObdenix(
            ObdenixDef obdeNix, JObject connectionsObject, ProductVersion version)
        {
            // Mqtt data elements had to be replaced between 2.6 and 2.7.
            // This log message informs that the live data of mqtt elements
            //  may be lost and thus has to be reworked.
            // It was not possible to ensure backwards compatibility
            //  but this is documented in the release notes.
            if (version == null || version < new ProductVersion(2, 7, 0, 0, 0))
            {
                // Only the exact MqttListElement type triggers the warning. The element itself is
                // not changed.
                if (obdeNix.Data.Elements.Any(e => e.GetType().Equals(typeof(MqttListElement))))
                {
                    Log.Warning("We reworked our Mqtt datasource. Sadly it was not possible to fully ensure" +
                                      " backwards compatibility. Please open this visualization in the Obdenix Designer" +
                                      " and check your mqtt datasource, to run it on version 2.7.0.0 or higher.");
                }
            }

            if (version == null || version < new ProductVersion(2, 11, 0, 0, 0))
            {
                // As above, the OPC UA check only logs. The OpcUaListElement data is left as it
                // was deserialized.
                if (obdeNix.Data.Elements.Any(e => e.GetType().Equals(typeof(OpcUaListElement))))
                {
                    Log.Warning("We reworked our OPC UA datasource. Sadly it was not possible to fully ensure" +
                                      " backwards compatibility. Please open this visualization in the Obdenix Designer" +
                                      " and check all your OPC UA datasources, to run it on version 2.11.0.0 or higher.");
                }
            }

            // The remaining steps need the model, so they all run inside this null check.
            if (obdeNix != null)
            {
                if (version == null || version < new ProductVersion(2, 13, 3, 1, 444))
                {
                    // Sets each list element's load-time refresh flag by its type. This runs
                    // before the connections are attached.
                    UpdateRefreshTriggerFlag(ref obdeNix);
                }

                // The collection is rebuilt from the JSON text that the earlier steps filled.
                // Every connection added or replaced during the XML upgrade is therefore present
                // here.
                obdeNix.ConnectionCollection = JsonHelper.DeserializeConnections(connectionsObject.ToString());

                if (version == null || version < new ProductVersion(2, 13, 3, 1, 445))
                {
                    // Runs over the freshly built collection, so both converted and existing MQTT
                    // connections are checked.
                    foreach (var item in obdeNix.ConnectionCollection)
                    {
                        var m = item as MqttConnection;
                        if (m != null)
                        {
                            // Any MQTT connection with a non-empty certificate thumbprint gets TLS
                            // turned on. Connections without one keep their UseTls value.
                            if (!string.IsNullOrEmpty(m.CertificateThumbprint))
                            {
                                m.UseTls = true;
                            }
                        }
                    }
                }

                if (version == null || version < new ProductVersion(3, 11, 0, 0, 7))
                {
                    // Rewrites old reload flow calls in scripts. It runs last, because the update
                    // needs every data element already deserialized.
                    UpdateReloadFlowExecutionInScript(ref obdeNix);
                }
            }

            // The same instance is returned, or null when null was passed in.
            return obdeNix;
        }

        /// <summary>
        /// Used by the up-to-2.7 block on text that holds JSON-like S7 settings. The method returns
        /// the input unchanged unless both markers are present.
        /// </summary>
        private static string ReplaceSamplingInterval(string originalXml)
        {
            // Both checks scan the whole document, so the rewrite below applies to every matching
            // value, not only to S7 entries.
            if (originalXml.Contains("S7ListElementInfo") && originalXml.Contains("SamplingInterval"))
            {
                string ogXml = originalXml;
                // Matches only an all-digit value directly between "SamplingInterval": " and the
                // closing quote. Values with a sign, a decimal point or other spacing are not
                // converted, but their key is still renamed.
                Regex pattern = new Regex("(?<=\"SamplingInterval\": \")([0-9]+)(?=\")");

                // Each match is divided by 1000 and written with invariant formatting. For
                // example, "2500" becomes "2.5" and "1000" becomes "1".
                ogXml = pattern.Replace(ogXml, m => (double.Parse(m.Value, CultureInfo.InvariantCulture) / 1000d).ToString(CultureInfo.InvariantCulture));

                // The key is renamed after the values are converted, because the value pattern
                // looks for the old key name.
                return ogXml.Replace("\"SamplingInterval\"", "\"ReloadInterval\"");
            }
            return originalXml;
        }

        /// <summary>
        /// Returns the matched comments in order and replaces each one in the script with the same
        /// marker text. The caller must later pass the result to RevertComments with the script
        /// that ReplaceScreen produced.
        /// </summary>
        private static MatchCollection SaveComments(ref string script)
        {
            // A comment runs from "--" to the end of its line, because '.' does not match a
            // newline. Each line therefore contributes at most one match.
            MatchCollection comments = Regex.Matches(script, @"(--)(.*)");
            // Every comment is replaced by the same marker. Their order is the only thing that
            // ties each marker to its comment.
            script = Regex.Replace(script, "(--)(.*)", "&Comment&3278287&");
            return comments;
        }
        /// <summary>
        /// Puts comments back in the order they were saved, one marker at a time.
        /// </summary>
        private static string RevertComments(string script, MatchCollection comments)
        {
            var rx = new Regex("&Comment&3278287&");
            foreach (Match comment in comments)
            {
                // The count of 1 replaces only the first remaining marker. So the n-th saved
                // comment goes to the n-th marker, matching the order of SaveComments.
                script = rx.Replace(script, comment.Value, 1);
            }
            return script;
        }

        /// <summary>
        /// Public and also called as a version step. It changes only UserAgent elements written on
        /// a single line.
        /// </summary>
        public static string TransferUserAgentToBrowser(string xml)
        {
            // Each UserAgent element is wrapped in Browser with both flags set to False. For
            // example, <UserAgent>X</UserAgent> becomes
            // <Browser><UserAgent>X</UserAgent><AllowAllCertificates>False</AllowAllCertificates><AllowCrossPlatformUsage>False</AllowCrossPlatformUsage></Browser>.
            return Regex.Replace(xml, @"<UserAgent>(.*?)</UserAgent>", "<Browser><UserAgent>$1</UserAgent><AllowAllCertificates>False</AllowAllCertificates><AllowCrossPlatformUsage>False</AllowCrossPlatformUsage></Browser>");
        }
        
        /// <summary>
        /// For each S7List without a ConnectionId element, it builds an S7Connection from the Plc
        /// child, registers it in connectionsObject and links the list by id. Struct primitives are
        /// moved into the list's Primitives.
        /// </summary>
        public static string SiemensS7Update(string xml, JObject connectionsObject)
        {
            using (TextReader ts = new StringReader(xml))
            {
                var r = XElement.Load(ts);
                var ns = r.GetDefaultNamespace();

                // A document without Data is reserialized unchanged.
                if (r.Element(ns + "Data") != null)
                {
                    foreach (var el in r.Element(ns + "Data").Elements())
                    {
                        // A new S7Connection object is created for every Data child, but it is
                        // registered only for S7List elements.
                        var s7 = new S7Connection();
                        var elementName = el.Element(ns + "Name")?.Value ?? string.Empty;

                        // A missing ConnectionId element gives null here. An element that exists
                        // with empty text counts as already linked and is skipped.
                        if (el.Element(ns + "ConnectionId")?.Value == null)
                        {
                            if (el.Name.Equals(ns + "S7List"))
                            {

                                // PLC -> S7 Connection
                                var plc = el.Element(ns + "Plc");
                                // Ip defaults to an empty string. Rack and Slot default to "0"
                                // when the Plc element or the value is missing.
                                s7.Ip = plc?.Element(ns + "Ip")?.Value ?? string.Empty;
                                s7.Rack = short.Parse(plc?.Element(ns + "Rack")?.Value ?? "0");
                                s7.Slot = short.Parse(plc?.Element(ns + "Slot")?.Value ?? "0");
                                // The Plc element is removed once its values are in the
                                // connection.
                                plc?.Remove();

                                var prim = el.Element(ns + "Primitives");
                                // A Primitives element is created only when Structs exist and
                                // Primitives is missing, so struct contents always have a place to
                                // go.
                                if (prim == null && el.Element(ns + "Structs") != null)
                                {
                                    prim = new XElement(ns + "Primitives");
                                    el.Add(prim);
                                }

                                // Structs will be converted into Primitives:
                                var structs = el.Element(ns + "Structs");

                                if (structs != null)
                                {
                                    // Every struct's Primitives children are collected into the
                                    // list's Primitives, so the struct nesting is lost.
                                    foreach (var stEl in structs.Elements())
                                    {
                                        var structPrims = stEl?.Element(ns + "Primitives")?.Elements();
                                        if (structPrims != null)
                                            foreach (var p in structPrims)
                                            {
                                                // XElement.Add copies an element that already has a
                                                // parent. The struct's original primitives are
                                                // dropped together with Structs below.
                                                prim.Add(p);
                                            }
                                    }

                                    // Structs is removed after all copies have been made.
                                    structs.Remove();
                                }

                                if (s7 != null)
                                {
                                    // The id comes from the list's Name text and the name from the
                                    // local name "S7List". JObject.Add throws when the id already
                                    // exists.
                                    s7.Id = ConnectionManagerHelper.CreateUniqueIdFromString(
                                        elementName);
                                    s7.Name = ConnectionManagerHelper.CreateNameFromString(el.Name.LocalName);
                                    var jo = JObject.FromObject(s7);
                                    connectionsObject.Add(s7.Id, jo);

                                    // S7 connection id to tag
                                    el.AddEmptyToken("ConnectionId");
                                    el.Element(ns + "ConnectionId").Value = s7.Id;
                                }
                            }
                        }
                    }
                }

                // The whole document is always reserialized, even when nothing changed.
                return r.ToString();
            }
        }

        /// <summary>
        /// Public and also called as a version step. It looks only at direct children of the first
        /// element inside each Screen's View.
        /// </summary>
        public static string UpdateTableGridBodyBackgroundColorProperty(string xml)
        {
            using (TextReader ts = new StringReader(xml))
            {
                var r = XElement.Load(ts);
                var ns = r.GetDefaultNamespace();

                // Only Screen elements that are direct children of the root, in the default
                // namespace, are visited.
                foreach (var el in r.Elements(ns + "Screen"))
                {
                    var views = el.Element(ns + "View").Elements();
                    // Controls nested deeper than this first level, for example inside templates,
                    // are not visited.
                    var children = views.First().Elements();

                    foreach (var controlEl in children)
                    {
                        // Compares only the local name, so ObdenixTableGrid matches in any
                        // namespace.
                        if (controlEl.Name?.LocalName == "ObdenixTableGrid")
                        {
                            var dynamicHeight = controlEl.Attribute("DynamicHeight");
                            if (dynamicHeight != null)
                            {
                                // Only grids with DynamicHeight exactly "False" get the background
                                // copied. DynamicHeight is removed from every grid that has it,
                                // whatever its value.
                                if (dynamicHeight.Value.Equals("False"))
                                {
                                    var bodyBackgroundAttribute = controlEl.Attribute("BodyBackground");
                                    if (bodyBackgroundAttribute != null)
                                    {
                                        var bodyBackgroundColor = bodyBackgroundAttribute.Value;
                                        if (!string.IsNullOrEmpty(bodyBackgroundColor))
                                        {
                                            // ColorConverter accepts color names and hex forms.
                                            // Text it cannot read throws, and nothing here catches
                                            // that.
                                            var bodyColor = (Color)ColorConverter.ConvertFromString(bodyBackgroundColor);

                                            // only take over a body background color that is not transparent
                                            if (bodyColor.A != 0)
                                            {
                                                // A fully transparent body color is not copied. For
                                                // example, "#00FFFFFF" leaves Background as it was,
                                                // while "#FF336699" replaces it.
                                                controlEl.SetAttributeValue("Background", bodyBackgroundColor);
                                            }
                                        }
                                    }
                                }
                                
                                // Removed after the copy, so the grid no longer has a
                                // DynamicHeight value.
                                dynamicHeight?.Remove();
                            }
                        }
                    }
                }

                return r.ToString();
            }
        }

        /// <summary>
        /// Update and convert all ExcelList data sources in xml. Factory method ExcelConnection.CreateFromFileSource() is not suitable here due to Converting between Credential types.
        /// </summary>
        /// <param name="xml">xml as string</param>
        /// <param name="connectionsObject">Json Object of Connections</param>
        /// <returns>new string representation of visualization</returns>
        public static string UpdateExcelDataSource(string xml, JObject connectionsObject)
        {
            // Each ExcelList that has a ConnectionId element is turned into a file-sourced list. A
            // cloud or network share connection replaces its JSON entry under the same id, and a
            // plain Excel connection is removed.
            using (TextReader ts = new StringReader(xml))
            {
                var r = XElement.Load(ts);
                var ns = r.GetDefaultNamespace();

                var data = r.Element(ns + "Data");
                if (data != null)
                {
                    // The typed collection is used for reading only. Every change is made directly
                    // in connectionsObject, under the same ids.
                    var connectionCollection = JsonHelper.DeserializeConnections(connectionsObject.ToString());
                    foreach (var dataEl in data.Elements())
                    {
                        var connId = dataEl.Element(ns + "ConnectionId")?.Value;

                        // Only lists with a ConnectionId element are handled. In packages below
                        // 2.8, the 2.8 block added those earlier in the same call.
                        if (connId != null)
                        {
                            if (dataEl.Name.Equals(ns + "ExcelList"))
                            {
                                // local
                                var conn = connectionCollection[connId] as ExcelConnection;
                                // The type stays Unknown for any connection that none of the cases
                                // below handles, and then Source and FileSource are not written.
                                FileSourceType sourceType = FileSourceType.Unknown;
                                // Each case requires the exact runtime type. Subclasses of the two
                                // credential types fall to the default case, which also handles
                                // only the exact ExcelConnection type.
                                switch (conn)
                                {
                                    // SharePoint and OneDrive token connections become cloud
                                    // resource connections that keep the same id, name and refresh
                                    // token. Any other source type keeps its JSON entry and gets
                                    // only the ConnectionId attribute.
                                    case ExcelTokenConnection tc
                                        when conn.GetType().Equals(typeof(ExcelTokenConnection)):
                                    {
                                        // uses resource excel file over cloud resource
                                        switch (tc.FileSourceType)
                                        {
                                            case FileSourceType.SharePoint: // 2
                                            {
                                                sourceType = FileSourceType.SharePoint;
                                                // refresh token will fail if not reconnected by the user. 
                                                SharePointResourceConnection spCon =
                                                    new SharePointResourceConnection
                                                        { Token = tc.RefreshToken, Name = conn.Name, Id = conn.Id };

                                                var j = JObject.FromObject(spCon);
                                                // JObject.Add throws when the key exists, so the old
                                                // entry is removed before the new one is added under
                                                // the same id.
                                                if (connectionsObject.ContainsKey(conn.Id))
                                                {
                                                    connectionsObject.Remove(conn.Id);
                                                }
                                                connectionsObject.Add(conn.Id, j);
                                                break;
                                            }
                                            case FileSourceType.OneDrive: // 1
                                            {
                                                sourceType = FileSourceType.OneDrive;
                                                OneDriveResourceConnection oneDriveResourceConnection =
                                                    new OneDriveResourceConnection
                                                        { Token = tc.RefreshToken, Name = conn.Name, Id = conn.Id };

                                                var j = JObject.FromObject(oneDriveResourceConnection);
                                                if (connectionsObject.ContainsKey(conn.Id))
                                                {
                                                    connectionsObject.Remove(conn.Id);
                                                }
                                                connectionsObject.Add(conn.Id, j);

                                                break;
                                            }
                                        }

                                        // The id moves to an attribute. The ConnectionId child
                                        // element is removed further down for every ExcelList
                                        // handled here.
                                        dataEl.SetAttributeValue("ConnectionId", conn.Id);
                                        break;
                                    }
                                    // The username and password connection becomes a network share
                                    // connection. The credentials are copied from the typed object
                                    // as it was deserialized.
                                    case ExcelUsernamePasswordConnection excelConn when conn.GetType().Equals(typeof(ExcelUsernamePasswordConnection)):
                                    {
                                        sourceType = FileSourceType.NetworkShareFileDirect; // 7
                                        NetworkShareFileDirectResourceConnection cn = new NetworkShareFileDirectResourceConnection()
                                        {
                                            UserName = excelConn.Username,
                                            Password = excelConn.Password,
                                            Name = conn.Name,
                                            Id = conn.Id
                                        };

                                        var j = JObject.FromObject(cn);
                                        if (connectionsObject.ContainsKey(conn.Id))
                                        {
                                            connectionsObject.Remove(conn.Id);
                                        }
                                        connectionsObject.Add(conn.Id, j);

                                        dataEl.SetAttributeValue("ConnectionId", conn.Id);
                                        break;
                                    }
                                    // The plain ExcelConnection is marked as a File source and its
                                    // JSON entry is removed. No ConnectionId attribute is added in
                                    // this case.
                                    default:
                                    {
                                        if (conn != null && conn.GetType().Equals(typeof(ExcelConnection)))
                                        {
                                            sourceType = FileSourceType.File; // We dont support selecting local excel files -> should be set to Unknown
                                            // The removal is guarded, because the id may not exist
                                            // as a key in the JSON.
                                            if (connectionsObject.ContainsKey(conn.Id))
                                            {
                                                connectionsObject.Remove(conn.Id);
                                            }
                                        }

                                        break;
                                    }
                                }

                                // When a type was chosen, Source holds the connection's
                                // FileIdentifier and FileSource holds the enum name, for example
                                // "SharePoint".
                                if (sourceType != FileSourceType.Unknown)
                                {
                                    dataEl.SetAttributeValue("Source", conn.FileIdentifier);
                                    dataEl.SetAttributeValue("FileSource", sourceType.ToString());
                                }


                                // The ConnectionId child element is always removed at this point.
                                // Only the token and network share cases have written the
                                // attribute form above.
                                dataEl.Element(ns + "ConnectionId").Remove();

                                // in the studio this is set to 0 or should be...this does not exist in a file where connection id does exists...skipped
                                if (dataEl.Element(ns + "MaxItems") != null)
                                {
                                    // MaxItems is reset to "0" only where the element exists. No
                                    // MaxItems element is added.
                                    dataEl.Element(ns + "MaxItems").Value = "0";
                                }
                            }
                        }
                    }
                }

                return r.ToString();
            }
        }

        /// <summary>
        /// Update and convert all FeedList data sources in xml. Factory method CreateTypedWebauth() is not suitable here due to Converting between Credential types.
        /// </summary>
        /// <param name="xml">xml as string</param>
        /// <param name="connectionsObject">Json Object of Connections</param>
        /// <returns>new string representation of visualization</returns>
        public static string UpdateFeedDataSources(string xml, JObject connectionsObject)
        {
            // Each FeedList without a ConnectionId element gets a URL connection built from its
            // Uri attribute and its Authentication element. The list is linked by id and keeps its
            // original Uri.
            using (TextReader ts = new StringReader(xml))
            {
                var r = XElement.Load(ts);
                var ns = r.GetDefaultNamespace();

                var data = r.Element(ns + "Data");
                if (data != null)
                {
                    JsonHelper.DeserializeConnections(connectionsObject.ToString());

                    foreach (var dataEl in data.Elements())
                    {
                        var connId = dataEl.Element(ns + "ConnectionId")?.Value;
                        // Only lists that have no ConnectionId element are converted, so running
                        // the step again skips lists it has already converted.
                        if (connId == null)
                        {
                            if (dataEl.Name.Equals(ns + "FeedList"))
                            {
                                // The Uri attribute is read and then removed. It returns below as
                                // a Uri child element, next to the new ConnectionId.
                                var hostUri = dataEl.Attribute("Uri")?.Value;
                                dataEl.Attribute("Uri")?.Remove();
                                // Here the id seed is the Name attribute, unlike the 2.8 block,
                                // which reads a Name child element.
                                var elementName = dataEl.Attribute("Name")?.Value;

                                var authEl = dataEl.Element(ns + "Authentication");

                                // A value wrapped in "#{" and "}#" is used whole as the host. Any
                                // other value is reduced to the first item returned by
                                // UriSchemeHelper.SplitIntoPathAndName.
                                var host = hostUri != null && (hostUri.StartsWith("#{", StringComparison.InvariantCulture) && hostUri.EndsWith("}#", StringComparison.InvariantCulture)) ?
                                    hostUri : UriSchemeHelper.SplitIntoPathAndName(hostUri).Item1;
                                UrlResourceConnection conn = new UrlResourceConnection
                                {
                                    Id = ConnectionManagerHelper.CreateUniqueIdFromString(elementName),
                                    Name = ConnectionManagerHelper.CreateNameFromString(dataEl.Name.LocalName),
                                    Host = host
                                };

                                WebAuth authenticationAsConnection = null;
                                string jsonWebauthTypeName = null;
                                Authentication authType = Authentication.None;
                                
                                if (authEl != null)
                                {
                                    // The type text is parsed case-insensitively, so "bearer"
                                    // works too. Text that does not parse leaves authType as None,
                                    // and the Authentication element stays in the XML.
                                    if (Enum.TryParse(authEl.Element(ns + "AuthenticationType")?.Value, true,
                                            out authType))
                                    {
                                        switch (authType)
                                        {
                                            case Authentication.Bearer:
                                            {
                                                // Bearer and Basic copy only Parameter and Scheme.
                                                authenticationAsConnection = new WebAuthBearer
                                                {
                                                    AuthenticationType = Authentication.Bearer, // ignore AuthenticationType
                                                    Parameter = authEl.Element(ns + "Parameter")?.Value,
                                                    Scheme = authEl.Element(ns + "Scheme")?.Value
                                                };
                                                jsonWebauthTypeName = "WebAuthBearerInfo";
                                            }
                                                break;
                                            case Authentication.Basic:
                                            {
                                                authenticationAsConnection = new WebAuthBasic
                                                {
                                                    AuthenticationType = Authentication.Basic, // ignore AuthenticationType
                                                    Parameter = authEl.Element(ns + "Parameter")?.Value,
                                                    Scheme = authEl.Element(ns + "Scheme")?.Value
                                                };
                                                jsonWebauthTypeName = "WebAuthBasicInfo";
                                            }
                                                break;
                                            case Authentication.OAuth:
                                            {
                                                // The OAuth server fields stored flat in the old
                                                // element are collected into OAuthServerInformation.
                                                var oAuth = new WebAuthOAuth()
                                                {
                                                    AuthenticationType = Authentication.OAuth, // ignore AuthenticationType
                                                    Parameter = authEl.Element(ns + "Parameter")?.Value,
                                                    Scheme = authEl.Element(ns + "Scheme")?.Value,

                                                    // old services have all fields up here, Webauth needs a ServerInformation...
                                                    RefreshToken = authEl.Element(ns + "RefreshToken")?.Value,
                                                    ServerInformation = new OAuthServerInformation()
                                                    {
                                                        AccessTokenUriString =
                                                            authEl.Element(ns + "AccessTokenUri")?.Value,
                                                        Scope = authEl.Element(ns + "Scope")?.Value,
                                                        ClientId = authEl.Element(ns + "ClientId")?.Value,
                                                        ClientSecret = authEl.Element(ns + "ClientSecret")?.Value,
                                                        AccessType = authEl.Element(ns + "AccessType")?.Value,
                                                    }
                                                };
                                                // GrantType is set only when it parses as an
                                                // integer. Otherwise the default from
                                                // OAuthServerInformation is kept.
                                                if (int.TryParse(authEl.Element(ns + "GrantType")?.Value, out int grant))
                                                    oAuth.ServerInformation.GrantType = grant;
                                                authenticationAsConnection = oAuth;
                                                jsonWebauthTypeName = "WebAuthBasicInfo";
                                            }
                                                break;
                                        }

                                        // Once the type has parsed, the old Authentication element
                                        // is removed, even when the type was not one of the three
                                        // cases above.
                                        dataEl.Element(ns + "Authentication").Remove();
                                    }
                                }

                                // A null authentication is stored as null, for example when the
                                // list had no Authentication element.
                                conn.Authentication = authenticationAsConnection;

                                // since we need to store an "expired" token here to display, the usual jobject does not get recognized as webauth in backend.
                                var jo = JObject.FromObject(conn);
                                // The type name goes into the serialized Authentication object,
                                // for example WebAuthBearerInfo for Bearer.
                                jo.Value<JObject>("Authentication")?.Add("WebAuthTypeName", jsonWebauthTypeName);

                                // For OAuth, Expires and ExpiresIn are replaced by the raw texts
                                // stored in the XML, so the stored expiry survives instead of the
                                // values the new object would serialize.
                                if (authEl != null && authType == Authentication.OAuth)
                                {
                                    // For OAuth take over the original "Expires" and "ExpiresIn" values
                                    jo.Value<JObject>("Authentication")?.Remove("Expires");
                                    jo.Value<JObject>("Authentication")?.Remove("ExpiresIn");

                                    jo.Value<JObject>("Authentication")
                                        ?.Add("Expires", authEl.Element(ns + "Expires")?.Value);
                                    jo.Value<JObject>("Authentication")
                                        ?.Add("ExpiresIn", authEl.Element(ns + "ExpiresIn")?.Value);
                                }

                                // JObject.Add throws when two lists produce the same id, and
                                // nothing in this method catches that.
                                connectionsObject.Add(conn.Id, jo);

                                // The new ConnectionId and Uri children are added at the end of
                                // the list element.
                                dataEl.Add(new XElement("ConnectionId", conn.Id));
                                dataEl.Add(new XElement("Uri", hostUri));
                            }
                        }
                    }
                }

                return r.ToString();
            }
        }

        /// <summary>
        /// Update and convert all WebpageList data sources in xml. Factory method CreateTypedWebauth() is not suitable here due to Converting between Credential types.
        /// </summary>
        /// <param name="xml">xml as string</param>
        /// <param name="connectionsObject">Json Object of Connections</param>
        /// <returns>new string representation of visualization</returns>
        public static string UpdateWebpageDataSources(string xml, JObject connectionsObject)
        {
            // Does the same as UpdateFeedDataSources, applied to WebpageList elements: each one
            // without a ConnectionId element gets a URL connection with the converted
            // authentication.
            using (TextReader ts = new StringReader(xml))
            {
                var r = XElement.Load(ts);
                var ns = r.GetDefaultNamespace();

                var data = r.Element(ns + "Data");
                if (data != null)
                {
                    JsonHelper.DeserializeConnections(connectionsObject.ToString());

                    foreach (var dataEl in data.Elements())
                    {
                        var connId = dataEl.Element(ns + "ConnectionId")?.Value;
                        // Lists that already have a ConnectionId element are skipped, so running
                        // the step again has no effect on them.
                        if (connId == null)
                        {
                            if (dataEl.Name.Equals(ns + "WebpageList"))
                            {
                                // The Uri attribute is removed here and returns below as a Uri
                                // child element.
                                var hostUri = dataEl.Attribute("Uri")?.Value;
                                dataEl.Attribute("Uri")?.Remove();
                                var elementName = dataEl.Attribute("Name")?.Value;

                                var authEl = dataEl.Element(ns + "Authentication");

                                // A "#{...}#" value is kept whole as the host. Any other value
                                // goes through UriSchemeHelper.SplitIntoPathAndName.
                                var host = hostUri != null && (hostUri.StartsWith("#{", StringComparison.InvariantCulture) && hostUri.EndsWith("}#", StringComparison.InvariantCulture)) ?
                                    hostUri : UriSchemeHelper.SplitIntoPathAndName(hostUri).Item1;
                                UrlResourceConnection conn = new UrlResourceConnection
                                {
                                    Id = ConnectionManagerHelper.CreateUniqueIdFromString(elementName),
                                    Name = ConnectionManagerHelper.CreateNameFromString(dataEl.Name.LocalName),
                                    Host = host
                                };

                                WebAuth authenticationAsConnection = null;
                                string jsonWebauthTypeName = null;
                                Authentication authType = Authentication.None;
                                
                                if (authEl != null)
                                {
                                    // Parsed case-insensitively. Text that does not parse keeps
                                    // authType None and leaves the Authentication element in
                                    // place.
                                    if (Enum.TryParse(authEl.Element(ns + "AuthenticationType")?.Value, true,
                                            out authType))
                                    {
                                        switch (authType)
                                        {
                                            case Authentication.Bearer:
                                            {
                                                authenticationAsConnection = new WebAuthBearer
                                                {
                                                    AuthenticationType = Authentication.Bearer, // ignore AuthenticationType
                                                    Parameter = authEl.Element(ns + "Parameter")?.Value,
                                                    Scheme = authEl.Element(ns + "Scheme")?.Value
                                                };
                                                jsonWebauthTypeName = "WebAuthBearerInfo";
                                            }
                                                break;
                                            case Authentication.Basic:
                                            {
                                                authenticationAsConnection = new WebAuthBasic
                                                {
                                                    AuthenticationType = Authentication.Basic, // ignore AuthenticationType
                                                    Parameter = authEl.Element(ns + "Parameter")?.Value,
                                                    Scheme = authEl.Element(ns + "Scheme")?.Value
                                                };
                                                jsonWebauthTypeName = "WebAuthBasicInfo";
                                            }
                                                break;
                                            case Authentication.OAuth:
                                            {
                                                var oAuth = new WebAuthOAuth()
                                                {
                                                    AuthenticationType = Authentication.OAuth, // ignore AuthenticationType
                                                    Parameter = authEl.Element(ns + "Parameter")?.Value,
                                                    Scheme = authEl.Element(ns + "Scheme")?.Value,

                                                    // old services have all fields up here, Webauth needs a ServerInformation...
                                                    RefreshToken = authEl.Element(ns + "RefreshToken")?.Value,
                                                    ServerInformation = new OAuthServerInformation()
                                                    {
                                                        AccessTokenUriString =
                                                            authEl.Element(ns + "AccessTokenUri")?.Value,
                                                        Scope = authEl.Element(ns + "Scope")?.Value,
                                                        ClientId = authEl.Element(ns + "ClientId")?.Value,
                                                        ClientSecret = authEl.Element(ns + "ClientSecret")?.Value,
                                                        AccessType = authEl.Element(ns + "AccessType")?.Value,
                                                    }
                                                };
                                                if (int.TryParse(authEl.Element(ns + "GrantType")?.Value, out int grant))
                                                    oAuth.ServerInformation.GrantType = grant;
                                                authenticationAsConnection = oAuth;
                                                jsonWebauthTypeName = "WebAuthBasicInfo";
                                            }
                                                break;
                                        }

                                        dataEl.Element(ns + "Authentication").Remove();
                                    }
                                }

                                // The built WebAuth, or null, is what JObject.FromObject
                                // serializes just below.
                                conn.Authentication = authenticationAsConnection;

                                // Added to have expired Token...the usual token (elements) does not get recognized as webauth in backend
                                var jo = JObject.FromObject(conn);
                                // The type name is added into the Authentication JSON, just as in
                                // the feed conversion.
                                jo.Value<JObject>("Authentication")?.Add("WebAuthTypeName", jsonWebauthTypeName);

                                if (authEl != null && authType == Authentication.OAuth)
                                {
                                    // For OAuth take over the original "Expires" and "ExpiresIn" values
                                    jo.Value<JObject>("Authentication")?.Remove("Expires");
                                    jo.Value<JObject>("Authentication")?.Remove("ExpiresIn");

                                    jo.Value<JObject>("Authentication")
                                        ?.Add("Expires", authEl.Element(ns + "Expires")?.Value);
                                    jo.Value<JObject>("Authentication")
                                        ?.Add("ExpiresIn", authEl.Element(ns + "ExpiresIn")?.Value);
                                }

                                // The id comes from the Name attribute. Two lists that produce the
                                // same id make this Add throw.
                                connectionsObject.Add(conn.Id, jo);

                                // The original Uri text is kept next to the ConnectionId child,
                                // without the host split.
                                dataEl.Add(new XElement("ConnectionId", conn.Id));
                                dataEl.Add(new XElement("Uri", hostUri));
                            }
                        }
                    }
                }

                return r.ToString();
            }
        }

        /// <summary>
        /// Every string literal in single or double quotes is protected, so a match cannot start
        /// at the closing quote of one literal and run to the next one across a bare "screen".
        /// </summary>
        private static MatchCollection SaveQuotes(ref string script)
        {
            // A literal must open and close on the same line. For example, print("screen") becomes
            // print(&Quote&3278287&), so ReplaceScreen does not touch it.
            MatchCollection quotes = Regex.Matches(script, "(\'[^\'\n]*\')|(\"[^\"\n]*\")");
            // Every literal becomes the same marker. RevertQuotes relies on the order of the
            // returned matches to put each literal back in its place.
            script = Regex.Replace(script, "(\'[^\'\n]*\')|(\"[^\"\n]*\")", "&Quote&3278287&");
            return quotes;
        }
        private static string RevertQuotes(string script, MatchCollection quotes)
        {
            // The marker is matched as a regex pattern, and its characters have no special meaning
            // there.
            var rx = new Regex("&Quote&3278287&");
            foreach (Match quote in quotes)
            {
                // Each placeholder is replaced once per saved match, so the literals come back in
                // their original order, as they are, even where they hold a "$".
                script = rx.Replace(script, _ => quote.Value, 1);
            }
            return script;
        }
        /// <summary>
        /// Rewrites bare "screen" or "Screen" tokens to screens['title']. The caller protects
        /// comments and string literals beforehand.
        /// </summary>
        private static string ReplaceScreen(string script, string title)
        {
            // Characters allowed directly before the token: brackets, parentheses, braces,
            // arithmetic operators, '=', ',', '/' and whitespace. A name such as "myscreen" is
            // therefore not matched.
            string numberPattern = "([\\[\\]\\(\\)\\{\\}\\-\\+\\=\\*\\,\\/\\s\\n\\t\\r ])";
            // Characters allowed directly after the token: '.', ',', closing brackets, whitespace,
            // '=', ';' and '['. So "screenName" and "screens" are not matched.
            string rightSide = "([\\.\\,\\]\\)\\}\\s\\n\\t\\r\\=\\;\\[])";
            // The delimiter groups $1 and $3 are put back around the replacement. For example,
            // with title "Main", " screen." becomes " screens['Main'].".
            script = Regex.Replace(script, numberPattern + "([sS]creen)" + rightSide, "$1screens['" + title + "']$3");
            // The pass is repeated because each match uses up its delimiters. In
            // "(screen,screen)", the first pass uses the comma, so the second token only has a
            // delimiter before it on this second pass.
            script = Regex.Replace(script, numberPattern + "([sS]creen)" + rightSide, "$1screens['" + title + "']$3");
            // Handles a token at the very start of the whole script. Without Multiline, ^ does not
            // match at the start of later lines.
            script = Regex.Replace(script, "^([sS]creen)" + rightSide, "screens['" + title + "']$2");
            // Handles a token at the very end of the whole script, where no right delimiter
            // follows.
            script = Regex.Replace(script, numberPattern + "([sS]creen)$", "$1screens['" + title + "']");

            return script;
        }
        /// <summary>
        /// Each CanPush attribute becomes CanRead and CanWrite with the same value. Only the exact
        /// texts "True" and "False" in double quotes are matched.
        /// </summary>
        private static string SplitPushPermissionInReadWrite(string script)
        {
            // For example, CanPush="True" becomes CanRead="True" CanWrite="True".
            script = script.Replace("CanPush=\"True\"", "CanRead=\"True\" CanWrite=\"True\"");
            script = script.Replace("CanPush=\"False\"", "CanRead=\"False\" CanWrite=\"False\"");
            return script;
        }

        /// <summary>
        /// Drops the last argument of filterColumnsByDateTime calls whose first argument is written
        /// in braces.
        /// </summary>
        private static string UpdateIgnoreTime(string script)
        {
            // The greedy groups backtrack to the last comma before the final ")" on the line. For
            // example, query.filterColumnsByDateTime({a}, b, true) becomes
            // query.filterColumnsByDateTime({a}, b). The unescaped '.' matches any character.
            script = Regex.Replace(script,
                @"(query.filterColumnsByDateTime\({(.*)},(.*)),(.*)\)", "$1)");
            return script;
        }

        /// <summary>
        /// Goes through all elements in ObdenixDef and sets the TriggerRefreshScriptOnLoad flag depending on the element type.
        /// Should only be used after the backend was deserialized and is ready to run.
        /// </summary>
        private static void UpdateRefreshTriggerFlag(ref ObdenixDef visualization)
        {
            // Called only after a null check by the caller; this guard only logs and returns.
            if (visualization == null)
            {
                Log.Warning("Could not update refresh trigger flags. Visualization was null.");
                return;
            }

            // Only elements that are ListElement are changed. Other data elements keep their flag
            // as it was.
            foreach (var element in visualization.Data.Elements)
            {
                if (element is ListElement listElement)
                {
                    // Type patterns are tested from top to bottom, and the first match wins, so a
                    // subclass of a listed type takes that type's value unless the subclass is
                    // listed earlier.
                    switch (listElement)
                    {
                        case FeedListElement _:
                        case CsvListElement _:
                            listElement.TriggerRefreshScriptOnLoad = true;
                            break;
                        case JsonListElement _:
                            listElement.TriggerRefreshScriptOnLoad = false;
                            break;
                        case ODataListElement _:
                        case XmlListElement _:
                        case MailListElement _:
                            listElement.TriggerRefreshScriptOnLoad = true;
                            break;
                        case WebpageListElement _:
                        case MicrosoftCalendarList2Element _:
                            listElement.TriggerRefreshScriptOnLoad = false;
                            break;
                        case SapListElement _:
                            listElement.TriggerRefreshScriptOnLoad = true;
                            break;
                        case SqlServerNativeListElement _:
                        case OdbcListElement _:
                        case ExcelListElement _:
                        case GoogleSpreadsheetElement _:
                        case SharepointListElement _:
                            listElement.TriggerRefreshScriptOnLoad = false;
                            break;
                        case AzureIoTHubListElement _:
                        case AzureEventHubListElement _:
                            listElement.TriggerRefreshScriptOnLoad = true;
                            break;
                        case MqttListElement _:
                        case OpcUaListElement _:
                        case S7ListElement _:
                        case MitsubishiListElement _:
                        case ObdenixHUBDsListElement _:
                            listElement.TriggerRefreshScriptOnLoad = false;
                            break;
                        case QueryListElement _:
                            listElement.TriggerRefreshScriptOnLoad = true;
                            break;
                        // Any list type not named above gets false.
                        default:
                            listElement.TriggerRefreshScriptOnLoad = false;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Updates the old reload flow logic between 3.10.0.1 and 3.11.0.0
        /// 
        /// Note: Only works if all data elements are deserialized and we only need to search in scripts.
        ///       ReloadFlows have to be deserialized as last step.
        /// </summary>
        /// <param name="visualization">Deserialized visualization for access to all objects</param>
        private static void UpdateReloadFlowExecutionInScript(ref ObdenixDef visualization)
        {
            // The caller already checks for null, so this guard only logs.
            if (visualization == null)
            {
                Log.Warning("Could not update old reload flow logic. Visualization was not available.");
                return;
            }

            // The helper receives the model by reference, so it can change the model or replace
            // the instance.
            RuntimeScriptHelper.UpdateOldReloadFlowExecutionUsedInScripts(ref visualization);
        }

        /// <summary>
        /// Turns a gauge ValueFont written as a static resource reference into the bare key.
        /// </summary>
        private static string UpdateGaugeValueFont(string xml)
        {
            using (TextReader ts = new StringReader(xml))
            {
                var r = XElement.Load(ts);
                var ns = r.GetDefaultNamespace();

                foreach (var screenItem in r.Elements(ns + "Screen"))
                {
                    var views = screenItem.Element(ns + "View").Elements();
                    var children = views.First().Elements();

                    foreach (var control in children)
                    {
                        var controlName = control.Name?.LocalName;
                        // Only circular and linear gauges that are direct children of the View's
                        // first element are looked at.
                        if (controlName != "ObdenixSfCircularGauge" && controlName != "ObdenixSfLinearGauge")
                            continue;

                        var valueFontAttribute = control.Attribute("ValueFont");

                        // The prefix check is case-sensitive. Values without "{StaticResource"
                        // stay as they are.
                        if (valueFontAttribute != null && valueFontAttribute.Value.StartsWith("{StaticResource"))
                        {
                            // For example, "{StaticResource GaugeFont}" becomes "GaugeFont}" here
                            // and then "GaugeFont" on the next line.
                            valueFontAttribute.Value = valueFontAttribute.Value.Replace("{StaticResource ", string.Empty);
                            // TrimEnd removes every trailing '}', not just one.
                            valueFontAttribute.Value = valueFontAttribute.Value.TrimEnd('}');
                        }
                    }
                }

                return r.ToString();
            }
        }

        /// <summary>
        /// Replaces ShowRowGridLines on top-level table grids with three separate line attributes
        /// that all take its value.
        /// </summary>
        private static string ChangeTableGridLines(string xml)
        {
            using (TextReader ts = new StringReader(xml))
            {
                var r = XElement.Load(ts);
                var ns = r.GetDefaultNamespace();

                foreach (var screenItem in r.Elements(ns + "Screen"))
                {
                    var views = screenItem.Element(ns + "View").Elements();
                    var children = views.First().Elements();

                    foreach (var control in children)
                    {
                        if (control.Name?.LocalName == "ObdenixTableGrid")
                        {
                            var showRowGridLines = control.Attribute("ShowRowGridLines");
                            if (showRowGridLines != null)
                            {
                                // Only the exact text "True" counts as shown. Any other value,
                                // including "true", turns all three lines off.
                                var showValue = showRowGridLines.Value.Equals("True");

                                // Boolean attribute values are written by XmlConvert as "true" or
                                // "false" in lower case. XElement.Add throws if one of these
                                // attributes already exists.
                                control.Add(new XAttribute("ShowBorder", showValue));
                                control.Add(new XAttribute("ShowHorizontalLines", showValue));
                                control.Add(new XAttribute("ShowVerticalLines", showValue));
                                
                                // Removed after the new attributes are set, so only the three new
                                // attributes remain.
                                showRowGridLines.Remove();
                            }
                        }
                    }
                }

                return r.ToString();
            }
        }

        /// <summary>
        /// For each EdgeList, sets EdgeType if missing and converts ObdenixEdgeDevices into an
        /// ObdenixEdgeDevicesMapping with one mapping object per device.
        /// </summary>
        private static string AddObdenixEdgeAdc(string xml)
        {
            using (TextReader ts = new StringReader(xml))
            {
                var r = XElement.Load(ts);
                var ns = r.GetDefaultNamespace();

                var data = r.Element(ns + "Data");
                // Without Data the document is reserialized as it is.
                if (data == null)
                    return r.ToString();

                var edges = data.Elements(ns + "EdgeList");
                foreach (var edge in edges)
                {
                    // An existing EdgeType attribute is kept. Only missing ones become "Edge1".
                    if (!edge.Attributes("EdgeType").Any())
                        edge.SetAttributeValue("EdgeType", "Edge1");

                    // Lists without ObdenixEdgeDevices keep their content apart from the EdgeType
                    // default.
                    var obdenixEdgeDevices = edge.Element(ns + "ObdenixEdgeDevices");
                    if (obdenixEdgeDevices == null)
                        continue;

                    var obdenixEdgeDevicesMapping = new XElement(ns + "ObdenixEdgeDevicesMapping");
                    // Each EdgeDevice must have Name, Hostname, IPAddress and Password children,
                    // because .Value is read on each of them directly.
                    foreach (var ed in obdenixEdgeDevices.Elements(ns + "EdgeDevice"))
                    {
                        var edgeDeviceMapping = new XElement(ns + "ObdenixEdgeMappingInfoObject");

                        edgeDeviceMapping.SetAttributeValue("Name", ed.Element(ns + "Name").Value);
                        edgeDeviceMapping.SetElementValue("Hostname", ed.Element(ns + "Hostname").Value);
                        edgeDeviceMapping.SetElementValue("IPAddress", ed.Element(ns + "IPAddress").Value);
                        edgeDeviceMapping.SetElementValue("EdgeId", ed.Element(ns + "IPAddress").Value); // Set this as a placeholer as there is no EdgeId
                        edgeDeviceMapping.SetElementValue("Password", ed.Element(ns + "Password").Value);
                        // The user name is always "Administrator", and UseIpAddress is "True" for
                        // every converted device.
                        edgeDeviceMapping.SetElementValue("Username", "Administrator");
                        edgeDeviceMapping.SetElementValue("EdgeType", "Edge1"); // Old visualizations only support edge 1
                        edgeDeviceMapping.SetElementValue("UseIpAddress", "True");

                        obdenixEdgeDevicesMapping.Add(edgeDeviceMapping);
                    }

                    // The old devices element is removed, and the mapping is added at the end of
                    // the list element.
                    obdenixEdgeDevices.Remove();
                    edge.Add(obdenixEdgeDevicesMapping);
                }

                return r.ToString();
            }
        }

        /// <summary>
        /// Gives top-level QR codes without a Color attribute a white background and black
        /// foreground.
        /// </summary>
        private static string SetQRCodeBlackAndWhite(string xml)
        {
            using (TextReader ts = new StringReader(xml))
            {
                var r = XElement.Load(ts);
                var ns = r.GetDefaultNamespace();

                foreach (var screenItem in r.Elements(ns + "Screen"))
                {
                    var views = screenItem.Element(ns + "View").Elements();
                    var children = views.First().Elements();

                    foreach (var control in children)
                    {
                        if (control.Name?.LocalName == "ObdenixQRCode")
                        {
                            // A control that already has Color is left alone, Background included.
                            if (control.Attribute("Color") != null)
                                continue;

                            var backgroundAttribute = control.Attribute("Background");

                            // Background is overwritten with opaque white, "#FFFFFFFF", even when
                            // the control already had a different color.
                            if (backgroundAttribute == null)
                            {
                                backgroundAttribute = new XAttribute("Background", "#FFFFFFFF");
                                control.Add(backgroundAttribute);
                            }
                            else
                            {
                                backgroundAttribute.Value = "#FFFFFFFF";
                            }

                            // Opaque black, "#FF000000", is added as the foreground Color.
                            control.Add(new XAttribute("Color", "#FF000000"));
                        }
                    }
                }

                return r.ToString();
            }
        }

        /// <summary>
        /// Add read and write permissions to all resources.
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        private static string AddPermissionnsToResources(string xml)
        {
            // Adds CanRead and CanWrite to FileResource elements that lack them. Without a
            // Resources element, the original text is returned unchanged.
            using (TextReader ts = new StringReader(xml))
            {
                var r = XElement.Load(ts);
                var ns = r.GetDefaultNamespace();

                var resources = r.Element(ns + "Resources");
                if (resources != null)
                {
                    // Only FileResource children of the root Resources element in the default
                    // namespace are affected.
                    foreach (var resource in resources.Elements(ns + "FileResource"))
                    {
                        // Attribute names are compared without a namespace, so an existing
                        // CanRead, whatever its value, is kept.
                        if (!resource.Attributes().Any(p => p.Name == "CanRead"))
                        {
                            resource.SetAttributeValue("CanRead", true);
                        }

                        if (!resource.Attributes().Any(p => p.Name == "CanWrite"))
                        {
                            resource.SetAttributeValue("CanWrite", true);
                        }
                    }

                    // Bool values are written through XmlConvert, so new attributes read "true" in
                    // lower case.
                    return r.ToString();
                }
            }

            // Reached only when there is no Resources element.
            return xml;
        }

        /// <summary>
        /// Remove cookie container code because they are not implemeneted in sdk anymore (Fixes client credential problems with safari -> warning)
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        private static string RemoveCookieContainer(string xml)
        {
            // Case-insensitive, so "HTTP.CreateCookieContainer()" is replaced by "nil" as well.
            // The dot and the parentheses are escaped, so they match literally.
            return Regex.Replace(xml, @"http\.createcookiecontainer\(\)", "nil", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Set DropDown#PaddingLeft to '5' if not already given
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        private static string SetDropDownPaddingLeft(string xml)
        {
            // Adds PaddingLeft="5" to top-level ObdenixComboBox controls that have none.
            using (TextReader ts = new StringReader(xml))
            {
                var r = XElement.Load(ts);
                var ns = r.GetDefaultNamespace();

                foreach (var screenItem in r.Elements(ns + "Screen"))
                {
                    var views = screenItem.Element(ns + "View").Elements();
                    var children = views.First().Elements();

                    foreach (var control in children)
                    {
                        // Matched by local name only, on direct children of the View's first
                        // element.
                        if (control.Name?.LocalName == "ObdenixComboBox")
                        {
                            // An existing PaddingLeft keeps its value, even when it is empty.
                            if (control.Attribute("PaddingLeft") == null)
                            {
                                control.Add(new XAttribute("PaddingLeft", "5"));
                            }
                        }
                    }
                }

                return r.ToString();
            }
        }

        /// <summary>
        /// Add an "IsEnabled=True" value on all MqttList or OpcUaList elements if no IsEnabled element is present
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        private static string SetMqttOpcUAEnabled(string xml)
        {
            // Adds an IsEnabled child set to true to each MqttList and OpcUaList that lacks one.
            using (TextReader ts = new StringReader(xml))
            {
                var r = XElement.Load(ts);
                var ns = r.GetDefaultNamespace();

                var data = r.Element(ns + "Data");
                if (data == null)
                    return r.ToString();

                // Only direct children of Data in the default namespace are checked.
                foreach (var mqttEl in data.Elements(ns + "MqttList"))
                {
                    var isEnabledElements = mqttEl.Elements(ns + "IsEnabled");
                    if (isEnabledElements.Any())
                        continue;

                    // The element text is written as "true", because XmlConvert formats the bool.
                    mqttEl.Add(new XElement(ns + "IsEnabled", true));
                }

                // The same rule applies to OpcUaList.
                foreach (var opcUaEl in data.Elements(ns + "OpcUaList"))
                {
                    var isEnabledElements = opcUaEl.Elements(ns + "IsEnabled");
                    if (isEnabledElements.Any())
                        continue;

                    opcUaEl.Add(new XElement(ns + "IsEnabled", true));
                }

                return r.ToString();
            }
        }

        /// <summary>
        /// Add a default "ReloadState" element for CsvLists which were created between 3.8.0.0 and 3.9.0.0
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        private static string AddReloadState(string xml)
        {
            // CSV lists that have ReloadInterval but no ReloadState get a ReloadState element.
            using (var reader = new StringReader(xml))
            {
                var doc = XElement.Load(reader);
                var ns = doc.GetDefaultNamespace();

                bool elementsChanged = false;
                var data = doc.Element(ns + "Data");
                if (data != null)
                {
                    foreach (var csv in data.Elements(ns + "CsvList"))
                    {
                        var reloadIntervalEl = csv.Element(ns + "ReloadInterval");
                        var reloadStateEl = csv.Element(ns + "ReloadState");

                        // A ReloadState that already exists is kept, and lists without
                        // ReloadInterval are not changed.
                        if (reloadIntervalEl != null && reloadStateEl == null)
                        {
                            elementsChanged = true;
                            // The default of any enum is its zero value, so the element text is
                            // "0".
                            csv.Add(new XElement(ns + "ReloadState", (int)default(ReloadState)));
                        }
                    }
                }

                // The text is reserialized only when a list changed, so other packages keep their
                // exact formatting.
                if (elementsChanged)
                    xml = doc.ToString();
            }

            return xml;
        }

        /// <summary>
        /// Convert old enum values into new enum values
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        private static string UpdateButtonIconPosition(string xml)
        {
            // Replaces IconPosition "None" with "Left" on buttons, both at the top level and
            // inside item control and tile templates.
            using (var reader = new StringReader(xml))
            {
                var doc = XElement.Load(reader);
                var xmlns = doc.GetDefaultNamespace();

                // A plain string, because it is passed to XName.Get and to the template helper.
                var controlsNs = "using:Obdenix.Runtime.Controls";

                foreach (var screen in doc.Elements(xmlns + "Screen"))
                {
                    var view = screen.Element(xmlns + "View");
                    if (view == null)
                        continue;

                    // Walks the direct children of the View's first element. Templates are then
                    // searched at any depth by the helper.
                    foreach (var child in view.Elements().First().Elements())
                    {
                        if (child.Name.LocalName == "ObdenixItemsControl")
                        {
                            // The item template's DataTemplate must be in the WPF presentation
                            // namespace to be found.
                            var itemTemplate = child.Element(XName.Get("ObdenixItemsControl.ItemTemplate", controlsNs));
                            if (itemTemplate != null)
                            {
                                var dataTemplate = itemTemplate.Element(XName.Get("DataTemplate",
                                    @"http://schemas.microsoft.com/winfx/2006/xaml/presentation"));
                                if (dataTemplate != null)
                                {
                                    UpdateButtonIconPositionInDataTemplate(dataTemplate, controlsNs);
                                }
                            }

                            // Resource templates are searched through their Grid child. A template
                            // without a Grid is skipped.
                            var resources = child.Element(XName.Get("ObdenixItemsControl.Resources", controlsNs));
                            if (resources != null)
                            {
                                foreach (var template in resources.Elements(XName.Get("DataTemplate",
                                    @"http://schemas.microsoft.com/winfx/2006/xaml/presentation")))
                                {
                                    var grid = template.Element(XName.Get("Grid",
                                        @"http://schemas.microsoft.com/winfx/2006/xaml/presentation"));

                                    if (grid != null)
                                    {
                                        UpdateButtonIconPositionInDataTemplate(grid, controlsNs);
                                    }
                                }
                            }
                        }

                        if (child.Name.LocalName == "ObdenixTile")
                        {
                            // A tile's own Grid is searched as well as the Grids of its resource
                            // templates.
                            var grid = child.Element(XName.Get("Grid",
                                @"http://schemas.microsoft.com/winfx/2006/xaml/presentation"));
                            if (grid != null)
                            {
                                UpdateButtonIconPositionInDataTemplate(grid, controlsNs);
                            }

                            var resources = child.Element(XName.Get("ObdenixTile.Resources", controlsNs));
                            if (resources != null)
                            {
                                foreach (var template in resources.Elements(XName.Get("DataTemplate",
                                    @"http://schemas.microsoft.com/winfx/2006/xaml/presentation")))
                                {
                                    var templateGrid = template.Element(XName.Get("Grid",
                                        @"http://schemas.microsoft.com/winfx/2006/xaml/presentation"));

                                    if (templateGrid != null)
                                    {
                                        UpdateButtonIconPositionInDataTemplate(templateGrid, controlsNs);
                                    }
                                }
                            }
                        }

                        // Top-level buttons are handled here directly; their own content is not
                        // searched.
                        if (child.Name.LocalName == "ObdenixButton")
                        {
                            var iconPositionAttribute = child.Attribute("IconPosition");
                            if (iconPositionAttribute != null)
                            {
                                // Only the exact value "None" changes. Other values, including
                                // "none", stay as they are.
                                if (iconPositionAttribute.Value == "None")
                                {
                                    iconPositionAttribute.Value = "Left";
                                }
                            }
                        }
                    }
                }

                return doc.ToString();
            }
        }

        /// <summary>
        /// Add 'settings' tag in exsting "ReportSettings" property to adapt to new Controls.Data style parsing
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        private static string UpdatePowerBiReportSettings(string xml)
        {
            // Wraps each Power BI tile's ReportSettings value in a settings block.
            using (var reader = new StringReader(xml))
            {
                var doc = XElement.Load(reader);
                var xmlns = doc.GetDefaultNamespace();
                // Tiles are matched by namespace and name at any depth inside each View.
                var controlsNs = (XNamespace)"using:Obdenix.Runtime.Controls";

                foreach (var screen in doc.Elements(xmlns + "Screen"))
                {
                    var view = screen.Element(xmlns + "View");
                    if (view == null)
                        continue;

                    foreach (var powerbi in view.Descendants(controlsNs + "ObdenixPowerBiTile"))
                    {
                        var reportSettings = powerbi.Attribute("ReportSettings");
                        if (reportSettings != null)
                        {
                            // For example, "a:1" becomes "settings:\n{\na:1\n}". Running this
                            // twice would wrap the value again.
                            reportSettings.Value = "settings:\n{\n" + reportSettings.Value + "\n}";
                        }
                    }
                }

                return doc.ToString();
            }
        }

        /// <summary>
        /// Searches a template at any depth for ObdenixButton and changes IconPosition "None" to
        /// "Left".
        /// </summary>
        private static void UpdateButtonIconPositionInDataTemplate(XElement dataTemplate, string controlsNs)
        {
            // Only buttons in the controls namespace are matched, by namespace and local name.
            foreach (var ct in dataTemplate.Descendants(XName.Get("ObdenixButton", controlsNs)))
            {
                var iconPositionAttribute = ct.Attribute("IconPosition");
                if (iconPositionAttribute != null)
                {
                    if (iconPositionAttribute.Value == "None")
                    {
                        iconPositionAttribute.Value = "Left";
                    }
                }
            }
        }

        /// <summary>
        /// Gives older data elements an explicit ReloadState and renames the old state names to the
        /// new ones. The text is reserialized only when something changed.
        /// </summary>
        private static string UpdateReloadState(string xml)
        {
            using (var reader = new StringReader(xml))
            {
                var doc = XElement.Load(reader);
                var ns = doc.GetDefaultNamespace();

                bool elementsChanged = false;
                var data = doc.Element(ns + "Data");
                if (data != null)
                {
                    // Version 3.10.0.0 has changed the ReloadOption enum from (OnStartup, OnReloadFlow, OnDataflowSource) into
                    //  (OnPackageLoading, OnTimer, OnDataflowSource, OnReloadFlow). And new visualizations use the default
                    //  element "ReloadInterval" to mark how it should be reloaded.
                    // This conversion makes previous visualizations run with the new setup from version 3.10.0.1.
                    // Afterwards the ReloadInterval element will be switched between 0 and > 0 depending on the ReloadState value.
                    foreach (var dataElement in data.Elements())
                    {
                        // ReloadInterval and TriggerReloadFlowOnDataChange are read as text, so
                        // missing elements give null.
                        var reloadStateEl = dataElement.Element(ns + "ReloadState");
                        var reloadIntervalStrEl = dataElement.Element(ns + "ReloadInterval")?.Value;
                        var triggerReloadFlowOnDataChange = dataElement.Element(ns + "TriggerReloadFlowOnDataChange")?.Value;

                        // Elements without a ReloadState get one. The QueryList rule takes
                        // precedence over the ReloadInterval rule.
                        if (reloadStateEl == null)
                        {
                            // A QueryList whose TriggerReloadFlowOnDataChange is exactly "True"
                            // gets OnReloadFlow, whatever its ReloadInterval.
                            if (dataElement.Name.LocalName == "QueryList" && triggerReloadFlowOnDataChange == "True")
                            {
                                dataElement.Add(new XElement(ns + "ReloadState", (int)ReloadState.OnReloadFlow));
                                elementsChanged = true;
                            }
                            else if (reloadIntervalStrEl != null)
                            {
                                // An interval of 0 means the element loads only with the package,
                                // and any other value means it reloads on a timer. For example,
                                // "0" gives OnPackageLoading and "30" gives OnTimer. Text that is
                                // not an integer makes long.Parse throw.
                                if (long.Parse(reloadIntervalStrEl) == 0)
                                {
                                    dataElement.Add(new XElement(ns + "ReloadState", (int)ReloadState.OnPackageLoading));
                                }
                                else
                                {
                                    dataElement.Add(new XElement(ns + "ReloadState", (int)ReloadState.OnTimer));
                                }
                                elementsChanged = true;
                            }
                        }
                        else if (reloadStateEl.Value == "OnStartup")
                        {
                            // Before 3.10.0.0: OnStartup -> 3.10.0.0: OnPackageLoading
                            reloadStateEl.Value = ReloadState.OnPackageLoading.ToString();
                            elementsChanged = true;
                        }
                        else if (reloadStateEl.Value == "OnReloadFlow")
                        {
                            // Before 3.10.0.0: OnReloadFlow -> 3.10.0.0: OnTriggerReloadFlow
                            reloadStateEl.Value = ReloadState.OnTriggerReloadFlow.ToString();
                            elementsChanged = true;
                        }
                        else if (reloadStateEl.Value == "OnDataflowSource")
                        {
                            // Before 3.10.0.0: OnDataflowSource -> 3.10.0.0: OnReloadFlow
                            reloadStateEl.Value = ReloadState.OnReloadFlow.ToString();
                            elementsChanged = true;
                        }
                    }
                }

                // The new elements hold the enum's numeric value, while renamed values hold names.
                // Each element is changed by at most one branch, so "OnDataflowSource" becomes
                // "OnReloadFlow" and is not then renamed again to "OnTriggerReloadFlow".
                return elementsChanged ? doc.ToString() : xml;
            }
        }

        /// <summary>
        /// Moves reload flows from ReloadFlowSettingsCollection and per-element targets into a
        /// Flows element placed right after Data.
        /// </summary>
        private static string UpdateReloadFlows(string xml)
        {
            using (var reader = new StringReader(xml))
            {
                var doc = XElement.Load(reader);
                var ns = doc.GetDefaultNamespace();

                bool elementsChanged = false;
                // Maps each flow id to a table that gives, for each source data element, the next
                // element in that flow.
                var tmp_Table_TriggerOnlyOnDataChange = new Dictionary<Guid, Dictionary<string, string>>();
                // Maps each data element name to its TriggerReloadFlowOnDataChange flag.
                // Dictionary.Add throws if two data elements share a name.
                var tmp_DataElement_TriggerOnlyOnDataChange = new Dictionary<string, bool>();

                var data = doc.Element(ns + "Data");
                if (data != null)
                {
                    // In 3.10.0.0 the ReloadFlow structure has been moved in the Data element.
                    // This is to make the older visualizations work after loading.
                    var reloadFlowSettingsCollection = data.Element(ns + "ReloadFlowSettingsCollection");
                    // Without a ReloadFlowSettingsCollection, nothing is collected and the text is
                    // returned unchanged.
                    if (reloadFlowSettingsCollection != null)
                    {
                        // Temporarily store ReloadFlow targets and TriggerOnlyOnDataChange property
                        foreach (var dataElement in data.Elements())
                        {
                            // Every other Data child must carry a Name attribute, because .Value
                            // is read on it directly.
                            if (dataElement != reloadFlowSettingsCollection)
                            {
                                var dataElementName = dataElement.Attribute("Name").Value;

                                bool dataElementTriggerOnlyOnDataChange = false;

                                var triggerReloadFlowOnDataChange =
                                    dataElement.Element(ns + "TriggerReloadFlowOnDataChange");
                                if (triggerReloadFlowOnDataChange != null)
                                {
                                    if (triggerReloadFlowOnDataChange.Value == "True")
                                        dataElementTriggerOnlyOnDataChange = true;

                                    // The flag element is removed after it is read. This is why
                                    // UpdateReloadState has to read it first.
                                    triggerReloadFlowOnDataChange.Remove();
                                }

                                // A missing flag element is recorded as false.
                                tmp_DataElement_TriggerOnlyOnDataChange.Add(dataElementName,
                                    dataElementTriggerOnlyOnDataChange);

                                var reloadFlowTargets = dataElement.Element(ns + "ReloadFlowTargets");
                                if (reloadFlowTargets != null)
                                {
                                    foreach (var targetEl in reloadFlowTargets.Elements())
                                    {
                                        if (targetEl.Name.LocalName == "Target")
                                        {
                                            // FlowId must parse as a Guid, or Guid.Parse throws.
                                            var flowID =
                                                Guid.Parse(targetEl.Attribute("FlowId")
                                                    .Value);
                                            var stepElementName = targetEl.Attribute("DataElementName")
                                                .Value;

                                            // Tables are created lazily, one per flow id.
                                            if (!tmp_Table_TriggerOnlyOnDataChange.TryGetValue(flowID,
                                                out var tmp_Table))
                                            {
                                                tmp_Table = new Dictionary<string, string>();
                                                tmp_Table_TriggerOnlyOnDataChange.Add(flowID, tmp_Table);
                                            }

                                            // Only the first target per source element and flow is
                                            // kept, because later duplicates are ignored.
                                            if (!tmp_Table.ContainsKey(dataElementName))
                                                tmp_Table.Add(dataElementName, stepElementName);
                                        }
                                    }

                                    reloadFlowTargets.Remove();
                                }
                            }
                        }

                        // Only ReloadFlowSettings children are converted. Other children of the
                        // collection are dropped when the collection is removed below.
                        var flows = new XElement(ns + "Flows");
                        foreach (var flow in reloadFlowSettingsCollection.Elements())
                        {
                            if (flow.Name.LocalName == "ReloadFlowSettings")
                            {
                                // ID, Name, IsEnabled and StartElement must all be present on each
                                // flow, because their values are read directly.
                                var flowId = Guid.Parse(flow.Attribute("ID").Value);
                                var flowName = flow.Attribute("Name").Value;
                                var isEnabled = flow.Attribute("IsEnabled").Value == "True";
                                var startElementName = flow.Attribute("StartElement").Value;

                                // A flow with a blank start element is logged and left out of
                                // Flows.
                                if (startElementName.IsNullOrWhiteSpace())
                                {
                                    Log.Error("ReloadFlow '" + flowName + "' is not defined correctly (StartElement is invalid).");
                                    continue;
                                }

                                // Get TriggerOnlyOnDataChange property
                                if (!tmp_DataElement_TriggerOnlyOnDataChange.TryGetValue(startElementName,
                                    out var triggerOnlyOnDataChange))
                                    triggerOnlyOnDataChange = false;

                                // The trigger is the start element, with the flag recorded for it.
                                var triggers = new XElement(ns + "Triggers");
                                {
                                    var list = new XElement(ns + "List");
                                    list.Add(new XAttribute("Name", startElementName));
                                    list.Add(new XAttribute("TriggerOnlyOnDataChange", triggerOnlyOnDataChange));
                                    triggers.Add(list);
                                }

                                var steps = new XElement(ns + "Steps");

                                // Steps follow the chain from the start element. For example, flow
                                // F starting at A, with A targeting B and B targeting C in F,
                                // produces the steps LoadList B and LoadList C.
                                if (tmp_Table_TriggerOnlyOnDataChange.TryGetValue(flowId, out var tmp_Table))
                                {
                                    // The loop ends at the first element that has no entry in the
                                    // flow's table.
                                    while (tmp_Table.TryGetValue(startElementName, out var stepName))
                                    {
                                        startElementName = stepName;

                                        if (!tmp_DataElement_TriggerOnlyOnDataChange.TryGetValue(startElementName,
                                            out triggerOnlyOnDataChange))
                                            triggerOnlyOnDataChange = false;

                                        var loadList = new XElement(ns + "LoadList");
                                        loadList.Add(new XAttribute("Name", startElementName));
                                        // Each step takes the flag of its own data element, or
                                        // false when that element was not recorded.
                                        loadList.Add(new XAttribute("ContinueOnlyOnDataChange", triggerOnlyOnDataChange));
                                        
                                        steps.Add(loadList);
                                    }
                                }

                                // ID, Name and IsEnabled are written from the parsed values, so
                                // IsEnabled reads "true" or "false" in lower case.
                                var reloadFlowElement = new XElement(ns + "Flow");
                                reloadFlowElement.Add(new XAttribute("ID", flowId));
                                reloadFlowElement.Add(new XAttribute("Name", flowName));
                                reloadFlowElement.Add(new XAttribute("IsEnabled", isEnabled));
                                reloadFlowElement.Add(triggers);
                                reloadFlowElement.Add(steps);

                                flows.Add(reloadFlowElement);
                            }
                        }

                        // The old collection is removed only after all flows are built.
                        reloadFlowSettingsCollection.Remove();
                        // Flows becomes a sibling placed right after Data, not a child of Data.
                        data.AddAfterSelf(flows);

                        elementsChanged = true;
                    }
                }

                // The text is reserialized only when a collection was converted.
                return elementsChanged ? doc.ToString() : xml;
            }
        }

        /// <summary>
        /// Update table bindings to use the renamed DataElementName.
        /// </summary>
        /// <param name="xml">A Obdenix visualization as XML.</param>
        /// <returns>Updated xml</returns>
        public static string UpdateTableBinding(string xml)
        {
            // Public and also called as a version step. It parses with XDocument and reads the
            // namespace from the root element's name.
            XDocument doc = XDocument.Parse(xml);

            // Update DataElement Names (we renamed all data elements to avoid name collisions with screen names in the scripting backend)
            var replaceNames = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

            // The namespace of the root element's name also applies to the Data, Columns and
            // Column lookups.
            XNamespace ns = doc.Root.Name.Namespace;
            var data = doc.Root.Element(ns + "Data");
            if (data != null)
            {
                // Only XmlList and QueryList elements are considered, matched by local name in any
                // namespace.
                var lists = data.Elements()
                                 .Where(e => e.Name.LocalName == "XmlList" || e.Name.LocalName == "QueryList");
                foreach (var list in lists)
                {
                    string dataElementName = (string)list.Attribute("Name");
                    if (string.IsNullOrEmpty(dataElementName))
                        continue;

                    var columns = list.Element(ns + "Columns");
                    if (columns == null)
                        continue;

                    var replaceColumns = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (var column in columns.Elements(ns + "Column"))
                    {
                        // Each column maps its text to its Name attribute. For example, <Column
                        // Name="Price">col3</Column> maps "col3" to "Price".
                        string oldName = (string) column.Attribute("Name");
                        string newName = column.Value;
                        if (string.IsNullOrEmpty(oldName) || string.IsNullOrEmpty(newName))
                            continue;
                        // Keys are case-insensitive, and a later column with the same text
                        // overwrites an earlier one.
                        replaceColumns[newName] = oldName;
                    }

                    // Lists whose columns provide no pairs are not added, so their grids are
                    // skipped.
                    if (replaceColumns.Count > 0)
                    {
                        replaceNames[dataElementName] = replaceColumns;
                    }
                }
            }

            // Update table column binding
            var tableGrids = doc.Descendants()
                                .Where(x => x.Name.LocalName == "ObdenixTableGrid");

            // Every ObdenixTableGrid in the document is checked, at any depth, whichever namespace
            // it is in.
            foreach (var tableGrid in tableGrids)
            {
                string sourceBinding = (string) tableGrid.Attribute("Source");
                if (string.IsNullOrEmpty(sourceBinding))
                    continue;

                // Only a plain "{Binding Name}" source resolves to a list name. Other forms return
                // null or a name that does not match any list.
                string sourceName = ExtractBindingSourceName(sourceBinding);
                Dictionary<string, string> replaceColumns;
                // The lookup ignores case, because replaceNames was created with
                // OrdinalIgnoreCase.
                if (!string.IsNullOrEmpty(sourceName) && replaceNames.TryGetValue(sourceName, out replaceColumns))
                {
                    string columnDefinition = (string)tableGrid.Attribute("ColumnsDefinition");
                    if (string.IsNullOrEmpty(columnDefinition))
                        continue;

                    // ColumnsDefinition must be a JSON array. Any parse error is swallowed, and
                    // that grid keeps its definition.
                    try
                    {
                        var columnsArray = Newtonsoft.Json.Linq.JArray.Parse(columnDefinition);

                        bool columnDefinitionChanged = false;
                        foreach (var column in columnsArray)
                        {
                            var columnObject = column as Newtonsoft.Json.Linq.JObject;
                            if (columnObject == null)
                                continue;

                            string dataElementName = (string) columnObject["DataElementName"];
                            string newColumnName;
                            // For example, a column with DataElementName "col3" becomes "Price"
                            // under the mapping above.
                            if (!string.IsNullOrEmpty(dataElementName) && replaceColumns.TryGetValue(dataElementName, out newColumnName))
                            {
                                columnObject["DataElementName"] = newColumnName;
                                columnDefinitionChanged = true;
                            }
                        }

                        // The attribute is rewritten as compact JSON only when at least one column
                        // changed.
                        if (columnDefinitionChanged)
                        {
                            // Formatting.None removes all indentation and line breaks from the
                            // rewritten JSON.
                            var newColumnDefinition = columnsArray.ToString(Newtonsoft.Json.Formatting.None);
                            tableGrid.SetAttributeValue("ColumnsDefinition", newColumnDefinition);
                        }
                    }
                    catch
                    {
                    }
                }
            }

            return doc.ToString();
        }

        /// <summary>
        /// Extract DataElementName from binding string "{Binding DataElementName}"
        /// </summary>
        /// <param name="sourceBinding">Source="{Binding DataElementName}"</param>
        /// <returns>DataElementName -> null if no match found.</returns>
        private static string ExtractBindingSourceName(string sourceBinding)
        {
            // Both checks are case-sensitive, and the prefix must end with exactly one space.
            if (sourceBinding.StartsWith("{Binding ") && sourceBinding.EndsWith("}"))
            {
                // "{Binding " is 9 characters long, so the substring drops that prefix and the
                // closing brace. For example, "{Binding Orders }" gives "Orders" after Trim.
                return sourceBinding.Substring(9, sourceBinding.Length - 10).Trim();
            }

            return null;
        }

        /// <summary>
        /// Replaces IsGradient on linear and circular gauges with a gradient setting attribute
        /// built from their bar brushes.
        /// </summary>
        private static string UpdateGaugeGradients(string xml)
        {
            using (var reader = new StringReader(xml))
            {
                var doc = XElement.Load(reader);

                bool elementsChanged = false;
                var xmlns = doc.GetDefaultNamespace();
                var controlsNs = (XNamespace)"using:Obdenix.Runtime.Controls";

                foreach (var screen in doc.Elements(xmlns + "Screen"))
                {
                    var view = screen.Element(xmlns + "View");
                    if (view == null)
                        continue;

                    // Union drops any gauge found by both queries. Gauges are found at any depth
                    // inside each View.
                    foreach (var gauge in view.Descendants(controlsNs + "ObdenixSfLinearGauge")
                                              .Union(view.Descendants(controlsNs + "ObdenixSfCircularGauge")))
                    {
                        // Every gauge with IsGradient counts as a change, even when the value is
                        // "False".
                        var isGradientAttr = gauge.Attribute("IsGradient");
                        if (isGradientAttr != null)
                        {
                            // Only the exact text "True" builds a gradient.
                            if ((isGradientAttr.Value ?? "False") == "True")
                            {
                                var emptyBarBrushAttr = gauge.Attribute("EmptyBarBrush");
                                var filledBarBrushAttr = gauge.Attribute("FilledBarBrush");
                                // Both brushes must be present. Otherwise only IsGradient is
                                // removed.
                                if (emptyBarBrushAttr != null && filledBarBrushAttr != null)
                                {
                                    string emptyBarbrushValue = emptyBarBrushAttr.Value ?? "#fff";
                                    string filledBarbrushValue = filledBarBrushAttr.Value ?? "#fff";
                                    
                                    // For example, EmptyBarBrush "#FF000000" and FilledBarBrush
                                    // "#FFFF0000" give
                                    // "FilledBarBrush:0,0.5|1,0.5|0,#FF000000|1,#FFFF0000". The
                                    // attribute is placed in the controls namespace.
                                    gauge.Add(new XAttribute(controlsNs + "ObdenixXaml.SolidOrGradientSetting", $"FilledBarBrush:0,0.5|1,0.5|0,{emptyBarbrushValue}|1,{filledBarbrushValue}"));
                                    
                                    // FilledBarBrush is removed, while EmptyBarBrush stays on the
                                    // gauge.
                                    filledBarBrushAttr.Remove();
                                }
                            }

                            isGradientAttr.Remove();
                            elementsChanged = true;
                        }
                    }
                }

                // The text is reserialized only when some gauge had IsGradient.
                return elementsChanged ? doc.ToString() : xml;
            }
        }

        /// <summary>
        /// Change old default PdfViewer#IsInteractive to "True", instead of system default
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        private static string SetPdfViewerToInteractive(string xml)
        {
            // Sets IsInteractive="True" on every PDF viewer at any depth inside each View.
            using (var reader = new StringReader(xml))
            {
                var doc = XElement.Load(reader);

                bool elementsChanged = false;
                var xmlns = doc.GetDefaultNamespace();
                var controlsNs = (XNamespace)"using:Obdenix.Runtime.Controls";

                foreach (var screen in doc.Elements(xmlns + "Screen"))
                {
                    var view = screen.Element(xmlns + "View");
                    if (view == null)
                        continue;

                    foreach (var control in view.Descendants(controlsNs + "ObdenixPDFViewer"))
                    {
                        var isInteractive = control.Attribute("IsInteractive");
                        // Any value other than exactly "True", including "true", is overwritten.
                        if (isInteractive == null || isInteractive.Value != "True")
                        {
                            control.SetAttributeValue("IsInteractive", "True");
                            elementsChanged = true;
                        }
                    }
                }

                return elementsChanged ? doc.ToString() : xml;
            }
        }

        /// <summary>
        /// Changes the format of conditional formatting right values inside of item templates
        /// to a more flexible index based format that allows stuff like {{ it.x }}
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        private static string MakeConditionalFormattingRightValueOutOfTemplateBindingPossible(string xml)
        {
            // For each controls-namespace element that has templates, it converts the conditional
            // formatting JSON of template children to the index-based format, using the element's
            // items binding name.
            using (var reader = new StringReader(xml))
            {
                var doc = XElement.Load(reader);

                bool elementsChanged = false;
                var xmlns = doc.GetDefaultNamespace();
                var controlsNs = (XNamespace)"using:Obdenix.Runtime.Controls";

                foreach (var screen in doc.Elements(xmlns + "Screen"))
                {
                    var view = screen.Element(xmlns + "View");
                    if (view == null)
                        continue;

                    // All descendants in the controls namespace are checked, not only top-level
                    // controls.
                    var descendants = view.Descendants().Where(e => e.Name.Namespace == controlsNs);
                    foreach (var element in descendants)
                    {
                        // The name stays null when no binding is found, and it is passed on as
                        // null.
                        string itemsBindingName = null;
                        var itemsSource = element.Attribute("ItemsSource");
                        if (itemsSource != null)
                        {
                            // Only a plain "{Binding Name}" with word characters is matched. A
                            // form such as "{Binding Path=X}" gives no name.
                            var match = Regex.Match(itemsSource.Value, @"{Binding\s+(\w+)}");
                            if (match.Success)
                                itemsBindingName = match.Groups[1].Value;
                        }

                        // For a tile, the raw Source attribute replaces any name taken from
                        // ItemsSource.
                        if (element.Name.LocalName == "ObdenixTile")
                            itemsBindingName = element.Attribute("Source")?.Value;

                        IEnumerable<XElement> dataTemplates;
                        // The resources element is found by local name in any namespace, so any
                        // control with "ObdenixItemsControl.Resources" counts.
                        var resources = element.Elements().FirstOrDefault(e => e.Name.LocalName == "ObdenixItemsControl.Resources");
                        if (resources != null)
                            dataTemplates = resources.Elements().Where(e => e.Name.LocalName == "DataTemplate");
                        else if (element.Name.LocalName == "ObdenixTile")
                            dataTemplates = new[] { element.Elements().FirstOrDefault() }.Where(e => e != null);
                        else
                            continue;

                        // A tile without resources uses its first child element as the template.
                        // Elements that have neither are skipped.
                        foreach (var dataTemplate in dataTemplates)
                        {
                            // Descendants excludes the template element itself, so formatting on
                            // that element is not converted.
                            foreach (var dataTemplateElement in dataTemplate.Descendants())
                            {
                                // The attribute is matched by local name only, whatever its
                                // namespace.
                                var cf = dataTemplateElement.Attributes()
                                    .FirstOrDefault(a => a.Name.LocalName == "ObdenixXaml.ConditionalFormatting");
                                if (cf == null || string.IsNullOrWhiteSpace(cf.Value))
                                    continue;

                                // Blank values are skipped above. A null result from the converter
                                // is skipped by the check below.
                                var conditionalFormatting = ConditionalFormattingConverter.FromJsonRepresentation(cf.Value);

                                // Only formatting marked as a data template control is converted
                                // and written back.
                                if (conditionalFormatting?.IsDataTemplateControl == true)
                                {
                                    ConditionalFormattingConverter.ConvertRightValuesToIndexBasedFormat(conditionalFormatting, itemsBindingName);
                                    cf.Value = ConditionalFormattingConverter.ToJsonRepresentation(conditionalFormatting);
                                    elementsChanged = true;
                                }
                            }
                        }
                    }
                }

                return elementsChanged ? doc.ToString() : xml;
            }
        }

        /// <summary>
        /// Adds the xml:space: preserve property to split constraints automatically.
        /// 
        /// Otherwise spaces in Constraints are getting removed by the Obdenix.Common XmlHelper.
        /// </summary>
        /// <param name="xml">Xml content.</param>
        /// <returns></returns>
        private static string AddPreserveSpacesToConstraintsToMaintainSpaceValues(string xml)
        {
            // Whitespace nodes are kept, so the spacing inside constraint text reaches the tree as
            // it was stored.
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.IgnoreWhitespace = false;

            using (var sr = new StringReader(xml))
            using (var reader = XmlReader.Create(sr, settings))
            {
                // Loading through the configured reader keeps whitespace-only text nodes as nodes
                // in the tree.
                var root = XElement.Load(reader);
                XNamespace defaultNs = root.GetDefaultNamespace();
                // using a namespace other than the default ns means that we could select invalid constraints.
                bool unsetDefaultNsUsed = !string.IsNullOrEmpty(defaultNs.NamespaceName);
                // The reserved XML namespace, so the attribute is written as xml:space.
                XNamespace xmlNs = "http://www.w3.org/XML/1998/namespace";

                // Query constraints by the default namespace if available because loading from xml without default namespace selects
                // all constraints with empty namespace (rarely the case).
                var constraints = unsetDefaultNsUsed
                    ? root.Descendants(defaultNs + "Constraint")
                    : root.Descendants("Constraint");

                foreach (var constraint in constraints)
                {
                    // A constraint that already has xml:space, with any value, is left unchanged.
                    var xmlSpace = constraint.Attribute(xmlNs + "space");
                    if (xmlSpace == null)
                    {
                        constraint.SetAttributeValue(xmlNs + "space", "preserve");
                    }
                }

                // DisableFormatting writes the tree without adding indentation, so whitespace
                // inside values is kept. This is the only step in the chain that serializes this
                // way.
                return root.ToString(SaveOptions.DisableFormatting);
            }
        }

        /// <summary>
        /// Update screen reload state on all values inside of a visualization.
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        private static string UpdateScreenReloadState(string xml)
        {
            // Gives screens without a ScreenReloadState the default value, and switches screens
            // that have a long Duration to waiting until the duration has elapsed.
            using (TextReader ts = new StringReader(xml))
            {
                var r = XElement.Load(ts);
                var ns = r.GetDefaultNamespace();

                foreach (var screenItem in r.Elements(ns + "Screen"))
                {
                    // Missing means a screen saved before this setting existed.
                    var screenReloadStateStr = screenItem.Attribute("ScreenReloadState")?.Value;

                    // ScreenReloadState not set -> old visu!
                    if (screenReloadStateStr == null)
                    {
                        // Set to default value on old visus (before version 4.2.0.0)
                        screenItem.SetAttributeValue("ScreenReloadState", ScreenReloadState.UntilDataLoadingDone);
                        // The enum's name is written to the attribute and kept as text for the
                        // parse below.
                        screenReloadStateStr = "" + ScreenReloadState.UntilDataLoadingDone;
                    }
                    
                    // Update Waiting screen if a screen duration is configured (Until duration is elapsed)
                    //  Keep an additional 2 seconds to cover the date loading
                    var duration = TimeSpan.Zero;
                    // A value that does not parse leaves reloadState at the enum's zero value, and
                    // the result of TryParse is not checked.
                    Enum.TryParse<ScreenReloadState>(screenReloadStateStr, out var reloadState);
                    // Duration must parse as a TimeSpan longer than 2 seconds. For example,
                    // "00:00:05" switches the screen, while "00:00:02" does not. Screens already
                    // set to UntilDataLoadingDone are switched as well.
                    if (TimeSpan.TryParse(screenItem.Attribute("Duration")?.Value, out duration) && duration > TimeSpan.FromSeconds(2) 
                        && reloadState == ScreenReloadState.UntilDataLoadingDone)
                    {
                        screenItem.SetAttributeValue("ScreenReloadState", ScreenReloadState.UntilDurationElapsed);
                    }
                }

                return r.ToString();
            }
        }

        /// <summary>
        /// Update variable row data constraints to match new types.
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        private static string UpdateListVariableRowDataConstraints(string xml)
        {
            // Rebuilds String, Number and Boolean values in ObdenixList objects as their Obdenix
            // forms. Each one holds its value in a Value child and gets a copy of its column's
            // constraint.
            using (TextReader reader = new StringReader(xml))
            {
                var doc = XElement.Load(reader);
                XNamespace ns = doc.GetDefaultNamespace();

                // Walk through all lists and replace old constraints with new ones.
                var data = doc.Element(ns + "Data");
                if (data != null)
                {
                    // Only these three local names are converted. Values already in their Obdenix
                    // form are passed through unchanged.
                    var listElements = new[] {"String", "Number", "Boolean"};
                    var convertible = new HashSet<string>(listElements);

                    // Only lists already renamed to ObdenixList are visited, which is why this
                    // step runs after the up-to-2.7 renames.
                    foreach (var list in data.Elements(ns + "ObdenixList"))
                    {
                        // Extract all column constraints; this includes both still-old and new constraint representations,
                        // since we might have non-converted objects with old constraint types under <ns>Object elements.
                        var columnConstraints =
                            list.Descendants(ns + "Column")
                                .Select(c => new
                                {
                                    Name = (string) c.Attribute("ElementName") ?? c.Value,
                                    Constraint = c.Element(ns + "Constraint")
                                })
                                .Where(x => x.Constraint != null)
                                .ToDictionary(x => x.Name, x => x.Constraint, StringComparer.Ordinal);

                        // Interate all objects containing variable values and replace contraints with new ones.
                        foreach (var listObject in list.Descendants(ns + "Object"))
                        {
                            // Child elements are mapped in their original order, so the converted
                            // list keeps the same ordering.
                            var newListObject = listObject.Elements()
                                .Select(e =>
                                {
                                    if (!convertible.Contains(e.Name.LocalName))
                                        return e; // Not a convertible value (probably an already converted compartible type)

                                    string name = (string) e.Attribute("Name") ?? "";
                                    // Example: <String Name="A">x</String> becomes <ObdenixString
                                    // Name="A"><Value>x</Value> followed by a copy of the column's
                                    // Constraint.
                                    var newValue = new XElement(ns + ("Obdenix" + e.Name.LocalName),
                                        new XAttribute("Name", name),
                                        new XElement(ns + "Value", e.Value));
                                    XElement constraint;
                                    // Constraints are keyed by the column's ElementName attribute,
                                    // or by its text when that is absent. ToDictionary throws when
                                    // two columns share a key.
                                    if (columnConstraints.TryGetValue(name, out constraint))
                                    {
                                        // new XElement(constraint) makes a deep copy, so the
                                        // column keeps its own constraint and each value gets a
                                        // separate one.
                                        newValue.Add(new XElement(constraint));
                                    }

                                    return newValue;
                                })
                                .ToList();
                            // ToList builds the new children before ReplaceNodes removes the old
                            // ones. ReplaceNodes removes every child node of the object, text and
                            // comments included.
                            listObject.ReplaceNodes(newListObject);
                        }
                    }
                }

                // Always reserialized, even when no list changed.
                return doc.ToString();
            }
        }

        /// <summary>
        /// Add missing date picker icon color on date or time pickers.
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        private static string AddMissingPickerIconColor(string xml)
        {
            // A null input is returned as null, so the chain can pass it along.
            if (xml == null)
                return null;

            try
            {
                using (var sr = new StringReader(xml))
                {
                    var root = XElement.Load(sr);

                    bool changed = false;
                    // Pickers are found at any depth and matched by local name in any namespace.
                    foreach (var child in root.Descendants())
                    {
                        if (child.Name.LocalName != "ObdenixSfDatePicker" &&
                            child.Name.LocalName != "ObdenixSfTimePicker")
                        {
                            continue;
                        }

                        var iconColorAttr = child.Attribute("IconColor");
                        // Check if IconColor is missing
                        if (iconColorAttr == null)
                        {
                            // Add IconColor depending on background color
                            var backgroundAttr = child.Attribute("Background");

                            // IconColor takes the Background value as it is. Pickers with a blank
                            // or missing Background stay without IconColor.
                            if (backgroundAttr != null && !backgroundAttr.Value.IsNullOrWhiteSpace())
                            {
                                child.SetAttributeValue("IconColor", backgroundAttr.Value);
                                changed = true;
                            }
                        }
                    }

                    // The text is reserialized only when a picker changed.
                    return changed ? root.ToString() : xml;
                }
            }
            catch (Exception ex)
            {
                // Any parse or processing error is logged, and the input text is returned
                // unchanged.
                Log.Error(ex);
                return xml;
            }
        }

        /// <summary>
        /// Add missing "FullPower" property and a value of "False" (to disable performance mode) to
        /// CefSharp browser based controls to keep identical visualization performance between updates.
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        private static string DisablePerformanceModeForLegacyBrowserControls(string xml)
        {
            // A null input is returned as null.
            if (xml == null)
                return null;

            try
            {
                using (var sr = new StringReader(xml))
                {
                    var root = XElement.Load(sr);

                    bool changed = false;
                    foreach (var child in root.Descendants())
                    {
                        // Matched by local name at any depth, in any namespace.
                        if (child.Name.LocalName != "ObdenixWebView" && child.Name.LocalName != "ObdenixWebWidget")
                        {
                            continue;
                        }
                        
                        // Add FullPower property if not available
                        var fullPowerAttr = child.Attribute("FullPower");
                        if (fullPowerAttr == null)
                        {
                            // Only a missing FullPower is added. An existing value, including
                            // "True", is kept.
                            child.SetAttributeValue("FullPower", "False");
                            changed = true;
                        }
                    }

                    // The text is reserialized only when a control changed. Errors are logged, and
                    // the input is returned.
                    return changed ? root.ToString() : xml;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return xml;
            }
        }

        /// <summary>
        /// Update "IconPosition" and "Align" properties with missing text (set to TextLeft) and Center (Because of IconPosition: None).
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        private static string UpdateButtonIconPositionAndPaddings(string xml)
        {
            // Applies the icon position and alignment rules to top-level buttons and to buttons
            // inside item control and tile templates.
            using (var reader = new StringReader(xml))
            {
                var doc = XElement.Load(reader);
                var xmlns = doc.GetDefaultNamespace();

                var controlsNs = "using:Obdenix.Runtime.Controls";

                foreach (var screen in doc.Elements(xmlns + "Screen"))
                {
                    var view = screen.Element(xmlns + "View");
                    if (view == null)
                        continue;

                    // Walks direct children of the View's first element. Templates are searched at
                    // any depth by the helper.
                    foreach (var child in view.Elements().First().Elements())
                    {
                        if (child.Name.LocalName == "ObdenixItemsControl")
                        {
                            var itemTemplate = child.Element(XName.Get("ObdenixItemsControl.ItemTemplate", controlsNs));
                            if (itemTemplate != null)
                            {
                                var dataTemplate = itemTemplate.Element(XName.Get("DataTemplate",
                                    @"http://schemas.microsoft.com/winfx/2006/xaml/presentation"));
                                if (dataTemplate != null)
                                {
                                    CenterButtonIconPositionInDataTemplate(dataTemplate, controlsNs);
                                }
                            }

                            var resources = child.Element(XName.Get("ObdenixItemsControl.Resources", controlsNs));
                            if (resources != null)
                            {
                                foreach (var template in resources.Elements(XName.Get("DataTemplate",
                                    @"http://schemas.microsoft.com/winfx/2006/xaml/presentation")))
                                {
                                    var grid = template.Element(XName.Get("Grid",
                                        @"http://schemas.microsoft.com/winfx/2006/xaml/presentation"));

                                    if (grid != null)
                                    {
                                        CenterButtonIconPositionInDataTemplate(grid, controlsNs);
                                    }
                                }
                            }
                        }

                        if (child.Name.LocalName == "ObdenixTile")
                        {
                            var grid = child.Element(XName.Get("Grid",
                                @"http://schemas.microsoft.com/winfx/2006/xaml/presentation"));
                            if (grid != null)
                            {
                                CenterButtonIconPositionInDataTemplate(grid, controlsNs);
                            }

                            var resources = child.Element(XName.Get("ObdenixTile.Resources", controlsNs));
                            if (resources != null)
                            {
                                foreach (var template in resources.Elements(XName.Get("DataTemplate",
                                    @"http://schemas.microsoft.com/winfx/2006/xaml/presentation")))
                                {
                                    var templateGrid = template.Element(XName.Get("Grid",
                                        @"http://schemas.microsoft.com/winfx/2006/xaml/presentation"));

                                    if (templateGrid != null)
                                    {
                                        CenterButtonIconPositionInDataTemplate(templateGrid, controlsNs);
                                    }
                                }
                            }
                        }

                        // For example, IconPosition "Right" with Text "Go" and no Align gets
                        // Align="Center" and then IconPosition "TextRight". With Align "Left", the
                        // value stays "Right".
                        if (child.Name.LocalName == "ObdenixButton")
                        {
                            var iconPositionAttribute = child.Attribute("IconPosition");
                            var alignAttribute = child.Attribute("Align");
                            var textAttribute = child.Attribute("Text");
                            
                            // Buttons without IconPosition are left completely unchanged, and no
                            // Align is added to them.
                            if (iconPositionAttribute != null)
                            {
                                //If iconPosition center is used, change it to TextLeft
                                if (iconPositionAttribute.Value == "Center")
                                {
                                    // This runs before the Align default, so a former "Center" can
                                    // end up as "TextLeft" whatever the text is.
                                    iconPositionAttribute.Value = "TextLeft";
                                }
                                
                                //Add align value = center if not set
                                if (alignAttribute == null)
                                {
                                    // The attribute is read again, so the Center comparison below
                                    // sees the value just added.
                                    child.SetAttributeValue("Align", "Center");
                                    alignAttribute = child.Attribute("Align");
                                }

                                //Add iconPosition = textLeft if it's not set yet
                                if (textAttribute == null || textAttribute.Value.IsNullOrEmpty())
                                {
                                    // A button with empty or missing Text always ends up with
                                    // "TextLeft", whatever position it had before.
                                    iconPositionAttribute.Value = "TextLeft";
                                }
                                //IconPosition was set inside the data template, align should be set too
                                else if ((string)alignAttribute == "Center")
                                {
                                    if ((string)iconPositionAttribute == "Left")
                                    {
                                        iconPositionAttribute.Value = "TextLeft";
                                    }

                                    if ((string)iconPositionAttribute == "Right")
                                    {
                                        iconPositionAttribute.Value = "TextRight";
                                    }
                                }

                            }
                        }
                    }
                }

                return doc.ToString();
            }
        }
        
        /// <summary>
        /// Applies the same rules to every ObdenixButton found at any depth inside the given
        /// template.
        /// </summary>
        private static void CenterButtonIconPositionInDataTemplate(XElement dataTemplate, string controlsNs)
        {
            // Only buttons in the controls namespace are matched.
            foreach (var button in dataTemplate.Descendants(XName.Get("ObdenixButton", controlsNs)))
            {
                var iconPositionAttribute = button.Attribute("IconPosition");
                var alignAttribute = button.Attribute("Align");
                var textAttribute = button.Attribute("Text");
                
                // Buttons without IconPosition stay unchanged. For example, IconPosition "Left"
                // with Text "OK" and no Align gets Align="Center" and then "TextLeft".
                if (iconPositionAttribute != null)
                {
                    //If iconPosition center is used, change it to TextLeft
                    if (iconPositionAttribute.Value == "Center")
                    {
                        iconPositionAttribute.Value = "TextLeft";
                    }
                    
                    //Add align value = center if not set
                    if (alignAttribute == null)
                    {
                        button.SetAttributeValue("Align", "Center");
                        alignAttribute = button.Attribute("Align");
                    }
                    
                    //Add iconPosition = textLeft if it's not set yet
                    if (textAttribute == null || textAttribute.Value.IsNullOrEmpty())
                    {
                        iconPositionAttribute.Value = "TextLeft";
                    }
                    //IconPosition was set inside the data template, align should be set too
                    else if ((string)alignAttribute == "Center")
                    {
                        if ((string)iconPositionAttribute == "Left")
                        {
                            iconPositionAttribute.Value = "TextLeft";
                        }
                        if ((string)iconPositionAttribute == "Right")
                        {
                            iconPositionAttribute.Value = "TextRight";
                        }
                    }
                    
                }
            }
        }
        
        /// <summary>
        /// Updates all old controls by adding "Old" to their name and the wrapper element name, so they are still backward compatible
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        private static string UpdateOldCheckboxRadioButtonAndToggleToSupportOldControls(string xml)
        {
            // Renames toggle switch, radio button and check box controls that are not flagged as
            // new to their Old element names, at the top level and inside tile and item control
            // templates.
            using (var reader = new StringReader(xml))
            {
                var doc = XElement.Load(reader);
                var xmlns = doc.GetDefaultNamespace();

                var controlsNs = "using:Obdenix.Runtime.Controls";

                foreach (var screen in doc.Elements(xmlns + "Screen"))
                {
                    var view = screen.Element(xmlns + "View");
                    if (view == null)
                        continue;

                    //Find every form element
                    var names = new Dictionary<string, string>()
                    {
                        { "ObdenixToggleSwitch", "ObdenixToggleSwitchOld" },
                        { "ObdenixRadioButton", "ObdenixRadioButtonOld" },
                        { "ObdenixCheckBox", "ObdenixCheckBoxOld" }
                    };

                    // ToList takes a snapshot, because ReplaceWith changes the sibling list during
                    // the loop.
                    foreach (var element in view.Elements().First().Elements().ToList())
                    {
                        // Only the three mapped names are renamed. All other elements fall through
                        // to the container search below.
                        if (names.TryGetValue(element.Name.LocalName, out string name))
                        {
                            // All controls were marked with the "IsNewControl" flag
                            // If you load an old visu, this flag will be set to "empty string", to make it clear that it is NOT a new control
                            var testAttribute = element.Attribute("IsNewControl");
                            // A missing or empty IsNewControl marks the control as old.
                            if (testAttribute == null || testAttribute.Value.IsNullOrEmpty())
                            {
                                // The new element is in the controls namespace and receives only
                                // the attributes. Child nodes of the original element are not
                                // carried over.
                                var newElement = new XElement((XNamespace)controlsNs + name,
                                    element.Attributes());
                                // ReplaceWith puts the new element in the same position among its
                                // siblings.
                                element.ReplaceWith(newElement);
                            }
                        }
                        else
                        {
                            //Find form element in container elements and item controls
                            switch (element.Name.LocalName)
                            {
                                //Find form elements in DataTemplates and Resources
                                case "ObdenixTile":
                                {
                                    // A tile's Grid and the Grids of its resource templates are
                                    // searched, both through UpdateOldControlsInDataTemplate.
                                    var grid = element.Element(XName.Get("Grid", @"http://schemas.microsoft.com/winfx/2006/xaml/presentation"));
                                    if (grid != null)
                                    {
                                        UpdateOldControlsInDataTemplate(grid, controlsNs);
                                    }

                                    var resources = element.Element(XName.Get("ObdenixTile.Resources", controlsNs));
                                    if (resources != null)
                                    {
                                        // The templates are snapshotted with ToList before the
                                        // Grids inside them are changed.
                                        foreach (var template in resources.Elements(XName.Get("DataTemplate", @"http://schemas.microsoft.com/winfx/2006/xaml/presentation")).ToList())
                                        {
                                            var templateGrid = template.Element(XName.Get("Grid", @"http://schemas.microsoft.com/winfx/2006/xaml/presentation"));

                                            if (templateGrid != null)
                                            {
                                                UpdateOldControlsInDataTemplate(templateGrid, controlsNs);
                                            }
                                        }
                                    }

                                    break;
                                }

                                //Find form elements in ItemTemplates and Resources
                                case "ObdenixItemsControl":
                                {
                                    // Item controls are searched through the item template's
                                    // DataTemplate and through the Grids of their resource
                                    // templates.
                                    var itemTemplate = element.Element(XName.Get("ObdenixItemsControl.ItemTemplate", controlsNs));
                                    if (itemTemplate != null)
                                    {
                                        var dataTemplate = itemTemplate.Element(XName.Get("DataTemplate", @"http://schemas.microsoft.com/winfx/2006/xaml/presentation"));
                                        if (dataTemplate != null)
                                        {
                                            UpdateOldControlsInDataTemplate(dataTemplate, controlsNs);
                                        }
                                    }

                                    var resources = element.Element(XName.Get("ObdenixItemsControl.Resources", controlsNs));
                                    if (resources != null)
                                    {
                                        foreach (var template in resources.Elements(XName.Get("DataTemplate", @"http://schemas.microsoft.com/winfx/2006/xaml/presentation")))
                                        {
                                            var grid = template.Element(XName.Get("Grid", @"http://schemas.microsoft.com/winfx/2006/xaml/presentation"));

                                            if (grid != null)
                                            {
                                                UpdateOldControlsInDataTemplate(grid, controlsNs);
                                            }
                                        }
                                    }

                                    break;
                                }
                            }
                        }
                    }
                }

                return doc.ToString();
            }
        }
        
        /// <summary>
        /// Updates all old controls inside of a data template
        /// </summary>
        /// <param name="dataTemplate"></param>
        /// <param name="controlsNs"></param>
        private static void UpdateOldControlsInDataTemplate(XElement dataTemplate, string controlsNs)
        {
            // The same three name pairs as the top-level rename.
            var names = new Dictionary<string, string>();
            names.Add("ObdenixToggleSwitch", "ObdenixToggleSwitchOld");
            names.Add("ObdenixCheckBox", "ObdenixCheckBoxOld");
            names.Add("ObdenixRadioButton", "ObdenixRadioButtonOld");
            
            // Each pair is replaced in a separate pass over the template.
            foreach (var walk in names)
            {
                ReplaceOldControlInDataTemplate(dataTemplate, controlsNs, walk.Key, walk.Value);
            }
        }

        /// <summary>
        /// Replaces the new control with the old one, so it is backward compatible. This is done by adding the "Old" at the end, of the wrapping element name
        /// </summary>
        /// <param name="dataTemplate"></param>
        /// <param name="controlsNs"></param>
        /// <param name="currentName"></param>
        /// <param name="oldName"></param>
        private static void ReplaceOldControlInDataTemplate(XElement dataTemplate, string controlsNs, string currentName, string oldName)
        {
            // ToList takes a snapshot, because replacing controls changes the tree that
            // Descendants would still be walking.
            foreach (var control in dataTemplate.Descendants(XName.Get(currentName, controlsNs)).ToList())
            {
                var testAttribute = control.Attribute("IsNewControl");

                // All controls were marked with the "IsNewControl" flag
                // If you load an old visu, this flag will be set to "empty string", to make it clear that it is NOT a new control
                if (testAttribute == null || testAttribute.Value.IsNullOrEmpty())
                {
                    // As at the top level, the new element keeps only the attributes of the
                    // replaced control, in the controls namespace.
                    var newControl = new XElement((XNamespace)controlsNs + oldName, control.Attributes());
                    control.ReplaceWith(newControl);
                }
            }
        }
    }
}
