/*
 * Rewrites loaded package data so older content fits the current designer model. One step works on
 * the raw JSON tree and returns it re-serialized, normalizing button icon placement on screen
 * controls and inside list and tile templates. Other steps work on JSON connection data: one moves
 * an MQTT certificate path into the thumbprint property, and one drops Excel bridge connections
 * with a warning. The last two work on the deserialized connection collection, turning that stored
 * file name into a real certificate thumbprint and switching TLS on wherever a thumbprint is
 * present.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json.Linq;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.ExitPoints;

public static partial class PackageLoadingExitPoints
{
    /// <summary>
    /// Walks Screens, then each screen's Controls, and applies one icon rule to every ButtonInfo
    /// found at that level, in a list or tile control's Template, or in its RuleBasedTemplates. A
    /// button is touched only if it has IconPosition. Example: IconPosition "Right", no Align, Text
    /// "OK" gives Align 2 and "TextRight". With empty Text it becomes "TextLeft". With Align 1 and
    /// text, "Right" stays unchanged.
    /// </summary>
    private static string UpdateButtonIconPositionAndPaddings(JObject jsonObject)
    {
        // A missing or non-array Screens leaves the document unchanged, apart from
        // re-serialization.
        if (jsonObject.SelectToken("Screens") is JArray screens)
            foreach (var screen in screens)
            {
                if (screen.SelectToken("Controls") is JArray controls && controls.Count != 0)
                    foreach (var control in controls.Children<JObject>())
                    {
                        // Only these three container types carry nested templates whose buttons
                        // need the same rewrite.
                        if ((string)control.SelectToken("ControlTypeName") is "ListView2Info" or "TileView2Info"
                            or "TileInfo")
                        {
                            // The template is dereferenced without a null check, so these control
                            // types are expected to always carry a Template.
                            var template = control.SelectToken("Template");
                            if (template.SelectToken("Controls") is JArray templateControls && templateControls.Count > 0)
                                foreach (var templateControl in templateControls.Children<JObject>())
                                {
                                    if ((string)templateControl.SelectToken("ControlTypeName") == "ButtonInfo")
                                    {
                                        // These tokens are captured before any write, so the
                                        // Left/Right checks below compare against the original
                                        // IconPosition even after a "Center" rewrite.
                                        var iconPosition = templateControl.SelectToken("IconPosition");
                                        var align = templateControl.SelectToken("Align");
                                        var text = templateControl.SelectToken("Text");
                                        if (iconPosition != null)
                                        {
                                            if (iconPosition.ToString() == "Center") templateControl["IconPosition"] = "TextLeft";
                                            // A missing Align is taken as 2, the only alignment
                                            // under which Left and Right are remapped.
                                            if (align == null) { templateControl["Align"] = 2; align = templateControl.SelectToken("Align"); }
                                            // A button without text always gets "TextLeft",
                                            // whatever its old position or alignment.
                                            if (text == null || string.IsNullOrEmpty(text.ToString()))
                                                templateControl["IconPosition"] = "TextLeft";
                                            else if (align != null && align.Value<int>() == 2)
                                            {
                                                if ((string)iconPosition == "Left") templateControl["IconPosition"] = "TextLeft";
                                                if ((string)iconPosition == "Right") templateControl["IconPosition"] = "TextRight";
                                            }
                                        }
                                    }
                                }

                            // Each rule-based template holds its own control list, which is
                            // rewritten exactly like the default template.
                            if (control.SelectToken("RuleBasedTemplates") is JArray ruleBasedTemplates && ruleBasedTemplates.Count > 0)
                                foreach (var templateRule in ruleBasedTemplates)
                                    if (((JObject)templateRule).SelectToken("Template").SelectToken("Controls") is JArray
                                        ruleTemplateControls && ruleTemplateControls.Count > 0)
                                        foreach (var templateControl in ruleTemplateControls.Children<JObject>())
                                        {
                                            if ((string)templateControl.SelectToken("ControlTypeName") == "ButtonInfo")
                                            {
                                                var iconPosition = templateControl.SelectToken("IconPosition");
                                                var align = templateControl.SelectToken("Align");
                                                var text = templateControl.SelectToken("Text");
                                                if (iconPosition != null)
                                                {
                                                    if (iconPosition.ToString() == "Center") templateControl["IconPosition"] = "TextLeft";
                                                    if (align == null) { templateControl["Align"] = 2; align = templateControl.SelectToken("Align"); }
                                                    if (text == null || string.IsNullOrEmpty(text.ToString()))
                                                        templateControl["IconPosition"] = "TextLeft";
                                                    else if (align != null && align.Value<int>() == 2)
                                                    {
                                                        if ((string)iconPosition == "Left") templateControl["IconPosition"] = "TextLeft";
                                                        if ((string)iconPosition == "Right") templateControl["IconPosition"] = "TextRight";
                                                    }
                                                }
                                            }
                                        }
                        }

                        // This check also runs for list and tile controls, but it matches only
                        // when the control itself is a button.
                        if ((string)control.SelectToken("ControlTypeName") == "ButtonInfo")
                        {
                            var iconPosition = control.SelectToken("IconPosition");
                            var align = control.SelectToken("Align");
                            var text = control.SelectToken("Text");
                            if (iconPosition != null)
                            {
                                // "Center" is mapped to "TextLeft" first. The Left/Right checks
                                // read the original value, so they never undo it.
                                if (iconPosition.ToString() == "Center") control["IconPosition"] = "TextLeft";
                                if (align == null)
                                {
                                    control["Align"] = 2;
                                    // Align is read again after the default is written, so a root
                                    // button that had no Align still gets its Left/Right mapping.
                                    // The template branches read Align again in the same way, so
                                    // their buttons get the same mapping.
                                    align = control.SelectToken("Align");
                                }

                                if (text == null || string.IsNullOrEmpty(text.ToString()))
                                    control["IconPosition"] = "TextLeft";
                                else if (align != null && align.Value<int>() == 2)
                                {
                                    if ((string)iconPosition == "Left") control["IconPosition"] = "TextLeft";
                                    if ((string)iconPosition == "Right") control["IconPosition"] = "TextRight";
                                }
                            }
                        }
                    }
            }

        // Returns the whole tree as indented JSON text, because JToken.ToString formats with
        // indentation by default.
        return jsonObject.ToString();
    }

    /// <summary>
    /// Descends two levels: the properties of connections, then the children of each property's
    /// value. Every MQTT connection object found there has CertificatePath moved into
    /// CertificateThumbprint.
    /// </summary>
    private static void RenameMqttCertificatePathProperty(JObject connections)
    {
        foreach (var jToken in connections.Children().Children())
        {
            // Objects that already have CertificateThumbprint are skipped, so running the step
            // twice does not overwrite a converted value.
            if (jToken is JObject jObject && jObject.Value<string>("ElementTypeName").Contains("MqttConnectionInfo") &&
                !jObject.ContainsKey("CertificateThumbprint"))
            {
                // The value is copied as is, even if null, and the old key is then removed.
                var certificatePath = jObject.Value<string>("CertificatePath");
                jObject.Add("CertificateThumbprint", certificatePath);
                jObject.Remove("CertificatePath");
            }
        }
    }

    /// <summary>
    /// Finds every token at any depth whose ElementTypeName names the Excel bridge connection type
    /// and removes each match's parent token.
    /// </summary>
    private static void RemoveBridgeConnections(JObject obj)
    {
        bool showWarning = false;
        // The matches are copied into a list first, because removing tokens while SelectTokens is
        // still enumerating would change the tree under it.
        var bridge = obj.SelectTokens("$..[?(@.ElementTypeName == 'Obdenix.Designer.ConnectionManager.ExcelBridgeConnectionInfo')]")
            .ToList();
        for (var index = 0; index < bridge.Count; index++)
        {
            bridge[index].Parent.Remove();
            showWarning = true;
        }

        // The warning is raised once, however many connections were removed. It goes to the
        // loading summary when one is active, otherwise to a message box.
        if (showWarning)
        {
            if (LoadingSummary.Current != null)
                LoadingSummary.Current.AddWarning(ResourcesHelper.GetValue("_General_ObdenixBridgeIsNoLongerSupported_Therefore_ObdenixBridge"));
            else
                MessageBoxHelper.ShowWarning(MainWindow.Current, ResourcesHelper.GetValue("_General_ObdenixBridgeIsNoLongerSupported_Therefore_ObdenixBridge"));
        }
    }

    /// <summary>
    /// For each MQTT connection, treats CertificateThumbprint as a file name inside the extracted
    /// package folder, which is the value moved there from CertificatePath. If that file exists, it
    /// opens the certificate and stores the real thumbprint.
    /// </summary>
    private static void MqttCertificatePathToThumbprint(ConnectionInfoCollection connections, string password, string tempPackageFolderPath)
    {
        foreach (var itm in connections)
        {
            if (itm is MqttConnectionInfo c)
            {
                // Connections without a certificate are left alone.
                if (string.IsNullOrEmpty(c.CertificateThumbprint)) continue;
                // If the stored value is an absolute path, Path.Combine returns it unchanged
                // instead of joining it to the package folder.
                var certificatePath = Path.Combine(tempPackageFolderPath, c.CertificateThumbprint);
                // When no such file exists, the stored value stays as it was, so a value that is
                // already a thumbprint survives.
                if (File.Exists(certificatePath))
                {
                    // An empty password falls back to the key from CryptoHelper for opening the
                    // certificate file.
                    var obfuscationKey = string.IsNullOrEmpty(password) ? CryptoHelper.GetObfuscationKey() : password;
                    using var cert = new X509Certificate2(certificatePath, obfuscationKey);
                    c.CertificateThumbprint = cert.Thumbprint;
                }
            }
        }
    }

    /// <summary>
    /// Derives UseTls from the certificate setting, because any MQTT connection with a thumbprint
    /// needs TLS.
    /// </summary>
    private static void MqttLoadTlsOptions(ConnectionInfoCollection connections)
    {
        foreach (var itm in connections)
        {
            // UseTls is only ever set to true here, and connections without a thumbprint keep
            // their current value.
            if (itm is MqttConnectionInfo connection && !string.IsNullOrEmpty(connection.CertificateThumbprint))
                connection.UseTls = true;
        }
    }
}
