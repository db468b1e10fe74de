/*
 * Migrates a freshly loaded package in place, mostly by mutating the shared PackageInfo object
 * graph. URL resources are split into a connection host plus a path, and the result is copied onto
 * matching screen control resources. Other steps move text box backgrounds, turn .lua resources
 * into function scripts and delete their files, rename simulated edge devices, set refresh-on-load
 * flags, rebuild edge device mappings, reorder controls for z-index and grouping, and reset S7
 * sample values. Two string-based helpers rewrite raw package JSON instead of the object model.
 * UpdateControlZIndex is guarded by a per-screen flag, but NormalizeControlZIndex reverses control
 * order again on every call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.DataModels.Data.PBEdge;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.ExitPoints
{
    /// <summary>
    /// This class contains the exit points that are used in the package loading process.
    /// Exit points can be used to make certain changes to packages independently of the main development process.
    /// </summary>
    /// <remarks>
    /// This class acts as a central processing facility for changes that are to take place during the loading process.
    /// </remarks>
    public static partial class PackageLoadingExitPoints
    {
        /// <summary>
        /// Returns null for a null package without reporting anything; otherwise it returns the
        /// same instance after mutating it. Every data element and resource whose URL could not be
        /// split is collected by name, and all of them are reported together in a single warning.
        /// </summary>
        private static PackageInfo UpdateWebDatasources(PackageInfo package)
        {
            if (package == null)
            {
                return null;
            }

            List<string> wronglyDefinedDataSources = new List<string>();

            foreach (DataElementInfo tmpElem in package.Data.Elements)
            {
                // Only resource-based reloadable list elements carry a URL resource. These are
                // updated without propagating to screens, so only package-level resources change
                // screen controls.
                if (tmpElem is ResourceBasedReloadableListElementInfo urlBasedListElement)
                {
                    if (!UpdateUrlResource(urlBasedListElement.Resource, package))
                    {
                        wronglyDefinedDataSources.Add(tmpElem.Name);
                    }
                }
            }

            // Passing updateScreenResources true makes each package resource also rewrite screen
            // controls that reference the same resource ID or the same old unsplit path.
            foreach (ResourceInfo tmpRes in package.Resources)
            {
                if (!UpdateUrlResource(tmpRes, package, updateScreenResources: true))
                {
                    wronglyDefinedDataSources.Add(tmpRes.VisibleName);
                }
            }

            if (wronglyDefinedDataSources.Any())
            {
                // Example: failing names A and B give "\r\n\r\nA\r\nB\r\n", which is appended
                // after the localized message text.
                string innerText = "\r\n\r\n";
                foreach (string listEntryName in wronglyDefinedDataSources)
                {
                    innerText += $"{listEntryName}\r\n";
                }

                // While a loading summary is being collected, the warning goes into it. Otherwise
                // a message box is shown on the main window.
                if (LoadingSummary.Current != null)
                {
                    LoadingSummary.Current.AddWarning(
                        ResourcesHelper.GetValue(
                            "PackageLoadingExitPoints_TheUrlCouldNotBeSplitIntoItsParts_ProbablyBecauseItIsDefined") +
                        innerText);
                }
                else
                {
                    MessageBoxHelper.ShowWarning(MainWindow.Current,
                        ResourcesHelper.GetValue(
                            "PackageLoadingExitPoints_TheUrlCouldNotBeSplitIntoItsParts_ProbablyBecauseItIsDefined") +
                        innerText);
                }
            }

            return package;
        }

        /// <summary>
        /// Returns false when a URL resource's connection is not a URL connection, or when a
        /// scripted URL was moved whole into the host. Returns true for non-URL resources and for
        /// URLs that are not absolute, leaving them unchanged. On success it rewrites both the
        /// connection's host and the resource's path.
        /// </summary>
        private static bool UpdateUrlResource(ResourceInfo resource, PackageInfo package, bool updateScreenResources = false)
        {
            if (resource == null)
            {
                throw new ArgumentNullException("resource");
            }

            if (package == null)
            {
                throw new ArgumentNullException("package");
            }

            bool isSplittingSuccessful = true;

            //updating connections
            if (resource is UrlResourceInfo urlResource)
            {
                // The connection is looked up by the resource's ConnectionId. If that entry is not
                // a UrlResourceConnectionInfo, nothing is changed and the caller reports the name.
                if (package?.Connections?[urlResource.ConnectionId] is not UrlResourceConnectionInfo connection)
                {
                    //probably some unknown connection like gmail
                    return false;
                }

                // Keys compare case-insensitively, so "host" and "Host" are the same header. A
                // fresh dictionary is built on each call and is used only when the resource has no
                // headers.
                var defaultHeaders = new Dictionary<string, Tuple<string, UserEditableHeader>>(
                     StringComparer.InvariantCultureIgnoreCase)
                {
                    { "Host", new Tuple<string, UserEditableHeader>("<handled automatically>", UserEditableHeader.None) },
                    { "Connection", new Tuple<string, UserEditableHeader>("<handled automatically>", UserEditableHeader.None) },
                    { "User-Agent", new Tuple<string, UserEditableHeader>("Obdenix", UserEditableHeader.Full) }
                };


                //split combined host and url path into host and url path
                string url = urlResource.UrlPath;

                // A URL containing script code cannot be parsed. If the connection has no host
                // yet, the whole expression becomes the host and the path is cleared. This still
                // counts as a failed split, yet default headers and screen propagation run
                // afterwards.
                if (ScriptHelper.ContainsCode(url) && string.IsNullOrEmpty(connection.Host))
                {
                    connection.Host = url;
                    urlResource.UrlPath = string.Empty;
                    isSplittingSuccessful = false;
                }
                else if(!Uri.TryCreate(url, UriKind.Absolute, out var uriResult))
                {
                    return true;
                }
                else
                {
                    string combinedUrl = uriResult.Scheme + "://" + uriResult.Host;
                    // The port is appended only when it appears literally in the original text, so
                    // a port implied by the scheme stays out of the host.
                    if (url.Contains($":{uriResult.Port}"))
                    {
                        combinedUrl += ":" + uriResult.Port;
                    }

                    // Any host already set on the connection is overwritten.
                    connection.Host = combinedUrl;
                    urlResource.UrlPath = uriResult.PathAndQuery;
                }
                
                // A resource's existing non-empty headers are kept. Null or empty headers are
                // replaced by the defaults.
                if (urlResource.Headers == null || !urlResource.Headers.Any())
                {
                    urlResource.Headers = defaultHeaders;
                }
                
                //changing screen urlResources
                if (updateScreenResources)
                {
                    // Visits every top-level control on every screen and one level into a
                    // control's template. Controls inside deeper nested templates are not checked.
                    foreach (var screen in package.Screens)
                    {
                        foreach (ControlInfo control in screen.Controls)
                        {
                            if (control.TryGetResource(out var screenResource))
                            {
                                // The original unsplit URL is passed in, so screen resources still
                                // holding the combined value are recognised as copies.
                                UpdateUrlResource(screenResource, urlResource, url);
                            }
                            else if (control.TryGetTemplate(out var templateInfo))
                            {
                                foreach (ControlInfo templateControl in templateInfo.Controls)
                                {
                                    if (templateControl.TryGetResource(out var templateResource))
                                    {
                                        UpdateUrlResource(templateResource, urlResource, url);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            
            return isSplittingSuccessful;
        }
        
        /// <summary>
        /// Copies the name, connection ID, split path and headers onto a screen resource. This
        /// happens when that resource has the same ID or still holds the old combined path.
        /// Resources that are not URL resources are ignored.
        /// </summary>
        private static void UpdateUrlResource(
            ResourceInfo updatableResource,
            UrlResourceInfo valueResource,
            string oldUrlPathValue)
        {
            if (updatableResource is UrlResourceInfo screenUrlResource)
            {
                // Both comparisons are case-sensitive.
                if (updatableResource.ID.Equals(valueResource.ID, StringComparison.InvariantCulture) ||
                    screenUrlResource.UrlPath.Equals(oldUrlPathValue, StringComparison.InvariantCulture))
                {
                    screenUrlResource.Name = valueResource.Name;
                    screenUrlResource.ConnectionId = valueResource.ConnectionId;
                    screenUrlResource.UrlPath = valueResource.UrlPath;
                    screenUrlResource.Headers = valueResource.Headers;
                }
            }
        }

        /// <summary>
        /// For top-level text boxes, moves a non-transparent Background into InnerBackground and
        /// clears Background. Example: Background "#FFFF0000" with an empty InnerBackground ends
        /// with InnerBackground "#FFFF0000" and Background null. Text boxes whose inner background
        /// already equals the background are skipped.
        /// </summary>
        private static void UpdateTextBoxInnerBackgrounds(PackageInfo package)
        {
            foreach (ScreenInfo screen in package.Screens)
            {
                foreach (var tb in screen.Controls.OfType<TextBoxInfo>())
                {
                    if (tb.InnerBackground.IsNullOrEmpty() || tb.InnerBackground != tb.Background)
                    {
                        if (tb.Background != null)
                        {
                            // Transparent is compared as the WPF color string, ignoring case, so a
                            // transparent background is left on the outer element.
                            if (!tb.Background.Equals(System.Windows.Media.Brushes.Transparent.Color.ToString(),
                                    StringComparison.InvariantCultureIgnoreCase))
                            {
                                tb.InnerBackground = tb.Background;
                                tb.Background = null;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs in two passes. The first parses each qualifying .lua resource into function
        /// scripts, and the second removes those resources and deletes their extracted files.
        /// Separating the passes keeps package.Resources from being modified while it is
        /// enumerated.
        /// </summary>
        private static void UpdateGlobalFunctions(PackageInfo package, string tempPackageResourceFolderPath)
        {
            var globalFunctionResources = new List<ResourceInfo>();
            foreach (ResourceInfo packageResource in package.Resources)
            {
                // The ".lua" suffix check is case-sensitive. The folder must be non-empty, and the
                // resolved file path must lie inside it.
                if (packageResource.FileName.EndsWith(".lua") &&
                    !string.IsNullOrEmpty(tempPackageResourceFolderPath) &&
                    TryGetResourceFilePath(tempPackageResourceFolderPath, packageResource.FileName, out string globalFunctionFilePath))
                {
                    // Two exact file names, compared ordinally, are passed to the parser as not
                    // normal Lua files.
                    bool isNormalLuaFile = !packageResource.FileName.Equals("_5468696c6fpbfunctions.lua",
                                               StringComparison.Ordinal) &&
                                           !packageResource.FileName.Equals("_5468696c6rpbfunctions.lua",
                                               StringComparison.Ordinal);

                    // The whole file is read, and any read error propagates out of the migration.
                    var globalFunctionContent =
                        File.ReadAllText(globalFunctionFilePath);

                    package.FunctionScripts.AddRange(FunctionScriptHelper
                        .ParseGlobalFunctionFile(globalFunctionContent, isNormalLuaFile));

                    globalFunctionResources.Add(packageResource);
                }
            }

            // Only resources added in the first pass are here, so tempPackageResourceFolderPath is
            // known to be non-empty.
            foreach (var resource in globalFunctionResources)
            {
                package.Resources.Remove(resource);

                // The path is resolved and checked again, and a file is deleted only if it lies
                // inside the folder and still exists.
                if (TryGetResourceFilePath(tempPackageResourceFolderPath, resource.FileName, out string resourceFileToDelete) &&
                    File.Exists(resourceFileToDelete))
                {
                    File.Delete(resourceFileToDelete);
                }
            }
        }

        /// <summary>
        /// Resolves fileName against the folder and reports whether the result lies strictly inside
        /// it, comparing case-insensitively. filePath is assigned even when false is returned.
        /// Example: folder "C:\tmp\pkg" with "..\x.lua" resolves to "C:\tmp\x.lua", which fails the
        /// prefix check.
        /// </summary>
        private static bool TryGetResourceFilePath(string folderPath, string fileName, out string filePath)
        {
            string basePath = Path.GetFullPath(folderPath);
            filePath = Path.GetFullPath(Path.Combine(basePath, fileName));
            // The trailing separator keeps a sibling folder such as "C:\tmp\pkg2" from matching
            // the prefix "C:\tmp\pkg".
            string basePathWithSeparator = Path.EndsInDirectorySeparator(basePath)
                ? basePath
                : basePath + Path.DirectorySeparatorChar;
            return filePath.StartsWith(basePathWithSeparator, StringComparison.OrdinalIgnoreCase);
        }

        private static void AddSimulatedEdge(PackageInfo package)
        {
            // Only the first element whose exact runtime type is EdgeListElementInfo is handled;
            // subclasses do not match this type equality.
            if (package.Data.Elements.FirstOrDefault(e => e.GetType().Equals(typeof(EdgeListElementInfo))) is EdgeListElementInfo element)
            {
                foreach (ObdenixEdgeMappingInfoObject mappingObject in element.DevicesMapping)
                {
                    // A device named exactly the simulated marker is renamed to "marker (port)".
                    // The new name no longer equals the marker, so running this again changes
                    // nothing.
                    if (mappingObject.Device?.Name.Equals(EdgeListElementInfo.UseSimulatedString) ?? false)
                    {
                        mappingObject.Device.Name = $"{EdgeListElementInfo.UseSimulatedString} ({mappingObject.Device.Port})";
                    }
                }
            }
        }

        /// <summary>
        /// Overwrites TriggerRefreshScriptOnLoad on every list element, discarding any loaded
        /// value. Elements that are not lists are left alone.
        /// </summary>
        private static void UpdateRefreshTriggerFlag(ref PackageInfo package)
        {
            if (package == null)
            {
                throw new ArgumentNullException(nameof(package));
            }


            foreach (var dataSource in package.Data.Elements)
            {
                if (dataSource is ListElementInfo listElementInfo)
                {
                    // Switch arms are tested top to bottom, so a type derived from a listed type
                    // takes the first matching arm. Any type not listed gets false.
                    listElementInfo.TriggerRefreshScriptOnLoad = dataSource switch
                    {
                        FeedListElementInfo => true,
                        CsvListElementInfo => true,
                        JSonListElementInfo => false,
                        ODataListElementInfo => true,
                        XmlListElementInfo => true,
                        MailListElementInfo => true,
                        WebpageListElementInfo => false,
                        MicrosoftCalendarList2ElementInfo => false,
                        SapListElementInfo => true,
                        SqlServerNativeListElementInfo => false,
                        OdbcListElementInfo => false,
                        ExcelListElementInfo => false,
                        GoogleSpreadsheetElementInfo => false,
                        SharepointListElementInfo => false,
                        AzureIoTHubListElementInfo => true,
                        AzureEventHubListElementInfo => true,
                        MqttListElementInfo => false,
                        OpcUaListElementInfo => false,
                        S7ListElementInfo => false,
                        MitsubishiListElementInfo => false,
                        ObdenixHUBDsListElementInfo => false,
                        QueryListElementInfo => true,

                        _ => false,
                    };
                }
            }
        }

        /// <summary>
        /// Adds a device mapping entry for each device name found in an edge's items and missing
        /// from DevicesMapping. The insert position i moves only when an already mapped name is
        /// met. Example: mapping [B] with items A, B, C gives A at 0 → [A,B], then B sets i=1, then
        /// C at 1 → [A,C,B].
        /// </summary>
        private static void ReadSelectLaterEdgeFromItems(PackageInfo package)
        {
            package.ThrowMessageExceptionIfNull("Cannot update empty package");

            // This type test also accepts subclasses of EdgeListElementInfo.
            foreach (var element in package.Data.Elements.Where(e => e is EdgeListElementInfo))
            {
                int i = 0;
                var edge = (EdgeListElementInfo)element;
                foreach (ObjectElementInfo item in edge.Items)
                {
                    if (item.Value is DataElementInfoCollection subCollection)
                    {
                        // The "Name" entry is matched case-sensitively. A missing entry or a
                        // non-string value yields null, and that item is skipped.
                        string deviceName = subCollection.FirstOrDefault(c => c.Name.Equals("Name", StringComparison.InvariantCulture))?.Value as string;
                        if (!string.IsNullOrEmpty(deviceName) && !edge.DevicesMapping.ContainsName(deviceName))
                        {
                            edge.DevicesMapping.Insert(i, new ObdenixEdgeMappingInfoObject { Name = deviceName });
                        }
                        else if (!string.IsNullOrEmpty(deviceName))
                        {
                            i = edge.DevicesMapping.IndexOf(edge.DevicesMapping[deviceName]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reverses each screen's control order and its template controls once.
        /// ControlsUpdatedForNewZIndex is then set, so loading the package again does not flip the
        /// order back. The flag is set even if the template step logged an error.
        /// </summary>
        private static void UpdateControlZIndex(PackageInfo package)
        {
            package.ThrowMessageExceptionIfNull("Package data are not available.");

            foreach (var screen in package.Screens.Where(s => !s.ControlsUpdatedForNewZIndex))
            {
                // Builds a new collection instead of reversing in place and then replaces
                // screen.Controls. Example: [A,B,C] becomes [C,B,A].
                var newCollection = new ControlInfoCollection();
                for (int i = screen.Controls.Count - 1; i >= 0; i--)
                {
                    newCollection.Add(screen.Controls[i]);
                }

                screen.Controls = newCollection;
                UpdateTemplateControlZIndex(screen);
                screen.ControlsUpdatedForNewZIndex = true;
            }
        }

        /// <summary>
        /// Only screens without group definitions are processed. The controls of each positive
        /// group number are gathered and placed together where the group's first member appeared,
        /// keeping their relative order. Example: [A(1), X(0), B(1), Y(2)] becomes [A, B, X, Y],
        /// and groups "Group1" and "Group2" are created.
        /// </summary>
        private static void UpdateControlGroups(PackageInfo package)
        {
            package.ThrowMessageExceptionIfNull("Package data are not available.");

            foreach (var screen in package.Screens.Where(s => s.Groups == null || s.Groups.Count == 0))
            {
                if (screen.Groups == null)
                {
                    // Creating the collection here lets the later Count check and CreateNewGroup
                    // work on screens that had none.
                    screen.Groups = new ControlGroupInfoCollection();
                }

                try
                {
                    // To make the group calculation faster fill a Dictionary for managing the SubControls of a group
                    var dictGroups = new Dictionary<int, List<ControlInfo>>();
                    for (int i = 0; i < screen.Controls.Count; i++)
                    {
                        var control = screen.Controls[i];
                        if (control.GroupNumber > 0)
                        {
                            if (!dictGroups.TryGetValue(control.GroupNumber, out List<ControlInfo> listControls))
                            {
                                listControls = new List<ControlInfo>();
                                dictGroups.Add(control.GroupNumber, listControls);
                            }

                            listControls.Add(control);
                        }
                    }

                    // When no control has a positive group number, the control order is left
                    // untouched.
                    if (dictGroups.Count > 0)
                    {
                        //Attach the sub controls directly under the main control in the z-Index order
                        var newControls = new ControlInfoCollection();
                        var useGroupNumbers = new List<int>();
                        foreach (var control in screen.Controls)
                        {
                            // Group number 0 is never recorded here, so every ungrouped control
                            // passes this check and is kept.
                            if (!useGroupNumbers.Contains(control.GroupNumber))
                            {
                                if (control.GroupNumber > 0 && dictGroups.TryGetValue(control.GroupNumber, out List<ControlInfo> subControls))
                                {
                                    // After a group's members are added at its first member, later
                                    // members of that group fall through this check and are not
                                    // added twice.
                                    useGroupNumbers.Add(control.GroupNumber);
                                    foreach (var subControl in subControls)
                                    {
                                        newControls.Add(subControl);
                                    }
                                }
                                else
                                {
                                    // Kill wrong setted group numbers
                                    control.GroupNumber = 0;
                                    // This branch also catches negative group numbers, which are
                                    // reset to 0 while the control is still kept.
                                    newControls.Add(control);
                                }
                            }
                        }

                        if (screen.Groups.Count == 0)
                        {
                            // Well if there are no group definitions create some with the group number only
                            var groups = screen.Groups;
                            foreach (var control in newControls.Where(c => c.GroupNumber > 0))
                            {
                                // Get returns null for an unknown number, so exactly one group is
                                // created for each distinct positive number.
                                var group = groups.Get(control.GroupNumber);
                                if (group == null)
                                {
                                    group = groups.CreateNewGroup($"Group{control.GroupNumber}", 0, control.GroupNumber);
                                    groups.Add(group);
                                }
                            }
                        }

                        // Set the new controls in an ordered sequence
                        screen.Controls = newControls;
                    }

                    // Template and live tile controls have their group numbers cleared whether or
                    // not the screen had any grouped controls.
                    UpdateTemplateControlGroupNumbers(screen);
                }
                catch (Exception ex)
                {
                    // After an error the screen keeps whichever Controls collection was last
                    // assigned. Any groups already created also stay.
                    LogHelper.Error(ex);
                    // On an error: Kill all applied group numbers
                    foreach (var control in screen.Controls)
                    {
                        if (control.GroupNumber > 0)
                        {
                            control.GroupNumber = 0;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reverses the controls in the main template of each tile, list view and tile view, and in
        /// each live tile of a live tile box. Only one level is reached, and rule-based templates
        /// are not touched. Errors are logged and swallowed, which can leave a screen partly
        /// reversed.
        /// </summary>
        private static void UpdateTemplateControlZIndex(ScreenInfo screen)
        {
            try
            {
                foreach (var control in screen.Controls)
                {
                    if (control is TileInfo || control is ListView2Info || control is TileView2Info)
                    {
                        TemplateInfo templateInfo = null;
                        if (control is TileInfo tile)
                        {
                            templateInfo = tile.Template;
                        }
                        else if (control is ListView2Info listView)
                        {
                            templateInfo = listView.Template;
                        }
                        else if (control is TileView2Info tileView)
                        {
                            templateInfo = tileView.Template;
                        }

                        if (templateInfo != null && templateInfo.Controls != null)
                        {
                            //Reverse the array
                            var newCollection = new ControlInfoCollection();
                            for (int i = templateInfo.Controls.Count - 1; i >= 0; i--)
                            {
                                newCollection.Add(templateInfo.Controls[i]);
                            }

                            templateInfo.Controls = newCollection;
                        }
                    }
                    else if (control is LiveTileBoxInfo liveTileBox)
                    {
                        foreach (var tile in liveTileBox.Tiles)
                        {
                            if (tile.Controls != null)
                            {
                                //Reverse the array
                                var newCollection = new ControlInfoCollection();
                                for (int i = tile.Controls.Count - 1; i >= 0; i--)
                                {
                                    newCollection.Add(tile.Controls[i]);
                                }

                                tile.Controls = newCollection;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        /// <summary>
        /// Unlike UpdateControlZIndex there is no per-screen flag, so every call reverses every
        /// screen and all nested templates again. One try covers all screens, so an error stops the
        /// screens that remain.
        /// </summary>
        private static void NormalizeControlZIndex(PackageInfo package)
        {
            package.ThrowMessageExceptionIfNull("Package data are not available.");

            try
            {
                foreach (var screen in package.Screens)
                {
                    NormalizeRootControlZIndex(screen);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        /// <summary>
        /// Recursive. It reverses this root's controls, then descends into the main and rule-based
        /// templates of contained tiles, list views and tile views, and into live tiles. A null
        /// root or null Controls ends that branch.
        /// </summary>
        private static void NormalizeRootControlZIndex(RootInfo root)
        {
            if (root?.Controls == null)
            {
                return;
            }

            var newCollection = new ControlInfoCollection();
            for (int i = root.Controls.Count - 1; i >= 0; i--)
            {
                newCollection.Add(root.Controls[i]);
            }

            root.Controls = newCollection;

            // Descent runs over the already reversed collection; the order of visiting does not
            // change the result.
            foreach (var control in root.Controls)
            {
                if (control is TileInfo tile)
                {
                    NormalizeRootControlZIndex(tile.Template);
                    NormalizeRuleBasedTemplatesControlZIndex(tile.RuleBasedTemplates);
                }
                else if (control is ListView2Info listView)
                {
                    NormalizeRootControlZIndex(listView.Template);
                    NormalizeRuleBasedTemplatesControlZIndex(listView.RuleBasedTemplates);
                }
                else if (control is TileView2Info tileView)
                {
                    NormalizeRootControlZIndex(tileView.Template);
                    NormalizeRuleBasedTemplatesControlZIndex(tileView.RuleBasedTemplates);
                }
                else if (control is LiveTileBoxInfo liveTileBox)
                {
                    foreach (LiveTileInfo liveTile in liveTileBox.Tiles)
                    {
                        NormalizeRootControlZIndex(liveTile);
                    }
                }
            }
        }

        /// <summary>
        /// Null collections and null entries are tolerated, the latter because
        /// NormalizeRootControlZIndex returns on a null root.
        /// </summary>
        private static void NormalizeRuleBasedTemplatesControlZIndex(RuleBasedTemplateInfoCollection ruleBasedTemplates)
        {
            if (ruleBasedTemplates == null)
            {
                return;
            }

            foreach (var template in ruleBasedTemplates)
            {
                NormalizeRootControlZIndex(template?.Template);
            }
        }

        /// <summary>
        /// Resets positive group numbers to 0 for controls inside templates and live tiles, one
        /// level deep, so grouping is kept only at screen level. Negative numbers are left as they
        /// are.
        /// </summary>
        private static void UpdateTemplateControlGroupNumbers(ScreenInfo screen)
        {
            try
            {
                foreach (var control in screen.Controls)
                {
                    if (control is TileInfo || control is ListView2Info || control is TileView2Info)
                    {
                        TemplateInfo templateInfo = null;
                        if (control is TileInfo tile)
                        {
                            templateInfo = tile.Template;
                        }
                        else if (control is ListView2Info listView)
                        {
                            templateInfo = listView.Template;
                        }
                        else if (control is TileView2Info tileView)
                        {
                            templateInfo = tileView.Template;
                        }

                        if (templateInfo != null && templateInfo.Controls != null)
                        {
                            foreach (var subControl in templateInfo.Controls)
                            {
                                if (subControl.GroupNumber > 0)
                                {
                                    subControl.GroupNumber = 0;
                                }
                            }
                        }
                    }
                    else if (control is LiveTileBoxInfo liveTileBox)
                    {
                        foreach (var tile in liveTileBox.Tiles)
                        {
                            if (tile.Controls != null)
                            {
                                foreach (var subControl in tile.Controls)
                                {
                                    if (subControl.GroupNumber > 0)
                                    {
                                        subControl.GroupNumber = 0;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        /// <summary>
        /// For each S7 list that has items, keeps only the first item. In that item, every value
        /// whose stored type differs from its column's declared type is reset: Number to 0, Boolean
        /// to false, anything else to "". Example: a Number column holding "abc" becomes 0. Lists
        /// with no items are untouched.
        /// </summary>
        private static void ConvertS7DummyData(ref PackageInfo package)
        {
            if (package == null)
            {
                throw new ArgumentNullException(nameof(package));
            }

            foreach (var dataElm in package.Data.Elements)
            {
                if (dataElm is S7ListElementInfo s7Elm)
                {
                    var data = s7Elm.Items.FirstOrDefault();
                    if (data != null)
                    {
                        foreach (var column in s7Elm.Columns)
                        {
                            // The value is looked up by column name, so every column is expected
                            // to have a matching entry in the first item.
                            if (!data.ValueOfType[column.Name].Type.Equals(column.DataType.ToType()))
                            {
                                var dataElement = data.ValueOfType[column.Name];
                                dataElement.Value = column.DataType switch
                                {
                                    DataElementInfoTypes.Number => 0,
                                    DataElementInfoTypes.Boolean => false,
                                    _ => "",
                                };
                            }
                        }

                        // Every other row is dropped, even rows whose types already match.
                        s7Elm.Items.Clear();
                        s7Elm.Items.Add(data);
                    }
                }
            }
        }

        /// <summary>
        /// Works on the raw JSON text before it is deserialized. The pattern is exact, with one
        /// space after the colon, so differently formatted JSON is not changed.
        /// </summary>
        private static string RemoveObdenixDsTypes(string json)
        {
            json = json.Replace("\"ElementTypeName\": \"ObdenixDsStringElementInfo\"",
                "\"ElementTypeName\": \"StringElementInfo\"");
            json = json.Replace("\"ElementTypeName\": \"ObdenixDsNumberElementInfo\"",
                "\"ElementTypeName\": \"NumberElementInfo\"");
            json = json.Replace("\"ElementTypeName\": \"ObdenixDsBooleanElementInfo\"",
                "\"ElementTypeName\": \"BooleanElementInfo\"");

            return json;
        }

        /// <summary>
        /// Replaces the legacy ShowRowGridLines flag on top-level TableGridInfo controls. Each
        /// screen's control gets ShowBorder, ShowHorizontalLines and ShowVerticalLines set to the
        /// same value, plus CornerRadius 0. Controls inside templates are not visited. The tree is
        /// modified in place and returned re-serialized, using Json.NET's default indented
        /// formatting.
        /// </summary>
        private static string ChangeTableGridLines(JObject jObject)
        {
            foreach (JToken screen in jObject["Screens"])
            {
                foreach (JToken screenControl in screen["Controls"])
                {
                    // The control type name is compared exactly, with an ordinal comparison.
                    if (screenControl["ControlTypeName"].Value<string>().Equals("TableGridInfo"))
                    {
                        bool showRowGridLines = screenControl.Value<bool>("ShowRowGridLines");

                        // Controls without the legacy property are skipped. JObject.Add throws if
                        // any of the new properties already exists on the control.
                        if (screenControl["ShowRowGridLines"] != null)
                        {
                            ((JObject)screenControl).Add("ShowBorder", showRowGridLines);
                            ((JObject)screenControl).Add("ShowHorizontalLines", showRowGridLines);
                            ((JObject)screenControl).Add("ShowVerticalLines", showRowGridLines);
                            ((JObject)screenControl).Add("CornerRadius", 0);

                            ((JObject)screenControl).Remove("ShowRowGridLines");
                        }
                    }
                }
            }

            return jObject.ToString();
        }
    }
}
