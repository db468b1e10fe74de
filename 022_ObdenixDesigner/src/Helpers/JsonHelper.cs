/*
 * Wraps Newtonsoft.Json for the designer's data. Packages, connection collections, model objects
 * and device API results are written and read with JsonSerializerSettings built by CreateSettings.
 * Those settings register the project's converters and, unless minify is set, the
 * UnderlyingNameContractResolver. Most read paths replace a null input with an empty string before
 * calling JsonConvert. DeserializeResult wraps every failure other than MessageException into a
 * MessageException, so callers handle one exception type. The Misc helpers strip whitespace, load
 * and save packages as files, and look up one value by JSONPath, returning a marker text instead
 * of throwing.
 */
using System.Linq;
using System.Text.RegularExpressions;

namespace Obdenix.Designer.Helpers {
    using DataModels;
    using Json;
    using Formatting = Newtonsoft.Json.Formatting;
    using JsonConverter = Newtonsoft.Json.JsonConverter;
    using JsonSerializerSettings = Newtonsoft.Json.JsonSerializerSettings;
    using NullValueHandling = Newtonsoft.Json.NullValueHandling;
    using ConnectionManager;
    using Core;
    using System;
    using System.IO;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Serialization;
    using Newtonsoft.Json.Linq;
    using Common.Exceptions;

    internal static class JsonHelper {

        #region PackageInfo

        /// <summary>
        /// The minify flag here only chooses indentation; both branches pass minify false to
        /// CreateSettings, so the contract resolver is applied either way.
        /// </summary>
        public static String SerializePackage(PackageInfo query, Boolean minify = false) {
            return JsonConvert.SerializeObject(query, minify ? CreateSettings(false, false) : CreateSettings(true, false));
        }

        public static String SerializePackage(PackageInfo query, JsonSerializerSettings settings) {
            return JsonConvert.SerializeObject(query, settings);
        }

        /// <summary>
        /// A one-argument call binds to this overload rather than the one below, because C# prefers
        /// the candidate that needs no default parameter filled in.
        /// </summary>
        public static PackageInfo DeserializePackage(String json) {
            return DeserializeModel<PackageInfo>(json);
        }

        public static PackageInfo DeserializePackage(String json, Boolean minified = false) {
            return DeserializeModel<PackageInfo>(json, minified ? CreateSettings(false, false) : CreateSettings(true, false));
        }

        public static PackageInfo DeserializePackage(String json, JsonSerializerSettings settings) {
            return DeserializeModel<PackageInfo>(json, settings);
        }
        
        #endregion PackageInfo

        #region ConnectionInfo

        /// <summary>
        /// Connections are always written indented, and read back below through DeserializeObject
        /// with unindented settings.
        /// </summary>
        public static String SerializeConnections(ConnectionInfoCollection connectionCollection) {
            return JsonConvert.SerializeObject(connectionCollection, CreateSettings(true, false));
        }

        public static ConnectionInfoCollection DeserializeConnections(String json) {
            return DeserializeObject<ConnectionInfoCollection>(json);
        }

        #endregion ConnectionInfo

        #region InfoObject

        public static String SerializeModel<TModel>(TModel model) where TModel : InfoObject {
            return JsonConvert.SerializeObject(model, CreateSettings(false, false));
        }

        /// <summary>
        /// These non-generic variants let callers choose the target type at run time, and the
        /// caller has to cast the returned object.
        /// </summary>
        public static object DeserializeModel(String json, Type type) {
            return JsonConvert.DeserializeObject(json ?? String.Empty, type, CreateSettings(false, false));
        }

        public static object DeserializeModel(String json, JsonSerializerSettings settings, Type type) {
            return JsonConvert.DeserializeObject(json ?? String.Empty, type, settings.GetOrThrowIfNull(nameof(settings)));
		}

        public static TModel DeserializeModel<TModel>(String json) where TModel : InfoObject {
            return JsonConvert.DeserializeObject<TModel>(json ?? String.Empty, CreateSettings(false, false));
        }

        public static TModel DeserializeModel<TModel>(String json, JsonSerializerSettings settings) where TModel : InfoObject {
            return JsonConvert.DeserializeObject<TModel>(json ?? String.Empty, settings.GetOrThrowIfNull(nameof(settings)));
        }

        #endregion InfoObject

        #region Objects

        /// <summary>
        /// format toggles indentation only; minify stays false, so the contract resolver is still
        /// used.
        /// </summary>
        public static String SerializeObject(Object value, Boolean format = false) {
            return JsonConvert.SerializeObject(value, CreateSettings(format, false));
        }

        public static T DeserializeObject<T>(String json) {
            return DeserializeObject<T>(json ?? String.Empty, CreateSettings(false, false));
        }

        public static T DeserializeObject<T>(String json, JsonSerializerSettings settings) {
            return JsonConvert.DeserializeObject<T>(json ?? String.Empty, settings.GetOrThrowIfNull(nameof(settings)));
        }

        #endregion Objects

        #region JsonResult

        /// <summary>
        /// The one-argument form sets throwException to true, so the result's HandleError is run.
        /// </summary>
        public static JsonResult DeserializeResult(String json) {
            return DeserializeResult(json ?? String.Empty, true);
        }

        public static JsonResult DeserializeResult(String json, Boolean throwException) {
            return DeserializeResult<JsonResult>(json ?? String.Empty, throwException, CreateSettings(false, false));
        }

        public static T DeserializeResult<T>(String json) where T : JsonResult {
            // CreateSettings() with its default arguments gives the same settings as the
            // CreateSettings(false, false) used by the sibling overloads.
            return DeserializeResult<T>(json ?? String.Empty, true, CreateSettings());
        }

        public static T DeserializeResult<T>(String json, Boolean throwException) where T : JsonResult {
            return DeserializeResult<T>(json ?? String.Empty, throwException, CreateSettings(false, false));
        }

        public static T DeserializeResult<T>(String json, Boolean throwException, JsonSerializerSettings settings) where T : JsonResult {
            try {
                // An empty input yields a null model, which the null-conditional call below passes
                // to the caller without running HandleError.
                T model = JsonConvert.DeserializeObject<T>(json ?? String.Empty, settings.GetOrThrowIfNull(nameof(settings)));
                if (throwException) {
                    // HandleError runs only when the caller asks for it; a MessageException raised
                    // from it is rethrown unchanged by the first catch rather than wrapped.
                    model?.HandleError();
                }
                return model;
            }
            catch (MessageException) {
                // Pass through
                throw;
            }
            catch (Exception exc) {
                // Unknown configuration error => Wrap in one single exception
                throw new MessageException(ResourcesHelper.GetValue("JsonHelper_UnableToProcessDeviceAPIResult_"), exc);
            }
        }
        #endregion JsonResult

        #region Misc

        /// <summary>
        /// Creates JSON serializer settings used to serialize PackageInfo object
        /// </summary>
        /// <param name="format"></param>
        /// <param name="minify"></param>
        /// <returns></returns>
        public static JsonSerializerSettings CreateSettings(Boolean format = false, Boolean minify = false) {
            // A new settings object is built on each call, so a caller may add converters or
            // change options without affecting other calls. Null-valued properties are left out
            // when writing.
            JsonSerializerSettings settings = new JsonSerializerSettings() {
                NullValueHandling = NullValueHandling.Ignore,
                Formatting = format ? Formatting.Indented : Formatting.None
            };
            // Newtonsoft checks converters in list order and uses the first whose CanConvert
            // accepts the type, so this order matters if two converters claim overlapping types.
            settings.Converters.Add(new ControlInfoConverter());
            settings.Converters.Add(new DataElementInfoConverter());
            settings.Converters.Add(new FlowTriggerInfoConverter());
            settings.Converters.Add(new FlowStepInfoConverter());
            settings.Converters.Add(new WebAuthInfoConverter());
            settings.Converters.Add(new ResourceInfoConverter());
            settings.Converters.Add(new SfChartAxisInfoConverter());
            settings.Converters.Add(new SfChartSeriesInfoConverter());
            settings.Converters.Add(new QueryListElementAppliedStepInfoConverter());
            settings.Converters.Add(new OpcUaListElementCommunicationInfoConverter());
            settings.Converters.Add(new JSON.DirectoryX509Certificate2JsonConverter());

            // With minify true no contract resolver is set, so property handling falls back to
            // Newtonsoft's default resolver.
            if (!minify) {
                settings.ContractResolver = new UnderlyingNameContractResolver();
            }
            return settings;
        }

        /// <summary>
        /// Compresses JSON and removes whitespaces
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static String Minify(String json) {
            // The first alternative captures a whole quoted string into group 1, honouring
            // backslash escapes; the second matches whitespace runs, where group 1 is empty.
            // Replacing with $1 keeps strings and drops the whitespace, so { "a b": 1 } becomes
            // {"a b":1}.
            return Regex.Replace(json ?? String.Empty, "(\"(?:[^\"\\\\]|\\\\.)*\")|\\s+", "$1");
        }

        /// <summary>
        /// Loads a package from local file
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns>null if no file was loaded</returns>
        public static PackageInfo LoadPackageFromFile(String filePath) {
            // A blank path or a missing file returns null; read or parse errors from an existing
            // file are not caught here.
            if (!String.IsNullOrWhiteSpace(filePath) && File.Exists(filePath)) {
                String json = File.ReadAllText(filePath);
                // This uses the one-argument DeserializePackage, so the file is read with
                // unindented settings and the contract resolver.
                return DeserializePackage(json);
            }
            return null;
        }

        public static PackageInfo SavePackageToFile(String filePath, PackageInfo query) {
            if (!String.IsNullOrWhiteSpace(filePath)) {
                // The package is written indented through the default minify false, and
                // File.CreateText creates or overwrites the file. The method returns null whether
                // or not anything was written.
                String json = SerializePackage(query);
                using (StreamWriter file = File.CreateText(filePath)) {
                    file.Write(json);
                }
            }
            return null;
        }

        public static string GetStringValueForJsonPath(String json, String path, String errorText = null) {
            try {
                if (!String.IsNullOrWhiteSpace(json) && !String.IsNullOrWhiteSpace(path)) {
                    JObject jObject;
                    // DateParseHandling.None keeps date-like strings as plain strings, so the
                    // value returned is the text from the document rather than a reformatted date.
                    // JObject.Load throws a JsonException when the root is not an object, and the
                    // catch turns that into errorText.
                    using (Newtonsoft.Json.JsonTextReader reader = new Newtonsoft.Json.JsonTextReader(new StringReader(json)) { DateParseHandling = Newtonsoft.Json.DateParseHandling.None }) {
                        jObject = JObject.Load(reader);
                        // Reading to the end makes trailing content after the root object fail the
                        // whole lookup instead of being ignored.
                        while (reader.Read()) {
                            // Content after the object other than a comment throws in the reader
                        }
                    }
                    // SelectToken takes a JSONPath. For {"a":{"b":5}} and the path a.b, the token
                    // is the integer 5 and the method returns "5". No match gives null and falls
                    // through to errorText.
                    JToken token = jObject.SelectToken(path);
                    if (token != null && _validTokenTypes.Contains(token.Type)) {
                        String value = token.Value<String>(); // Only simple types
                        return value;
                    }
                }
            }
            catch (JsonException) {
                // Ignore JSON parsing errors
            }
            // This is reached on blank input, an unmatched path, a non-scalar token or a JSON
            // error; a caller-supplied errorText replaces the default marker.
            return errorText ?? "#ERROR#";
        }

        /// <summary>
        /// These are the scalar token kinds that can be read as a string. Null, Object, Array and
        /// other kinds are left out, so they produce errorText.
        /// </summary>
        private static JTokenType[] _validTokenTypes = new JTokenType[] {
            JTokenType.String,
            JTokenType.Integer,
            JTokenType.Float,
            JTokenType.Guid,
            JTokenType.Boolean,
            JTokenType.Uri,
            JTokenType.TimeSpan,
            JTokenType.Date,
            JTokenType.Bytes
        };
        #endregion

    }

}
