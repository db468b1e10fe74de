/*
 * Reads parts of an uploaded zip package: the manifest XML, a validation pass over the flow
 * project XML, the thumbnail image, and an optional JSON file whose elements become upload-defined
 * variables. Each method opens its own entry from a ZipArchive the caller owns and leaves the
 * archive open. GetObdenixJson returns the model that GetUploadDefinedVariables consumes, and
 * GetFlowProjectErrors reports expected gaps through its out string instead of throwing.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.IO.Compression;
using System.IO;
using Obdenix.HUB.Common.Models;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Obdenix.HUB.Common
{
    public static class PackageHelper
    {
        /// <summary>
        /// Needs an entry at exactly the path Manifest.xml; each child element is looked up in the
        /// manifest namespace, and a missing one yields null for that field rather than an error.
        /// </summary>
        public static PbmxManifest GetPackageManifest(ZipArchive archive)
        {
            using (var entryStream = archive.GetEntry("Manifest.xml").Open())
            {
                var doc = XDocument.Load(entryStream);
                var ns = (XNamespace)"http://schemas.wellano-software.com/pbmx/2015/manifest";

                var c = doc.Elements(ns + "Manifest");
                var id = c.Elements(ns + "ID").FirstOrDefault()?.Value;
                var createdDesignerVersion = c.Elements(ns + "CreatedDesignerVersion").FirstOrDefault()?.Value;
                var version = c.Elements(ns + "Version").FirstOrDefault()?.Value;
                var title = c.Elements(ns + "Title").FirstOrDefault()?.Value;
                var description = c.Elements(ns + "Description").FirstOrDefault()?.Value;
                var resolution = c.Elements(ns + "Resolution").FirstOrDefault()?.Value;

                return new PbmxManifest(id, createdDesignerVersion, version, title, description, resolution);
            }
        }

        /// <summary>
        /// Returns true when the project passes, with error set to an empty string, and false with
        /// a message from the first check that fails.
        /// </summary>
        public static bool GetFlowProjectErrors(ZipArchive archive, out string error)
        {
            const string obdenixFileName = "Obdenix.xml";
            const string obdenixXmlns = "http://schemas.wellano-software.com/pbmx/2015";
            const string obdenixElementName = "Obdenix";
            const string flowsElementName = "Flows";
            const string flowElementName = "Flow";
            const string stepsElementName = "Steps";

            // Checked first, so a missing file gives a readable message instead of an exception
            // from Open.
            if (archive.GetEntry(obdenixFileName) == null)
            {
                error = $"{obdenixFileName} could not be found in the uploaded flow project.";
                return false;
            }

            using (var entryStream = archive.GetEntry(obdenixFileName).Open())
            {
                var doc = XDocument.Load(entryStream);
                var ns = (XNamespace)obdenixXmlns;

                // A missing root or Flows element leaves flows null, which is handled the same as
                // an empty list.
                var flows = doc.Element(ns + obdenixElementName)?.Element(ns + flowsElementName)?.Elements(ns + flowElementName);
                if (flows == null || !flows.Any())
                {
                    error = $"The uploaded flow project must contain at least one {flowElementName.ToLower()}.";
                    return false;
                }

                // One flow with a Steps child is enough, and an empty Steps element counts: flow A
                // without Steps and flow B with an empty Steps still pass.
                bool flowHasSteps = false;
                foreach (var flow in flows)
                {
                    if (flow.Elements(ns + stepsElementName).Any())
                    {
                        flowHasSteps = true;
                        break;
                    }
                }

                if (!flowHasSteps)
                {
                    error = $"The uploaded flow project does not contain any {stepsElementName.ToLower()}.";
                    return false;
                }
            }
            error = string.Empty;
            return true;
        }

        /// <summary>
        /// Takes the first entry whose file name is Thumb.png in any folder, ignoring case; the
        /// archive must contain one. The returned stream is left positioned at its end, so the
        /// caller must set Position to 0 before reading and must dispose it.
        /// </summary>
        public static async Task<MemoryStream> GetThumbnail(ZipArchive archive)
        {
            using (var manifestStream = archive.Entries.FirstOrDefault(x => x.Name.Equals("Thumb.png", StringComparison.OrdinalIgnoreCase)).Open())
            {
                var ms = new MemoryStream();
                await manifestStream.CopyToAsync(ms);
                return ms;
            }
        }

        /// <summary>
        /// Returns null when Obdenix.json is absent; otherwise the entry is buffered in memory,
        /// read back as UTF-8 text and deserialized.
        /// </summary>
        public static ObdenixJson GetObdenixJson(ZipArchive archive)
        {
            var obdenixJsonEntry = archive.GetEntry("Obdenix.json");
            if (obdenixJsonEntry == null)
            {
                return null;
            }

            using (var entryStream = obdenixJsonEntry.Open())
            using (var ms = new MemoryStream())
            {
                entryStream.CopyTo(ms);
                // Rewind after copying, or ReadBytes would start at the end and return nothing.
                ms.Position = 0;
                using (var binaryReader = new BinaryReader(ms))
                {
                    var bytes = binaryReader.ReadBytes((int)ms.Length);
                    return JsonConvert.DeserializeObject<ObdenixJson>(System.Text.Encoding.UTF8.GetString(bytes));
                }
            }

        }

        /// <summary>
        /// Keeps only elements whose SetValueOnUpload is true and types each variable by the JSON
        /// kind of its Value; an element that is not a JSON object makes JObject.Parse throw.
        /// </summary>
        public static List<UploadDefinedVariable> GetUploadDefinedVariables(ObdenixJson obdenixJson)
        {
            var returnList = new List<UploadDefinedVariable>();
            foreach (var elem in obdenixJson.Data.Elements.Select(elem => elem.ToString()))
            {
                var definitionJson = elem ?? "";
                var jObject = JObject.Parse(definitionJson);

                jObject.TryGetValue("SetValueOnUpload", out var SetValueOnUploadJToken);
                // A missing flag counts as false.
                var setValueOnUpload = SetValueOnUploadJToken != null ? (bool)SetValueOnUploadJToken : false;
                if (setValueOnUpload)
                {
                    var uploadDefinedVariable = new UploadDefinedVariable();
                    uploadDefinedVariable.Name = jObject["Name"]?.Value<string>();

                    var valueJToken = jObject["Value"];
                    // String, boolean and numeric values map to String, Boolean and Number;
                    // integers and floats both become double, so 5 is stored as 5.0. A missing,
                    // null, array or object value falls back to an empty String.
                    if (valueJToken != null && valueJToken.Type == JTokenType.String)
                    {
                        uploadDefinedVariable.DesignerValue = valueJToken.Value<string>() ?? "";
                        uploadDefinedVariable.Type = ObdenixDatatypeEnum.String;
                    }
                    else if (valueJToken != null && valueJToken.Type == JTokenType.Boolean)
                    {
                        uploadDefinedVariable.DesignerValue = valueJToken.Value<bool>();
                        uploadDefinedVariable.Type = ObdenixDatatypeEnum.Boolean;
                    }
                    else if ((valueJToken != null && valueJToken.Type == JTokenType.Float) || (valueJToken != null && valueJToken.Type == JTokenType.Integer))
                    {
                        uploadDefinedVariable.DesignerValue = valueJToken.Value<double>();
                        uploadDefinedVariable.Type = ObdenixDatatypeEnum.Number;
                    }
                    else
                    {
                        uploadDefinedVariable.DesignerValue = "";
                        uploadDefinedVariable.Type = ObdenixDatatypeEnum.String;
                    }

                    // Booleans never get a constraint; a number takes the whole Constraint object
                    // as a NumberConstraint, while a string reads only its Values key.
                    if (uploadDefinedVariable.Type != ObdenixDatatypeEnum.Boolean
                        && jObject.ContainsKey("Constraint"))
                    {
                        JObject jCostraintObject = jObject["Constraint"] as JObject;
                        if (uploadDefinedVariable.Type == ObdenixDatatypeEnum.Number && jCostraintObject != null)
                        {
                            uploadDefinedVariable.Constraint = jCostraintObject.ToObject(typeof(NumberConstraint));
                        }
                        else if (uploadDefinedVariable.Type == ObdenixDatatypeEnum.String && jCostraintObject != null)
                        {
                            if (jCostraintObject.TryGetValue("Values", out var stringConstraintValues))
                            {
                                StringConstraint stringConstraint = new StringConstraint();
                                // A string Values is a regex pattern and an array is the list of
                                // allowed values: "Values": ["a","b"] fills Values, "Values":
                                // "^x$" fills Regex.
                                if (stringConstraintValues.Type == JTokenType.String)
                                {
                                    stringConstraint.Regex = stringConstraintValues.Value<string>();
                                }
                                else
                                {
                                    stringConstraint.Values = stringConstraintValues.Values<string>().ToList<string>();
                                }
                                // The constraint is attached only when the regex passes the blank
                                // check or the list holds at least one non-null value; a list of
                                // only nulls leaves Constraint unset.
                                if (!(StringExtensions.IsNullOrWhiteSpace(stringConstraint.Regex))
                                    || (stringConstraint.Values != null && stringConstraint.Values.Any(v => v != null) && stringConstraint.Values.Count > 0))
                                {
                                    uploadDefinedVariable.Constraint = stringConstraint;
                                }
                            }
                        }
                    }

                    // The variable is added whether or not it received a constraint.
                    returnList.Add(uploadDefinedVariable);
                }
            }

            return returnList;
        }
    }
}
