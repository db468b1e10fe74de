/*
 * Brings package data saved by older designer versions up to the current model at each stage of
 * loading: the manifest XML, the package JSON before and after deserialization, the package after
 * it is fully loaded, and the decrypted connections JSON before and after deserialization. Each
 * public hook compares the package's product version with a series of thresholds and runs every
 * migration for which that version is SmallerThan the threshold. An unknown version runs them all.
 * String-based steps pass the JSON text along, while object-based steps reparse it with GetJObject
 * and hand back serialized text, so each step sees what the step before it produced. Null input
 * leaves every hook without effect.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.Common.Core;
using Obdenix.Common.Core.Versioning;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.UI.Dialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Xml.Linq;

namespace Obdenix.Designer.ExitPoints
{
    /// <summary>
    /// Exit points for various package related loading or storing tasks.
    /// </summary>
    public static partial class PackageLoadingExitPoints
    {
        /// <summary>
        /// Being executed before the manifest gets deserialized.
        /// </summary>
        /// <param name="xml">The xml of the manifest.</param>
        /// <returns>The xml of the manifest to deserialize. Returns the originial xml if <paramref name="xml"/> is null.</returns>
        public static string BeforeDeserializingManifest(string xml)
        {
            // A null manifest is passed through untouched, and no theme is added.
            if (xml is null)
            {
                return xml;
            }

            // XElement.Parse throws XmlException for a malformed manifest; it is not caught here,
            // so the error reaches the caller.
            XElement root = XElement.Parse(xml);
            // Only direct children are searched, and by local name, so a Theme element in any
            // namespace matches and nested ones are ignored; the first match wins.
            XElement theme = root.Elements().FirstOrDefault(a => a.Name.LocalName.Equals("Theme", StringComparison.InvariantCulture));

            // A manifest without a theme gets one built for the Light theme, appended as the last
            // child of the root.
            if (theme == null)
            {
                theme = XElement.Parse(new ThemeInfo(UI.DesignerTemplates.PackageThemeService.Theme.Light.ToString()).ToXml());
                root.Add(theme);
            }
            else
            {
                try
                {
                    // The Theme element's text is expected to hold serialized theme XML. Parsing
                    // it here is only a check and the result is discarded, so valid text leaves
                    // the element exactly as it is.
                    XElement.Parse(theme.Value);
                }
                catch (System.Xml.XmlException)
                {
                    // Text that is not XML is treated as a bare theme name: the old element is
                    // removed, and a newly serialized one is appended at the end of the root in
                    // its place.
                    theme.Remove();

                    //Parse theme name from xml
                    string themeName = theme.Value.TrimEnd("Theme".ToCharArray());

                    // TrimEnd with a char array strips any trailing run of the characters T, h, e
                    // and m rather than the word as a unit, so "DarkTheme" gives "Dark". If
                    // building a ThemeInfo from that name throws anything, the inner catch falls
                    // back to a ThemeInfo built from null.
                    try
                    {
                        theme = XElement.Parse(new ThemeInfo(themeName).ToXml());
                    }
                    catch
                    {
                        theme = XElement.Parse(new ThemeInfo(null).ToXml());
                    }

                    root.Add(theme);
                }
            }

            // The result is the serialized tree, so its formatting can differ from the input even
            // when no theme was touched.
            return root.ToString();
        }

        /// <summary>
        /// Being executed before the package json gets deserialized.
        /// </summary>
        /// <param name="json">The json of the package.</param>
        /// <param name="version">The product version of the loaded package.</param>
        /// <param name="connectionsObject">All connections (relevant for version 2.15.0)</param>
        /// <returns>The package json to deserialize. Returns the original json if <paramref name="json"/> is null.</returns>
        public static string BeforeDeserializingPackageJson(string json, ProductVersion version, JObject connectionsObject)
        {
            // Null package JSON is returned before any version check.
            if (json is null)
            {
                return json;
            }

            // A null version means the package's age is unknown, so every migration block below
            // runs.
            bool versionIsKnown = version != null;

            // The blocks are independent: each runs when the version is SmallerThan its own
            // threshold, so an old package passes through many of them in the order written. Each
            // block consumes the text the previous one produced.
            if (!versionIsKnown || version.SmallerThan(new ProductVersion(1, 0, 32, 0)))
            {
                // These two steps are regex rewrites on the raw text and must run before the text
                // is parsed into jsonObject, which the rest of this block works on.
                json = ReplaceResourceInfo(json);
                json = ReplaceSamplingInterval(json);

                JObject jsonObject = GetJObject(json);

                // ReplaceS7LegacyStructure changes jsonObject and also returns its serialization,
                // so json is current again before RearrangeScreenTimers receives both forms.
                json = ReplaceS7LegacyStructure(jsonObject);

                RearrangeScreenTimers(json, jsonObject);
                // The results of these three calls are not assigned, so whatever they do to
                // jsonObject reaches json only through the serialization at the end of the block.
                ChangeUriToResourceBased(jsonObject);
                ControlCleanUp(jsonObject);
                DataSourceCleanUp(jsonObject);

                json = jsonObject.ToString();
            }

            if (!versionIsKnown || version.SmallerThan(new ProductVersion(2, 0, 0, 0)))
            {
                json = MoveOldRulesToConditionalFormattingStyle(GetJObject(json));
            }

            if (!versionIsKnown || version.SmallerThan(new ProductVersion(2, 3, 0, 0)))
            {
                JObject jsonObject = GetJObject(json);

                // The result of this call is not used; the next step receives the same jsonObject.
                MapOldOauthObjectStructure(jsonObject);

                json = UpdateObdenixPrimitiveVariables(jsonObject);
                json = UpdateNativeObdenixData(json);
            }

            if (!versionIsKnown || version.SmallerThan(new ProductVersion(2, 3, 0, 2)))
            {
                json = UpdateOAuthServer(json);
            }

            if (!versionIsKnown || version.SmallerThan(new ProductVersion(2, 3, 4, 36)))
            {
                json = UpdateEnabledValues(json);
            }

            if (!versionIsKnown || version.SmallerThan(new ProductVersion(2, 5, 0, 0)))
            {
                json = UpdateCookieContainerTypo(json);
            }

            if (!versionIsKnown || version.SmallerThan(new ProductVersion(2, 6, 0, 0)))
            {
                json = UpdateUrlResourceValueKeys(json);
            }

            if (!versionIsKnown || version.SmallerThan(new ProductVersion(2, 6, 2, 0)))
            {
                json = ReplaceRectangleBorderThicknessPropertyForConditionalFormatting(GetJObject(json));
            }

            if (!versionIsKnown || version.SmallerThan(new ProductVersion(2, 7, 0, 0)))
            {
                json = UpdateMqtt(json);
                json = RemoveOldButtons(json);
            }

            if (!versionIsKnown || version.SmallerThan(new ProductVersion(2, 7, 0, 117)))
            {
                json = ReplaceDataflowOldColumnTypeChangeStructure(GetJObject(json));
            }

            if (!versionIsKnown || version.SmallerThan(new ProductVersion(2, 10, 0, 0)))
            {
                json = SplitPushPermissionInReadWrite(json);
                json = RemoveOldCharts(json);
            }

            if (!versionIsKnown || version.SmallerThan(new ProductVersion(2, 11, 0, 0)))
            {
                json = UpdateOpcUa(json);
            }

            if (!versionIsKnown || version.SmallerThan(new ProductVersion(2, 12, 0, 0)))
            {
                json = ReplaceDataflowOldSimpleScriptStructure(GetJObject(json));
                json = UpdateIgnoreTime(json);
            }

            if (!versionIsKnown || version.SmallerThan(new ProductVersion(2, 13, 0, 0)))
            {
                json = TransferUserAgentToBrowser(GetJObject(json));
                json = RemoveBridgeDatasourcesAndResources(GetJObject(json));
            }

            if (!versionIsKnown || version.SmallerThan(new ProductVersion(2, 14, 0, 0)))
            {
                json = ReplaceAzureElementsOldSimpleScriptStructure(GetJObject(json));
            }

            if (!versionIsKnown || version.SmallerThan(new ProductVersion(2, 15, 2, 1, 331)))
            {
                // Steps given connectionsObject can consult the package's connections while
                // rewriting data sources; it is passed on unchanged from the caller.
                json = AddResourcePropertyInExcelDataSourceElementInfo(GetJObject(json), connectionsObject);
            }

            if (!versionIsKnown || version.SmallerThan(new ProductVersion(2, 16, 0, 0)))
            {
                json = SiemensS7RemoveCustomVariables(json);
            }

            if (!versionIsKnown || version.SmallerThan(new ProductVersion(2, 15, 0, 0, 24)))
            {
                json = UpdateFeedDataSources(GetJObject(json), connectionsObject);
            }

            if (!versionIsKnown || version.SmallerThan(new ProductVersion(2, 15, 0, 0, 105)))
            {
                json = UpdateWebpageDataSources(GetJObject(json), connectionsObject);
            }

            if (!versionIsKnown || version.SmallerThan(new ProductVersion(2, 15, 0, 0, 169)))
            {
                json = UpdateMicrosoftCalendarDataSources(GetJObject(json), connectionsObject);
            }

            if (!versionIsKnown || version.SmallerThan(new ProductVersion(2, 15, 0, 0, 519)))
            {
                json = UpdateTableGridBodyBackgroundColorProperty(GetJObject(json));
            }

            if (!versionIsKnown || version.SmallerThan(new ProductVersion(2, 16, 0, 0, 73)))
            {
                json = RemoveObdenixDsTypes(json);
                json = ChangeTableGridLines(GetJObject(json));
            }

            if (!versionIsKnown || version.SmallerThan(new ProductVersion(2, 18, 0, 0)))
            {
                json = AddedEdgeAdc(json);
            }

            if (!versionIsKnown || version.SmallerThan(new ProductVersion(3, 0, 3, 0)))
            {
                json = UpdateTileBackground(json);
            }

            if (!versionIsKnown || version.SmallerThan(new ProductVersion(3, 3, 0, 0)))
            {
                json = SetQRCodeBlackAndWhite(json);
                json = AddPermissionnsToResources(json);
            }

            if (!versionIsKnown || version.SmallerThan(new ProductVersion(3, 4, 0, 0)))
            {
                json = CombineUpperAndLowerCaseDataflowStepIntoOne(json);
                json = CombineAllRangeStepsIntoOne(json);
            }

            if (!versionIsKnown || version.SmallerThan(new ProductVersion(3, 3, 1, 0, 27)))
            {
                json = InternalResourcesRemoveResourceId(json);
            }

            if (!versionIsKnown || version.SmallerThan(new ProductVersion(3, 4, 0, 0)))
            {
                json = RemoveCookieContainer(json);
            }

            if (!versionIsKnown || version.SmallerThan(new ProductVersion(3, 4, 0, 1)))
            {
                json = SwitchChartSeries(json);
            }

            if (!versionIsKnown || version.SmallerThan(new ProductVersion(3, 4, 0, 5)))
            {
                json = UpdateODataDataSource(GetJObject(json), connectionsObject);
            }

            if (!versionIsKnown || version.SmallerThan(new ProductVersion(3, 4, 0, 5)))
            {
                json = UpdateTimeLineGrid(GetJObject(json));
            }

            if (!versionIsKnown || version.SmallerThan(new ProductVersion(3, 5, 0, 0)))
            {
                json = UpdateChartLineSeries(GetJObject(json));
            }

            if (!versionIsKnown || version.SmallerThan(new ProductVersion(3, 7, 1, 0)))
            {
                json = UpdatePickersCornerRadius(GetJObject(json));
            }

            if (!versionIsKnown || version.SmallerThan(new ProductVersion(3, 8, 0, 0, 2)))
            {
                json = UpdateSwitchColumnRows(GetJObject(json));
            }

            if (!versionIsKnown || version.SmallerThan(new ProductVersion(3, 8, 0, 0, 15)))
            {
                json = FixJoinAppliedStepColumns(GetJObject(json));
            }

            if (!versionIsKnown || version.SmallerThan(new ProductVersion(3, 8, 0, 0, 26)))
            {
                json = AddEmptyNameForListAndTile(GetJObject(json));
            }

            if (!versionIsKnown || version.SmallerThan(new ProductVersion(3, 8, 0, 0, 40)))
            {
                json = AddDefaultReloadState(GetJObject(json));
                json = SetDataElementInfoNameInRefreshedScript(GetJObject(json));
            }

            if (!versionIsKnown || version.SmallerThan(new ProductVersion(3, 8, 0, 0, 104)))
            {
                json = AddElementDroppedEvent(GetJObject(json));
            }

            if (!versionIsKnown || version.SmallerThan(new ProductVersion(3, 9, 0, 1, 0)))
            {
                json = AddDefaultReloadState2(GetJObject(json));
            }

            if (!versionIsKnown || version.SmallerThan(new ProductVersion(3, 9, 2, 1, 0)))
            {
                json = AddMissingColumnsInJoinAppliedStepColumns(GetJObject(json));
                json = UpdateButtonIconPosition(GetJObject(json));
                json = UpdatePowerBIReportSettings(GetJObject(json));
            }

            if (!versionIsKnown || version.SmallerThan(new ProductVersion(3, 10, 0, 1, 71)))
            {
                json = UpdateReloadFlows(GetJObject(json));
                json = UpdateTableBinding(GetJObject(json));
            }

            if (!versionIsKnown || version.SmallerThan(new ProductVersion(3, 10, 0, 1, 71)))
            {
                json = UpdatePowerBIConnection(GetJObject(json), connectionsObject);
            }

            if (!versionIsKnown || version.SmallerThan(new ProductVersion(3, 10, 0, 1, 71)))
            {
                json = UpdateMicrosoftCalendarName(GetJObject(json));
            }

            if (!versionIsKnown || version.SmallerThan(new ProductVersion(3, 11, 0, 0, 1)))
            {
                json = UpdateGaugeGradients(GetJObject(json));
            }

            if (!versionIsKnown || version.SmallerThan(new ProductVersion(3, 11, 1, 0, 53)))
            {
                json = RemoveYoutubeVideos(GetJObject(json));
            }

            if (!versionIsKnown || version.SmallerThan(new ProductVersion(3, 12, 0, 2, 15)))
            {
                json = UpdateOldCheckboxRadioButtonAndToggleToSupportOldControls(GetJObject(json));
            }

            if (!versionIsKnown || version.SmallerThan(new ProductVersion(3, 12, 0, 2, 0)))
            {
                json = SetPdfViewerToInteractive(GetJObject(json));
            }

            if (!versionIsKnown || version.SmallerThan(new ProductVersion(4, 0, 0, 0, 2)))
            {
                json = MakeConditionalFormattingRightValueOutOfTemplateBindingPossible(GetJObject(json));
            }

            if (!versionIsKnown || version.SmallerThan(new ProductVersion(4, 1, 1, 1, 35)))
            {
                json = UpdateTemplateViewControlScripts(GetJObject(json));
            }

            if (!versionIsKnown || version.SmallerThan(new ProductVersion(4, 2, 0, 0, 10)))
            {
                json = UpdateListVariableRowDataConstraints(GetJObject(json));
            }

            if (!versionIsKnown || version.SmallerThan(new ProductVersion(4, 3, 0, 0, 1)))
            {
                json = UpdateButtonIconPositionAndPaddings(GetJObject(json));
            }

            if (!versionIsKnown || version.SmallerThan(new ProductVersion(4, 3, 0, 1, 0)))
            {
                json = UpdatePickersIconColor(GetJObject(json));
            }

            if (!versionIsKnown || version.SmallerThan(new ProductVersion(4, 4, 0, 0, 0)))
            {
                json = DisablePerformanceModeForLegacyBrowserControls(GetJObject(json));
            }

            // json is the text from the last block that ran, or the input text if none ran.
            return json;
        }

        /// <summary>
        /// Being executed after a package json has been deserialized.
        /// </summary>
        /// <param name="package">The deserialized package.</param>
        /// <param name="tempPackageResourceFolderPath">The file path to a temporary resource folder that is used for additional files that needed to be generated to update to the latest version. May be a <see langword="null" />.</param>
        /// <returns>The package. Returns null if <paramref name="package"/> is null.</returns>
        public static PackageInfo AfterDeserializingPackageJson(PackageInfo package, string tempPackageResourceFolderPath = null)
        {
            // A null package is returned as is, and none of the steps below run.
            if (package is null)
            {
                return package;
            }

            // The version comes from the manifest's CreatedDesignerVersion string. If it cannot be
            // parsed, versionIsKnown is false and every applicable step runs. Manifest is
            // dereferenced without a check, so it must be set.
            bool versionIsKnown = ProductVersion.TryParse(package.Manifest.CreatedDesignerVersion, out ProductVersion version);

            // The collection fixes and the version steps in this block apply only to UI
            // packages. The three steps after the block run for every package type.
            if (package.Type == PackageInfoTypes.UI)
            {
                // Maintain file migrations ...
                if (package.Events is null)
                {
                    // If json is so converted, that the light package object not contains this collection -> create one.
                    package.Events = new EventScriptInfoCollection<GlobalEventScriptInfo>();
                }

                if (package.ComponentDefinitions is null)
                {
                    // If json is so converted, that the light package object not contains this collection -> create one.
                    package.ComponentDefinitions = new ComponentDefinitionInfoCollection();
                }

                if (package.ComponentInstances is null)
                {
                    // If json is so converted, that the light package object not contains this collection -> create one.
                    package.ComponentInstances = new ComponentInstanceInfoCollection();
                }

                // From here on, Events, ComponentDefinitions and ComponentInstances are non-null
                // for every UI package, whatever its version.
                if (!versionIsKnown || version.SmallerThan(new ProductVersion(2, 1, 0, 0)))
                {
                    UpdateResources(package);
                    UpdateResourcesForPhotoFrame(package);
                }

                if (!versionIsKnown || version.SmallerThan(new ProductVersion(2, 6, 0, 0)))
                {
                    UpdateWebDatasources(package);
                }

                if (!versionIsKnown || version.SmallerThan(new ProductVersion(2, 7, 0, 0)))
                {
                    UpdateTextBoxInnerBackgrounds(package);
                    // The check uses exact type equality, so only elements whose runtime type is
                    // MqttListElementInfo itself count, not subclasses. A single warning is raised
                    // however many such elements there are.
                    if (package.Data.Elements.Any(e => e.GetType().Equals(typeof(MqttListElementInfo))))
                    {
                        // When a LoadingSummary is active, the warning is collected there.
                        // Otherwise it is shown at once as a message box over the main window.
                        if (LoadingSummary.Current != null)
                        {
                            LoadingSummary.Current.AddWarning(ResourcesHelper.GetValue("PackageLoadingExitPoints_WeHaveRevisedOurMQTTDatasource_Unfortunately_ItWasNotPossibl"));
                        }
                        else
                        {
                            MessageBoxHelper.ShowWarning(MainWindow.Current, ResourcesHelper.GetValue("PackageLoadingExitPoints_WeHaveRevisedOurMQTTDatasource_Unfortunately_ItWasNotPossibl"));
                        }
                    }
                }

                if (!versionIsKnown || version.SmallerThan(new ProductVersion(2, 11, 0, 0)))
                {
                    // tempPackageResourceFolderPath is only forwarded here and may be null.
                    UpdateGlobalFunctions(package, tempPackageResourceFolderPath);
                }
                if (!versionIsKnown || version.SmallerThan(new ProductVersion(2, 12, 0, 0)))
                {
                    AddSimulatedEdge(package);
                }
                if (!versionIsKnown || version.SmallerThan(new ProductVersion(2, 13, 3, 1, 444)))
                {
                    // This step and the next take the package by ref and may replace the instance,
                    // so later steps and the returned value see the replacement.
                    UpdateRefreshTriggerFlag(ref package);
                }

                if (!versionIsKnown || version.SmallerThan(new ProductVersion(2, 15, 0, 0, 665)))
                {
                    ConvertS7DummyData(ref package);
                }

                if (!versionIsKnown || version.SmallerThan(new ProductVersion(2, 18, 0, 0)))
                {
                    ReadSelectLaterEdgeFromItems(package);
                }

                if (!versionIsKnown || version.SmallerThan(new ProductVersion(2, 18, 0, 0, 1)))
                {
                    UpdateControlZIndex(package);
                    UpdateControlGroups(package);
                }

                if (!versionIsKnown || version.SmallerThan(new ProductVersion(3, 4, 1, 0, 50)))
                {
                    UpdateThresholdValues(package);
                    UpdateCornerRadius(package);
                    UpdatePrimaryAxes(package);
                }

                if (!versionIsKnown || version.SmallerThan(new ProductVersion(3, 5, 0, 0, 6)))
                {
                    UpdateObdenixLuaFunctions(package);
                }
                if (!versionIsKnown || version.SmallerThan(new ProductVersion(3, 5, 0, 0, 57)))
                {
                    UpdateDropDownPaddingLeft(package);
                }

                if (!versionIsKnown || version.SmallerThan(new ProductVersion(3, 5, 0, 0, 83)))
                {
                    UpdateSfGauges(package);
                }

                if (!versionIsKnown || version.SmallerThan(new ProductVersion(3, 7, 0, 0, 0)))
                {
                    UpdateResourceName(package);
                }

                if (!versionIsKnown || version.SmallerThan(new ProductVersion(3, 10, 0, 0, 0)))
                {
                    UpdateRockwellColumnNames(package);
                }
            }

            if (!versionIsKnown || version.SmallerThan(new ProductVersion(3, 10, 1, 89, 0)))
            {
                UpdateReloadStateForQueryListElements(package);
            }

            if (!versionIsKnown || version.SmallerThan(new ProductVersion(4, 2, 0, 0, 0)))
            {
                UpdateScreenReloadState(package);
            }

            if (!versionIsKnown || version.SmallerThan(new ProductVersion(4, 2, 1, 2, 47)))
            {
                NormalizeControlZIndex(package);
            }

            return package;
        }

        /// <summary>
        /// Being executed after the package is loaded.
        /// </summary>
        /// <param name="package">The loaded package. May be null.</param>
        /// <param name="tempPackageResourceFolderPath">The file path to a temporary resource folder that is used for additional files that needed to be generated to update to the latest version. May be a <see langword="null" />.</param>
        /// <returns>The package. Returns null if <paramref name="package"/> is null.</returns>
        public static PackageInfo AfterPackageLoaded(PackageInfo package, string tempPackageResourceFolderPath)
        {
            if (package is null)
            {
                return package;
            }

            // Same version source as in AfterDeserializingPackageJson: an unparsable
            // CreatedDesignerVersion makes the step below run.
            bool versionIsKnown = ProductVersion.TryParse(package.Manifest.CreatedDesignerVersion, out ProductVersion version);

            if (!versionIsKnown || version.SmallerThan(new ProductVersion(3, 11, 0, 0, 7)))
            {
                UpdateReloadFlowExecutionInScript(package, tempPackageResourceFolderPath);
            }

            // Runs on every load, whatever the version, and always after the version-gated script
            // update.
            ScriptHelper.UpdateBlockXmlElementsBeforeLoadingInScripts(package);

            return package;
        }

        /// <summary>
        /// Being executed before the decrypted connections json gets deserialized.
        /// </summary>
        /// <param name="connectionsJson">Decrypted json of connections.</param>
        /// <param name="version">Product version of loaded package.</param>
        /// <returns>The decrypted connections json to deserialize. Returns the original json if <paramref name="connectionsJson"/> is null.</returns>
        public static string BeforeDecryptingConnections(string connectionsJson, ProductVersion version)
        {
            // Null and empty strings are returned as they are, before any parsing.
            if (string.IsNullOrEmpty(connectionsJson))
            {
                return connectionsJson;
            }

            // Malformed text makes DeserializeObject throw. The steps below return nothing, so
            // their effect reaches the output only through this object, which is serialized at the
            // end.
            var json = JsonConvert.DeserializeObject<JObject>(connectionsJson);

            if (version == null || version.SmallerThan(new ProductVersion(2, 11, 0, 0)))
            {
                RenameMqttCertificatePathProperty(json);
                // Version 2.11 changed s certificate path to certificate thumbprint. The certificate path update is done AFTER deserialization in AfterDecyptingConnections
            }

            if (version == null || version.SmallerThan(new ProductVersion(2, 13, 0, 0)))
            {
                RemoveBridgeConnections(json);
            }

            // The returned text is serialized again, so its formatting can differ from the input
            // even when no step applied.
            return json.ToString();
        }

        /// <summary>
        /// Being executed after a decrypted connections json has been deserialized.
        /// </summary>
        /// <param name="connections">The deserialized connections.</param>
        /// <param name="key">The encryption key.</param>
        /// <param name="tempPackageFolderPath">The file path to a temporary resource folder that is used for additional files that needed to be generated to update to the latest version.</param>
        /// <param name="version">Product version of loaded package.</param>
        public static void AfterDecryptingConnections(ConnectionManager.ConnectionInfoCollection connections, string key,
            string tempPackageFolderPath, ProductVersion version)
        {
            // Null and empty collections end the method at once, so none of the version steps run.
            if (connections == null || !connections.Any())
            {
                return;
            }

            if (version == null || version.SmallerThan(new ProductVersion(2, 11, 0, 0)))
            {
                // key and tempPackageFolderPath are used only by this step.
                MqttCertificatePathToThumbprint(connections, key, tempPackageFolderPath);
            }
            if (version == null || version.SmallerThan(new ProductVersion(2, 13, 3, 1, 445)))
            {
                MqttLoadTlsOptions(connections);
            }
        }

        private static JObject GetJObject(string json)
        {
            // The as cast yields null when the top-level JSON value is an array or a scalar, so
            // callers receive null instead of an exception.
            return JsonConvert.DeserializeObject(json) as JObject;
        }

        // updates a key within a json object
        private static void UpdateResourceValueKey(JObject resource, string key, string newKey)
        {
            // A missing key is ignored. The value is read as a string, so a number 5 is re-added
            // as the string "5". The renamed property moves to the end of the object, and
            // JObject.Add throws ArgumentException if newKey is already present.
            if (resource.ContainsKey(key))
            {
                string value = resource.Value<string>(key);
                resource.Remove(key);
                resource.Add(newKey, value);
            }
        }

        // * version < 1.0.32
        // in the Json file, the element "FileSource" has been replaced with "ResourceTypeName"
        // also, the values in the file have been replaced (which belonged to the element being replaced)
        private static string ReplaceResourceInfo(string originalJson)
        {
            // Maps each old FileSource value to its resource type name. Values not listed here are
            // left unchanged in the text.
            Dictionary<string, string> DictResourceValues = new Dictionary<string, string>
            {
                { "File", "FileResourceInfo" },
                { "Dropbox", "DropboxResourceInfo" },
                { "OneDrive", "OneDriveResourceInfo" },
                { "GoogleDrive", "GoogleDriveResourceInfo" },
                { "Url", "UrlResourceInfo" }
            };

            // The pattern expects exactly one space after the colon, as in indented output. The
            // lazy group stops at the next quote, so it captures only the value.
            Regex regexFileSource = new Regex("\"FileSource\": \"(.*?)\"");
            MatchCollection matches = regexFileSource.Matches(originalJson);
            string result = originalJson;

            // Matches are taken from the original text, while string.Replace swaps every
            // occurrence in result at once, so a repeated identical match later finds nothing left
            // to replace.
            foreach (Match match in matches)
            {
                string fileSource = match.Value;
                // Example: "FileSource": "Dropbox" is rewritten to "ResourceTypeName":
                // "DropboxResourceInfo", with both the key and the value changed inside the
                // matched text.
                if (DictResourceValues.ContainsKey(match.Groups[1].Value))
                {
                    // copy the information from the old format to the new JSON file format
                    fileSource = fileSource.Replace("\"" + match.Groups[1].Value + "\"", "\"" + DictResourceValues[match.Groups[1].Value] + "\"");
                    fileSource = fileSource.Replace("\"FileSource\"", "\"ResourceTypeName\"");

                    // the original JSON has to be changed in order to retain all information
                    result = result.Replace(match.Value, fileSource);
                }
            }
            return result;
        }

        // * version < 1.0.32
        // In the Json file some elements have a "SamplingInterval", in all cases they are S7 elements.
        // Those elements "SamplingInterval" values have to be divided by 1000, and the SamplingInterval-element itself has to be
        // changed to "ReloadInterval".
        private static string ReplaceSamplingInterval(string originalJson)
        {
            // Both markers need only appear somewhere in the text. Once they do, the rename below
            // applies to every "SamplingInterval": key in the whole document.
            if (originalJson.Contains("S7ListElementInfo") && originalJson.Contains("\"SamplingInterval\""))
            {
                string result = originalJson;

                // Only values stored as quoted digit strings, after exactly one space, are matched
                // and divided. Other values are not divided, but their keys are still renamed.
                Regex regexSamplingIntervalValue = new Regex("(?<=\"SamplingInterval\": \")([0-9]+)(?=\")");

                // Divide the value by 1000
                result = regexSamplingIntervalValue.Replace(result, m => (double.Parse(m.Value, System.Globalization.CultureInfo.InvariantCulture) / 1000).ToString(System.Globalization.CultureInfo.InvariantCulture) ?? "");

                // Example: "SamplingInterval": "2500" becomes "ReloadInterval": "2.5", and "1000"
                // becomes "1"; invariant culture keeps the separator a dot. The rename pattern has
                // no space, so it matches the key whatever follows the colon.
                result = result.Replace("\"SamplingInterval\":", "\"ReloadInterval\":");

                return result;
            }
            return originalJson;
        }

        // * version < 1.0.32
        // In the Json file some elements Siemens Elements are contained, they also hold information about the S7-server IP. Between version 1.0.32
        // and now this information has been moved. Now it is part of a JSON object, so the IP-adress has to be removed from its original position.
        private static string ReplaceS7LegacyStructure(JObject jsonObject)
        {
            // Requires a top-level Data property: without it SelectToken returns null, and
            // indexing that null throws. A missing or non-array Elements leaves the object
            // unchanged.
            var elements = jsonObject.SelectToken("Data")["Elements"] as JArray;

            if (elements == null)
            {
                return jsonObject.ToString();
            }

            // Each entry is cast to JObject, so an entry that is not an object throws
            // InvalidCastException.
            foreach (JObject element in elements)
            {
                // Elements that already have Structs are skipped. This method adds Structs itself,
                // so a second run over the same data changes nothing.
                if (element.Value<string>("ElementTypeName") != "S7ListElementInfo" || element.SelectToken("Structs") != null)
                {
                    continue;
                }

                // Value<string> gives null for a missing field, so an absent Ip, Rack, Slot or
                // CpuType ends up as a null value inside Plc.
                string oldIp = element.Value<string>("Ip");
                element.Remove("Ip");

                string oldRack = element.Value<string>("Rack");
                element.Remove("Rack");

                string oldSlot = element.Value<string>("Slot");
                element.Remove("Slot");

                string oldCpuType = element.Value<string>("CpuType");
                element.Remove("CpuType");

                //construct new object
                var newPlcObject = new JObject
                {
                    { "Ip", oldIp },
                    { "Rack", oldRack },
                    { "Slot", oldSlot },
                    { "CpuType", oldCpuType }
                };
                element.Add("Plc", newPlcObject);

                // Columns must be present. The old array stays on the element and is only read.
                var oldColumns = element["Columns"] as JArray;
                var newPrimitives = new JArray();

                foreach (var column in oldColumns)
                {
                    var columnObject = (JObject)column;
                    string colName = columnObject.Value<string>("Name");
                    string colElementName = columnObject.Value<string>("ElementName");
                    // ElementName holds four semicolon-separated parts in the order datatype, DB
                    // number, offset and var type. For "A;B;C;D" the primitive gets Datatype A,
                    // DBNum B, Offset C and Vartype D. Fewer than four parts throws
                    // IndexOutOfRangeException.
                    string datatype = colElementName.Split(';')[0];
                    string dbNum = colElementName.Split(';')[1];
                    string offset = colElementName.Split(';')[2];
                    string vartype = colElementName.Split(';')[3];

                    var newPrimitive = new JObject
                    {
                        { "Datatype", datatype },
                        { "Offset", offset },
                        { "Vartype", vartype },
                        { "DBNum", dbNum },
                        { "Name", colName }
                    };
                    newPrimitives.Add(newPrimitive);
                }
                element.Add("Primitives", newPrimitives);
                // The empty Structs array marks the element as converted, which the skip check
                // above relies on.
                element.Add("Structs", new JArray());
            }

            // The whole object is serialized, including elements that were skipped.
            return jsonObject.ToString();
        }
    }
}
