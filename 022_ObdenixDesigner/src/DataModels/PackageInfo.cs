/*
 * Holds the whole in-memory model of one designer package and keeps its parts consistent with each
 * other. The constructor fills its parts with empty instances plus twelve named global events, and
 * the serialization callbacks adjust the events and the data flags once a package has been loaded.
 * Validate walks the manifest, data, screens and flows and, for UI packages, the list groups,
 * resources, properties and timers, adding every message to one collection. The finder methods
 * read each script of the package, inline or stored as a file in the temporary resources folder,
 * and scan it for a data element, flow, resource, function, screen or control, while the Update
 * methods rewrite those references, the block definitions and the script-folder keys when
 * something is renamed. ToXml writes the package as one XML document and ToJson hands it to the
 * JSON helper.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ActiproSoftware.Text.Parsing;
using ActiproSoftware.Text.Parsing.LLParser.Implementation;
using Newtonsoft.Json;
using Obdenix.Common.Data;
using Obdenix.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.SyntaxEditor;
using Obdenix.Designer.ConnectionManager;

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// Uses the SetProperty, SetUnchanged, clone and Validate hooks it inherits from InfoObject, so
    /// every assignment below goes through the base class's change tracking.
    /// </summary>
    public class PackageInfo: InfoObject
    {
        #region members

        /// <summary>
        /// Backing fields for the properties below. Every setter goes through SetProperty, and all
        /// setters except Type's pass raiseHasChanged: true.
        /// </summary>
        private PackageInfoTypes _type;
        private ManifestInfo _manifest;
        private DataInfo _data;
        private FlowInfoCollection _flows;
        private ScreenSizeInfo _screenSize;
        private ScreenInfoCollection _screens;
        private StyleInfoCollection _styles;
        private ResourceInfoCollection _resources;
        private FunctionScriptInfoCollection _functionScripts;
        private PropertyInfoCollection _properties;
        private EventScriptInfoCollection<GlobalEventScriptInfo> _events;
        private TimerScriptInfoCollection _timers;
        /// <summary>
        /// Backs the Connections property.
        /// </summary>
        private ConnectionInfoCollection _credentialsCollection;
        /// <summary>
        /// Backs the Browser property.
        /// </summary>
        private BrowserInfo _userAgent;
        private ObdenixHubInfo _obdenixHubInfo;
        private PackageExplorerInfo _packageExplorerInfo;
        private PackageDefaultStylesInfo _packageDefaultStylesInfo;
        private ComponentDefinitionInfoCollection _componentDefinitions;
        private ComponentInstanceInfoCollection _componentInstances;

        #endregion

        #region properties

        /// <summary>
        /// Chooses between the UI and Data package kinds. Validate, ToXml and OnDeserializedMethod
        /// branch on it. Unlike the other setters, this one does not pass raiseHasChanged: true.
        /// </summary>
        public PackageInfoTypes Type
        {
            get => _type;
            set => SetProperty(value, ref _type);
        }


        /// <summary>
        /// Json.NET neither writes nor reads this property, so JSON does not carry the manifest.
        /// Validate writes Manifest.Resolution for UI packages.
        /// </summary>
        [JsonIgnore]
        public ManifestInfo Manifest
        {
            get => _manifest;
            set => SetProperty(value, ref _manifest, raiseHasChanged: true);
        }


        public DataInfo Data
        {
            get => _data;
            set => SetProperty(value, ref _data, raiseHasChanged: true);
        }


        public FlowInfoCollection Flows
        {
            get => _flows;
            set => SetProperty(value, ref _flows, raiseHasChanged: true);
        }


        public ScreenSizeInfo ScreenSize
        {
            get => _screenSize;
            set => SetProperty(value, ref _screenSize, raiseHasChanged: true);
        }


        public ScreenInfoCollection Screens
        {
            get => _screens;
            set => SetProperty(value, ref _screens, raiseHasChanged: true);
        }


        public StyleInfoCollection Styles
        {
            get => _styles;
            set => SetProperty(value, ref _styles, raiseHasChanged: true);
        }


        public ResourceInfoCollection Resources
        {
            get => _resources;
            set => SetProperty(value, ref _resources, raiseHasChanged: true);
        }


        /// <summary>
        /// Excluded from Json.NET serialization, like Manifest and Connections. ToXml still reads
        /// it to mark functions that flow triggers call.
        /// </summary>
        [JsonIgnore]
        public FunctionScriptInfoCollection FunctionScripts
        {
            get => _functionScripts;
            set => SetProperty(value, ref _functionScripts, raiseHasChanged: true);
        }


        public PropertyInfoCollection Properties
        {
            get => _properties;
            set => SetProperty(value, ref _properties, raiseHasChanged: true);
        }


        public EventScriptInfoCollection<GlobalEventScriptInfo> Events
        {
            get => _events;
            set => SetProperty(value, ref _events, raiseHasChanged: true);
        }

        public TimerScriptInfoCollection Timers
        {
            get => _timers;
            set => SetProperty(value, ref _timers, raiseHasChanged: true);
        }

        public BrowserInfo Browser
        {
            get => _userAgent;
            set => SetProperty(value, ref _userAgent, raiseHasChanged: true);
        }

        /// <summary>
        /// Excluded from Json.NET serialization. CleanUnreferencedConnections prunes this
        /// collection against the ids found in data, resources, controls and scripts.
        /// </summary>
        [JsonIgnore]
        public ConnectionInfoCollection Connections
        {
            get => _credentialsCollection;
            set => SetProperty(value, ref _credentialsCollection, raiseHasChanged: true);
        }

        public ObdenixHubInfo ObdenixHubInfo
        {
            get => _obdenixHubInfo;
            set => SetProperty(value, ref _obdenixHubInfo, raiseHasChanged: true);
        }

        public PackageExplorerInfo PackageExplorerInfo
        {
            get => _packageExplorerInfo;
            set => SetProperty(value, ref _packageExplorerInfo, raiseHasChanged: true);
        }

        public PackageDefaultStylesInfo PackageDefaultStylesInfo
        {
            get => _packageDefaultStylesInfo;
            set => SetProperty(value, ref _packageDefaultStylesInfo, raiseHasChanged: true);
        }

        public ComponentDefinitionInfoCollection ComponentDefinitions
        {
            get => _componentDefinitions;
            set => SetProperty(value, ref _componentDefinitions, raiseHasChanged: true);
        }

        public ComponentInstanceInfoCollection ComponentInstances
        {
            get => _componentInstances;
            set => SetProperty(value, ref _componentInstances, raiseHasChanged: true);
        }

        /// <summary>
        /// Gets or sets the manifest a newer package keeps in its JSON; null when the package has
        /// none (its manifest then comes from Manifest.xml).
        /// </summary>
        [Browsable(false)]
        public PackageManifestV3 PackageManifestV3 { get; set; }

        #endregion

        #region instance methods

        /// <summary>
        /// Removes the connections no data element, resource, control or script of the package
        /// refers to. Scripts in script files are read from <paramref name="tempPackageFolderPath"/>
        /// when given.
        /// </summary>
        public void CleanUnreferencedConnections(string tempPackageFolderPath = null)
        {
            // The null-conditional call makes this a no-op when Connections has been set to null.
            this.Connections?.CleanUnreferenced(this, tempPackageFolderPath);
        }

        /// <summary>
        /// Assigns every part through its property setter, so each starts as a fresh, empty
        /// instance. SetUnchanged at the end clears the change state those setters raise.
        /// </summary>
        public PackageInfo()
        {
            // A new package starts as a UI package, which turns on the screen, browser and
            // resolution handling in Validate and ToXml.
            this.Type = PackageInfoTypes.UI;
            this.Manifest = new ManifestInfo();
            this.Data = new DataInfo();
            this.Flows = new FlowInfoCollection();
            this.ScreenSize = new ScreenSizeInfo();
            this.Screens = new ScreenInfoCollection();
            this.Styles = new StyleInfoCollection();
            this.Resources = new ResourceInfoCollection();
            this.FunctionScripts = new FunctionScriptInfoCollection();
            this.Properties = new PropertyInfoCollection();
            this.Events = new EventScriptInfoCollection<GlobalEventScriptInfo>();
            this.Timers = new TimerScriptInfoCollection();
            this.Connections = new ConnectionInfoCollection();
            this.Browser = new BrowserInfo();
            this.ObdenixHubInfo = new ObdenixHubInfo();
            this.PackageExplorerInfo = new PackageExplorerInfo();
            this.PackageDefaultStylesInfo = new PackageDefaultStylesInfo();
            this.ComponentDefinitions = new ComponentDefinitionInfoCollection();
            this.ComponentInstances = new ComponentInstanceInfoCollection();

            // The global events get names only and no scripts. ToXml writes only events whose name
            // and script are both non-blank, so these twelve entries add nothing to the XML until
            // a script is filled in.
            this.Events.Add(new GlobalEventScriptInfo() { Name = "SwipedUp" });
            this.Events.Add(new GlobalEventScriptInfo() { Name = "SwipedDown" });
            this.Events.Add(new GlobalEventScriptInfo() { Name = "SwipedLeft" });
            this.Events.Add(new GlobalEventScriptInfo() { Name = "SwipedRight" });
            this.Events.Add(new GlobalEventScriptInfo() { Name = "KeyPressed" });
            this.Events.Add(new GlobalEventScriptInfo() { Name = "KeyInput" });
            this.Events.Add(new GlobalEventScriptInfo() { Name = "ScriptError" });
            this.Events.Add(new GlobalEventScriptInfo() { Name = "DataSourceUpdateFailed" });
            this.Events.Add(new GlobalEventScriptInfo() { Name = "CallIncoming" });
            this.Events.Add(new GlobalEventScriptInfo() { Name = "CallStarted" });
            this.Events.Add(new GlobalEventScriptInfo() { Name = "CallEnded" });
            this.Events.Add(new GlobalEventScriptInfo() { Name = "VoIPSignalReceived" });
            
            // Runs after every setter above, so a freshly built package does not report itself as
            // changed.
            SetUnchanged();
        }

        /// <summary>
        /// Runs before the serializer fills the object. It clears the twelve default events, so the
        /// events come only from the stored data and are not appended after the defaults by a
        /// serializer that reuses an existing collection.
        /// </summary>
        [OnDeserializing]
        internal void OnDeserializingMethod(StreamingContext context)
        {
            this.Events = null;
        }

        /// <summary>
        /// Runs after deserialization has finished and completes the state that
        /// OnDeserializingMethod left open.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            // Create a new events collection if the package doesn't contain any events.
            if (this.Events == null)
            {
                // A package stored without events gets an empty collection here, not the twelve
                // defaults, so later code can enumerate Events without a null check.
                this.Events = new EventScriptInfoCollection<GlobalEventScriptInfo>();
            }

            // Only Data packages are touched. In a loaded Data package every element has its
            // upload and save flags forced off, whatever the stored values were.
            if (this.Type == PackageInfoTypes.Data)
            {
                // Reset the upload and persistence flags of the data elements.
                if (this.Data?.Elements != null)
                {
                    foreach (var element in this.Data.Elements)
                    {
                        // An element can implement both interfaces, so both checks run.
                        // ObdenixListElementInfo is handled separately only when the element is
                        // not an IPersistableElement.
                        if (element is IUploadDefinedVariable uploadableElement)
                            uploadableElement.SetValueOnUpload = false;

                        if (element is IPersistableElement persistableElement)
                            persistableElement.Save = false;
                        else if (element is ObdenixListElementInfo obdenixListElement)
                            obdenixListElement.Save = false;
                    }
                }
            }
        }

        /// <summary>
        /// The clone starts as a new PackageInfo, with the constructor's defaults including the
        /// twelve events. CloneProperties then replaces the parts listed there.
        /// </summary>
        protected override object CloneOverride()
        {
            return new PackageInfo();
        }

        protected override object CloneProperties(object clone)
        {
            // Each part is deep-copied through its own Clone and cast back to its type. The parts
            // cloned without a null-conditional must be non-null when this runs, while
            // ComponentDefinitions and ComponentInstances fall back to empty collections when they
            // are null.
            return base.CloneProperties(clone.As<PackageInfo>(c =>
            {
                c.Manifest = this.Manifest.Clone() as ManifestInfo;
                c.Data = this.Data.Clone() as DataInfo;
                c.Flows = this.Flows.Clone() as FlowInfoCollection;
                c.ScreenSize = this.ScreenSize.Clone() as ScreenSizeInfo;
                c.Screens = this.Screens.Clone() as ScreenInfoCollection;
                c.Styles = this.Styles.Clone() as StyleInfoCollection;
                c.Resources = this.Resources.Clone() as ResourceInfoCollection;
                c.FunctionScripts = this.FunctionScripts.Clone() as FunctionScriptInfoCollection;
                c.Properties = this.Properties.Clone() as PropertyInfoCollection;
                // Replaces the default events that the clone's constructor created with a copy of
                // this package's events.
                c.Events = this.Events.Clone() as EventScriptInfoCollection<GlobalEventScriptInfo>;
                c.Timers = this.Timers.Clone() as TimerScriptInfoCollection;
                c.Connections = this.Connections.Clone() as ConnectionInfoCollection;
                c.ObdenixHubInfo = this.ObdenixHubInfo.Clone() as ObdenixHubInfo;
                c.ComponentDefinitions = this.ComponentDefinitions?.Clone() as ComponentDefinitionInfoCollection ?? new ComponentDefinitionInfoCollection();
                c.ComponentInstances = this.ComponentInstances?.Clone() as ComponentInstanceInfoCollection ?? new ComponentInstanceInfoCollection();
            }));
        }

        /// <summary>
        /// Validates the object.  
        /// </summary>
        /// <param name="messages">Output: Collection of validation error messages.</param>
        /// <returns>true, if no validation error messages were found.</returns>
        public bool Validate(out ValidationResultCollection messages)
        {
            // A new collection is created on every call, so messages from earlier validations
            // never carry over.
            messages = new ValidationResultCollection();

            this.Validate(messages);

            // True only when the walk added no message at all. For example, one duplicate
            // data-element error gives Count 1 and returns false.
            return messages.Count <= 0;
        }

        /// <summary>
        /// Validates the object.
        /// </summary>
        /// <param name="messages">Output: Collection of validation error messages.</param>
        public override void Validate(ValidationResultCollection messages)
        {
            // Opens an ObjectContext scope and registers this package in it for the length of the
            // walk, before any part validates.
            using (ObjectContext.BeginScope(false))
            {
                ObjectContext.Set(this);

                // The manifest is validated before its Resolution is written below, so its own
                // checks see the value from before this call.
                this.Manifest.Validate(messages);

                if (this.Type == PackageInfoTypes.UI)
                {
                    // Builds the resolution text from the screen size. For example, Width 800 and
                    // Height 480 give "800x480".
                    this.Manifest.Resolution = $"{this.ScreenSize.Width}x{this.ScreenSize.Height}";
                }

                // When any two data elements share a name, a single error is added and the
                // per-element validation is skipped entirely.
                if (this.Data.Elements.DuplicatesFound(e => e.Name))
                {
                    messages.AddError(ResourcesHelper.GetValue("PackageInfo_AtLeastOneDataElementIsDefinedMoreThanOnce_"));
                }
                else
                {
                    this.Data.Validate(messages);
                }

                // Screen size and screens are checked only for UI packages. A UI package with zero
                // screens gets one error and no screen-level validation.
                if (this.Type == PackageInfoTypes.UI)
                {
                    this.ScreenSize.Validate(messages);

                    if (this.Screens.Count == 0)
                    {
                        messages.AddError(ResourcesHelper.GetValue("PackageInfo_AtLeastOneScreenMustBeDefined_"));
                    }
                    else
                    {
                        this.Screens.Validate(messages);
                    }
                }

                // Flows are validated for both package types.
                this.Flows.Validate(messages);

                // Resources, properties, timers and the drag-and-drop list groups are checked only
                // for UI packages.
                if (this.Type == PackageInfoTypes.UI)
                {
                    // Search for ListViews and TileViews.
                    foreach (var screen in this.Screens)
                    {
                        // The list and tile views are handled as dynamic, so GroupKey,
                        // DragAndDropMode and Source are resolved at run time and both view types
                        // must expose them.
                        var listViews = screen.Controls.Where(c => c is ListView2Info || c is TileView2Info).Cast<dynamic>();
                        // Only views with a non-empty GroupKey and drag and drop turned on take
                        // part. They are grouped by key into a dictionary from the key string to
                        // the views that share it.
                        var groups = listViews
                            .Where(list => !string.IsNullOrEmpty((string)list.GroupKey) && list.DragAndDropMode != DragAndDropMode.None)
                            .GroupBy(list => list.GroupKey)
                            .ToDictionary(g => (string)g.First().GroupKey, g => g.ToList());
                        foreach (var group in groups)
                        {
                            // The first view in a group that resolves to a list element becomes
                            // the reference, and every later one is compared with it.
                            ListElementInfo oldInfo = null;

                            foreach (var listView in group.Value)
                            {
                                // Resolves the data element named in the view's Source binding.
                                // Views whose source is not a list element are skipped.
                                var info = GetListElementInfo(listView);

                                if (info == null)
                                    continue;

                                if (oldInfo == null)
                                {
                                    oldInfo = info;
                                }
                                else if (oldInfo.Columns != info.Columns)
                                {
                                    // One error is added for each view whose list's Columns differ
                                    // from the reference list's. For example, a group of three
                                    // views where only the third differs yields one error.
                                    messages.AddError(ResourcesHelper.GetValue("PackageInfo_DifferentStructureForGroup"));
                                }
                            }
                        }
                    }

                    this.Resources.Validate(messages);

                    // As with data elements, duplicate property names give one error and skip the
                    // per-property validation.
                    if (this.Properties.DuplicatesFound(p => p.Name))
                    {
                        messages.AddError(ResourcesHelper.GetValue("PackageInfo_AtLeastOnePropertyIsDefinedMoreThanOnce_"));
                    }
                    else
                    {
                        this.Properties.Validate(messages);
                    }

                    this.Timers.Validate(messages);
                }
            }
        }

        /// <summary>
        /// Maps a list or tile view to the list element it shows, using the view's Source binding.
        /// </summary>
        private ListElementInfo GetListElementInfo(dynamic control)
        {
            // Strips the binding braces, so a Source of "{Orders}" becomes "Orders" before the
            // lookup in Data.Elements.
            string source = control.Source.Trim('{', '}');
            // The "as" cast yields null when the named element exists but is not a
            // ListElementInfo.
            var info = this.Data.Elements[source] as ListElementInfo;

            if (info != null)
                return info;
            
            return null;
        }

        /// <summary>
        /// The string overloads below look the name up through the Data.Elements indexer and
        /// delegate to the element overloads.
        /// </summary>
        public bool IsDataElementUsedByControl(string elementName)
        {
            return IsDataElementUsedByControl(this.Data.Elements[elementName]);
        }

        public bool IsDataElementUsedByQuery(string elementName)
        {
            return IsDataElementUsedByQuery(this.Data.Elements[elementName]);
        }

        /// <summary>
        /// Asks the screens whether any control binds to the element.
        /// </summary>
        public bool IsDataElementUsedByControl(DataElementInfo element)
        {
            return this.Screens.IsDataElementUsed(element);
        }

        /// <summary>
        /// Only query list elements are asked, with false as the second argument.
        /// GetQueryListElementsUsingDataElement asks the same question with true.
        /// </summary>
        public bool IsDataElementUsedByQuery(DataElementInfo element)
        {
            return this.Data.Elements.OfType<QueryListElementInfo>().Any(q => q.IsDataElementUsed(element, false));
        }

        public bool IsDataElementUsedByFlows(string elementName)
        {
            return IsDataElementUsedByFlows(this.Data.Elements[elementName]);
        }

        public bool IsDataElementUsedByFlows(DataElementInfo element)
        {
            return this.Flows.IsDataElementUsed(element);
        }

        public bool IsDataElementUsedByListElement(string elementName)
        {
            return IsDataElementUsedByListElement(this.Data.Elements[elementName]);
        }

        /// <summary>
        /// Checks only list elements that are neither primitive or variable lists nor query lists.
        /// IsDataElementUsedByPrimitiveOrVariableList covers the primitive and variable lists, and
        /// IsDataElementUsedByQuery covers the query lists.
        /// </summary>
        public bool IsDataElementUsedByListElement(DataElementInfo element)
        {
            return this.Data.Elements.Where(e => !e.IsPrimitiveOrVariableListType() && !e.IsQueryListType()).Any(e => e.IsDataElementUsed(element));
        }

        public bool IsDataElementUsedByPrimitiveOrVariableList(DataElementInfo element)
        {
            return this.Data.Elements.Where(e => e.IsPrimitiveOrVariableListType()).Any(e => e.IsDataElementUsed(element));
        }

        public bool IsFunctionScriptUsed(FunctionScriptInfo function)
        {
            return this.Flows.IsFunctionScriptUsed(function);
        }

        /// <summary>
        /// Looks up the resource by path through the Resources indexer and checks it with the
        /// object overload.
        /// </summary>
        public bool IsResourceElementUsed(string path)
        {
            return IsResourceElementUsed(this.Resources[path]);
        }

        /// <summary>
        /// A null resource counts as unused. Otherwise the screens, styles and data are asked in
        /// that order, and the first that reports a use returns true. Scripts are checked
        /// separately by GetResourceUsedInScriptFileNames.
        /// </summary>
        public bool IsResourceElementUsed(ResourceInfo resource)
        {
            if (resource != null)
            {
                if (this.Screens.IsResourceElementUsed(resource))
                {
                    return true;
                }

                if (this.Styles.IsResourceElementUsed(resource))
                {
                    return true;
                }

                if (this.Data.IsResourceElementUsed(resource))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Narrower than IsResourceElementUsed: only the screens' controls are asked.
        /// </summary>
        public bool IsResourceElementUsedByControl(ResourceInfo resource)
        {
            if (resource != null)
            {
                if (this.Screens.IsResourceElementUsed(resource))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Only the screens are asked about the style, and only the screens are rewritten when a
        /// style is renamed.
        /// </summary>
        public bool IsStyleElementUsed(StyleInfo style)
        {
            return this.Screens.IsStyleElementUsed(style);
        }

        public void UpdateStyleReferences(string oldName, string newName)
        {
            this.Screens.UpdateStyleReferences(oldName, newName);
        }

        /// <summary>
        /// Uses the same element filter as IsDataElementUsedByListElement but returns the matching
        /// elements instead of a flag.
        /// </summary>
        public List<DataElementInfo> GetListElementsUsingDataElement(DataElementInfo element)
        {
            return this.Data.Elements.Where(e => !e.IsPrimitiveOrVariableListType() && !e.IsQueryListType()).Where(e => e.IsDataElementUsed(element)).ToList();
        }
        
        internal List<QueryListElementInfo> GetQueryListElementsUsingDataElement(DataElementInfo element)
        {
            return this.Data.Elements.OfType<QueryListElementInfo>().Where(e => e.IsDataElementUsed(element, true)).ToList();
        }

        internal List<FlowInfo> GetFlowsUsingDataElement(DataElementInfo element)
        {
            return this.Flows.Where(f => f.IsDataElementUsed(element)).ToList();
        }

        internal List<FlowInfo> GetFlowsUsingFunctionScript(string functionName)
        {
            // The function is looked up in ObdenixProject.Package's FunctionScripts, not in this
            // instance's.
            return GetFlowsUsingFunctionScript(ObdenixProject.Package.FunctionScripts[functionName]);
        }

        internal List<FlowInfo> GetFlowsUsingFunctionScript(FunctionScriptInfo function)
        {
            return this.Flows.Where(f => f.IsFunctionScriptUsed(function)).ToList();
        }

        /// <summary>
        /// The single-argument finder overloads discard the tuple list that the two-argument
        /// overloads return.
        /// </summary>
        public List<string> GetElementUsedInScriptFileNames(string elementName)
        {
            return GetElementUsedInScriptFileNames(elementName, out _);
        }

        /// <summary>
        /// Lists labels for the scripts that name the data element as data.&lt;name&gt;, and
        /// returns the matching script tuples through scriptTuples in the same order as the labels.
        /// </summary>
        public List<string> GetElementUsedInScriptFileNames(string elementName, out List<Tuple<ScreenInfo, InfoObject, ScriptInfo, InfoObject>> scriptTuples)
        {
            // The scripts come from ObdenixProject.Package rather than from this instance.
            var info = ObdenixProject.Package;
            // One lexer instance is created here and reused to parse every script in the loop.
            var lexer = new LuaSyntaxLanguageEdited();
            var scriptNames = new List<string>();

            scriptTuples = new List<Tuple<ScreenInfo, InfoObject, ScriptInfo, InfoObject>>();

            foreach (var scriptTuple in info.GetScripts())
            {
                // The Refreshed event script of the element itself is skipped, so an element's own
                // refresh handler is not reported as a use of that element.
                if (scriptTuple.Item3 is DataEventScriptInfo dataEventScript && 
                    dataEventScript.Name == "Refreshed" && 
                    (scriptTuple.Item2 as DataElementInfo).Name == elementName)
                    continue;

                string script;

                // File scripts are not held in memory. Their text is read from the temporary
                // resources folder under the script's name.
                if (scriptTuple.Item3 is FileScriptInfo)
                {
                    script = File.ReadAllText(Path.Combine(MainWindow.Current.ViewModel.TempPackageResourcesFolderPath, scriptTuple.Item3.Name));
                }
                else
                {
                    script = scriptTuple.Item3.Script;
                }

                // Parses the script text and walks the token stream of the parsed snapshot from
                // the start to the end.
                var data = (LLParseData)lexer.Parse(script);
                var snapshot = data.Snapshot;
                var reader = snapshot.GetReader(0);

                reader.GoToSnapshotStart();

                // Two flags remember the last tokens: containsData after the word "data", and
                // containsPoint after a dot that follows it.
                bool containsData = false;
                bool containsPoint = false;

                while (!reader.IsAtSnapshotEnd)
                {
                    string tokenText = reader.TokenText;

                    // A "data" word starts a new match attempt and clears any dot seen before it.
                    if (reader.Token.Id == (int)LuaToken.SyntaxToken.Word && tokenText == "data")
                    {
                        containsData = true;
                        containsPoint = false;
                    }
                    else if (reader.Token.Id == (int)LuaToken.SyntaxToken.Dot)
                    {
                        containsPoint = true;
                    }
                    else if (reader.Token.Id == (int)LuaToken.SyntaxToken.Operator ||
                             reader.Token.Id == (int)LuaToken.SyntaxToken.Object ||
                             reader.Token.Id == (int)LuaToken.SyntaxToken.Keyword ||
                             reader.Token.Id == (int)LuaToken.SyntaxToken.Word ||
                             reader.Token.Id == (int)LuaToken.SyntaxToken.Property)
                    {
                        // Matches only a name token directly after "data" and a dot. For
                        // "data.Speed" the tokens data, ".", Speed give a match for "Speed", while
                        // "data.car.Speed" resets at "car". The comparison is case-sensitive.
                        if (containsData && containsPoint && elementName == tokenText)
                        {
                            var additionalInfo = "";

                            // The label is the script name plus the owner in brackets: the
                            // control's name, or its display name when the name is empty, with "
                            // [Template]" appended when Item4 is set.
                            if (scriptTuple.Item2 is ControlInfo control)
                            {
                                if (!String.IsNullOrEmpty(control.Name))
                                {
                                    additionalInfo = " (" + control.Name + ")";
                                }
                                else
                                {
                                    additionalInfo = " (" + control.GetDisplayName() + ")";
                                }

                                // Create hint.
                                if (scriptTuple.Item4 != null)
                                {
                                    additionalInfo += " [Template]";
                                }
                            }
                            else if (scriptTuple.Item2 is DataElementInfo element)
                            {
                                additionalInfo = " (" + element.Name + ")";
                            }

                            // For timer scripts this replaces any owner text, so the label becomes
                            // the name followed by " (Timer)".
                            if (scriptTuple.Item3 is TimerScriptInfo)
                                additionalInfo = " (Timer)";

                            // Duplicates are found by comparing labels, so the same script
                            // matching twice is listed once, and its tuple is added only together
                            // with a new label.
                            if (!scriptNames.Contains(scriptTuple.Item3.Name + additionalInfo))
                            {
                                scriptNames.Add(scriptTuple.Item3.Name + additionalInfo);
                                scriptTuples.Add(scriptTuple);
                            }

                            // At maximum 3 script should be listed to the user because a longer list results in a big user interface.
                            if (scriptNames.Count >= 3)
                            {
                                break;
                            }

                            // Both flags clear after every name token, whether it matched or not,
                            // so the next reference must start with "data" again.
                            containsData = false;
                            containsPoint = false;
                        }
                        else
                        {
                            containsData = false;
                            containsPoint = false;
                        }
                    }
                    else
                    {
                        containsData = false;
                        containsPoint = false;
                    }

                    reader.ReadToken();
                }
            }

            return scriptNames;
        }

        public List<string> GetFlowUsedInScriptFileNames(string flowName)
        {
            return GetFlowUsedInScriptFileNames(flowName, out _);
        }

        /// <summary>
        /// Works like GetElementUsedInScriptFileNames, but the prefix word may be "flows" or
        /// "reloadflows" and no script is skipped.
        /// </summary>
        public List<string> GetFlowUsedInScriptFileNames(string flowName, out List<Tuple<ScreenInfo, InfoObject, ScriptInfo, InfoObject>> scriptTuples)
        {
            var info = ObdenixProject.Package;
            var lexer = new LuaSyntaxLanguageEdited();
            var scriptNames = new List<string>();

            scriptTuples = new List<Tuple<ScreenInfo, InfoObject, ScriptInfo, InfoObject>>();

            foreach (var scriptTuple in info.GetScripts())
            {
                string script;

                if (scriptTuple.Item3 is FileScriptInfo)
                {
                    script = File.ReadAllText(Path.Combine(MainWindow.Current.ViewModel.TempPackageResourcesFolderPath, scriptTuple.Item3.Name));
                }
                else
                {
                    script = scriptTuple.Item3.Script;
                }

                var data = (LLParseData)lexer.Parse(script);
                var snapshot = data.Snapshot;
                var reader = snapshot.GetReader(0);

                reader.GoToSnapshotStart();

                var containsFlows = false;
                var containsPoint = false;

                while (!reader.IsAtSnapshotEnd)
                {
                    var tokenText = reader.TokenText;

                    // Either prefix word starts a new match attempt and clears any earlier dot.
                    if (reader.Token.Id == (int) LuaToken.SyntaxToken.Word && (tokenText == "flows" || tokenText == "reloadflows"))
                    {
                        containsFlows = true;
                        containsPoint = false;
                    }
                    else if (reader.Token.Id == (int) LuaToken.SyntaxToken.Dot)
                    {
                        containsPoint = true;
                    }
                    else if (reader.Token.Id == (int) LuaToken.SyntaxToken.Operator ||
                             reader.Token.Id == (int) LuaToken.SyntaxToken.Object ||
                             reader.Token.Id == (int) LuaToken.SyntaxToken.Keyword ||
                             reader.Token.Id == (int) LuaToken.SyntaxToken.Word ||
                             reader.Token.Id == (int) LuaToken.SyntaxToken.Property)
                    {
                        // For "flows.Sync" or "reloadflows.Sync" the match is for "Sync". The name
                        // comparison is case-sensitive.
                        if (containsFlows && containsPoint && flowName == tokenText)
                        {
                            var additionalInfo = "";

                            if (scriptTuple.Item2 is ControlInfo control)
                            {
                                if (!String.IsNullOrEmpty(control.Name))
                                {
                                    additionalInfo = " (" + control.Name + ")";
                                }
                                else
                                {
                                    additionalInfo = " (" + control.GetDisplayName() + ")";
                                }

                                // Create hint.
                                if (scriptTuple.Item4 != null)
                                {
                                    additionalInfo += " [Template]";
                                }
                            }
                            else if (scriptTuple.Item2 is DataElementInfo element)
                            {
                                additionalInfo = " (" + element.Name + ")";
                            }

                            if (scriptTuple.Item3 is TimerScriptInfo)
                                additionalInfo = " (Timer)";

                            if (!scriptNames.Contains(scriptTuple.Item3.Name + additionalInfo))
                            {
                                scriptNames.Add(scriptTuple.Item3.Name + additionalInfo);
                                scriptTuples.Add(scriptTuple);
                            }

                            // At maximum 3 script should be listed to the user because a longer list results in a big user interface.
                            if (scriptNames.Count >= 3)
                            {
                                break;
                            }

                            containsFlows = false;
                            containsPoint = false;
                        }
                        else
                        {
                            containsFlows = false;
                            containsPoint = false;
                        }
                    }
                    else
                    {
                        containsFlows = false;
                        containsPoint = false;
                    }

                    reader.ReadToken();
                }
            }

            return scriptNames;
        }
        
        public List<string> GetResourceUsedInScriptFileNames(ResourceInfo resource)
        {
            return GetResourceUsedInScriptFileNames(resource, out _);
        }

        /// <summary>
        /// Lists the scripts that contain a string literal ending in the resource's file name, with
        /// the matching tuples returned through scriptTuples.
        /// </summary>
        public List<string> GetResourceUsedInScriptFileNames(ResourceInfo resource, out List<Tuple<ScreenInfo, InfoObject, ScriptInfo, InfoObject>> scriptTuples)
        {
            var info = ObdenixProject.Package;
            var lexer = new LuaSyntaxLanguageEdited();
            // Both sides are lowercased, and EndsWith is also case-insensitive, so case never
            // decides a match.
            var fileName = resource.FileName.ToLowerInvariant();
            var scriptNames = new List<string>();

            scriptTuples = new List<Tuple<ScreenInfo, InfoObject, ScriptInfo, InfoObject>>();

            foreach (var scriptTuple in info.GetScripts())
            {
                string script;

                if (scriptTuple.Item3 is FileScriptInfo)
                {
                    script = File.ReadAllText(Path.Combine(MainWindow.Current.ViewModel.TempPackageResourcesFolderPath, scriptTuple.Item3.Name));
                }
                else
                {
                    script = scriptTuple.Item3.Script;
                }

                var data = (LLParseData)lexer.Parse(script);
                var snapshot = data.Snapshot;
                var reader = snapshot.GetReader(0);

                reader.GoToSnapshotStart();

                while (!reader.IsAtSnapshotEnd)
                {
                    var tokenText = reader.TokenText;

                    // Only string tokens are tested, after stripping the quotes. For FileName
                    // "Logo.png", the literal 'images/logo.png' matches and 'logo.png.bak' does
                    // not.
                    if (reader.Token.Id == (int)LuaToken.SyntaxToken.String
                            && tokenText.Trim('\'', '"').ToLowerInvariant().EndsWith(fileName, StringComparison.OrdinalIgnoreCase)
                    )
                    {
                        var additionalInfo = "";

                        if (scriptTuple.Item2 is ControlInfo control)
                        {
                            if (!String.IsNullOrEmpty(control.Name))
                            {
                                additionalInfo = " (" + control.Name + ")";
                            }
                            else
                            {
                                additionalInfo = " (" + control.GetDisplayName() + ")";
                            }

                            // Create hint.
                            if (scriptTuple.Item4 != null)
                            {
                                additionalInfo += " [Template]";
                            }
                        }
                        else if (scriptTuple.Item2 is DataElementInfo element)
                        {
                            additionalInfo = " (" + element.Name + ")";
                        }

                        if (scriptTuple.Item3 is TimerScriptInfo)
                            additionalInfo = " (Timer)";

                        // This finder has no stopping rule: every string token of every script is
                        // tested, and repeated labels are listed once.
                        if (!scriptNames.Contains(scriptTuple.Item3.Name + additionalInfo))
                        {
                            scriptNames.Add(scriptTuple.Item3.Name + additionalInfo);
                            scriptTuples.Add(scriptTuple);
                        }
                    }

                    reader.ReadToken();
                }
            }

            return scriptNames;
        }

        public List<string> GetFunctionUsedInScriptFileNames(string functionName)
        {
            return GetFunctionUsedInScriptFileNames(functionName, out _);
        }

        /// <summary>
        /// Lists the scripts in which an identifier token equals the function name, ignoring case.
        /// </summary>
        public List<string> GetFunctionUsedInScriptFileNames(string functionName, out List<Tuple<ScreenInfo, InfoObject, ScriptInfo, InfoObject>> scriptTuples)
        {
            var info = ObdenixProject.Package;
            var lexer = new LuaSyntaxLanguageEdited();
            // Lowercased once here so that each token only needs to be lowercased before the
            // equality test.
            var function = functionName.ToLowerInvariant();
            var scripts = new List<ScriptInfo>();
            var scriptNames = new List<string>();
            
            scriptTuples = new List<Tuple<ScreenInfo, InfoObject, ScriptInfo, InfoObject>>();

            foreach (var scriptTuple in info.GetScripts())
            {
                string script;

                if (scriptTuple.Item3 is FileScriptInfo)
                {
                    script = File.ReadAllText(Path.Combine(MainWindow.Current.ViewModel.TempPackageResourcesFolderPath, scriptTuple.Item3.Name));
                }
                else
                {
                    script = scriptTuple.Item3.Script;
                }

                var data = (LLParseData)lexer.Parse(script);
                var snapshot = data.Snapshot;
                var reader = snapshot.GetReader(0);

                reader.GoToSnapshotStart();

                while (!reader.IsAtSnapshotEnd)
                {
                    var tokenText = reader.TokenText;

                    if (reader.Token.Id == (int)LuaToken.SyntaxToken.Identifier
                        && tokenText.ToLowerInvariant() == function)
                    {
                        var additionalInfo = "";

                        if (scriptTuple.Item2 is ControlInfo control)
                        {
                            if (!String.IsNullOrEmpty(control.Name))
                            {
                                additionalInfo = " (" + control.Name + ")";
                            }
                            else
                            {
                                additionalInfo = " (" + control.GetDisplayName() + ")";
                            }

                            // Create hint.
                            if (scriptTuple.Item4 != null)
                            {
                                additionalInfo += " [Template]";
                            }
                        }
                        else if (scriptTuple.Item2 is DataElementInfo element)
                        {
                            additionalInfo = " (" + element.Name + ")";
                        }

                        if (scriptTuple.Item3 is TimerScriptInfo)
                            additionalInfo = " (Timer)";

                        // Duplicates are found by script object, not by label. Two different
                        // scripts that produce the same label therefore both appear in the list.
                        if (!scripts.Contains(scriptTuple.Item3))
                        {
                            scriptNames.Add(scriptTuple.Item3.Name + additionalInfo);
                            scripts.Add(scriptTuple.Item3);
                            scriptTuples.Add(scriptTuple);
                        }
                    }

                    reader.ReadToken();
                }
            }

            return scriptNames;
        }

        /// <summary>
        /// Lists the scripts that name a screen as screens["Name"] or showscreen("Name"). No tuples
        /// are returned.
        /// </summary>
        public List<string> GetScreenUsedInScriptFileNames(string screenName)
        {
            var info = ObdenixProject.Package;
            var lexer = new LuaSyntaxLanguageEdited();
            var scriptNames = new List<string>();

            foreach (var scriptTuple in info.GetScripts())
            {
                string script;

                if (scriptTuple.Item3 is FileScriptInfo)
                {
                    script = File.ReadAllText(Path.Combine(MainWindow.Current.ViewModel.TempPackageResourcesFolderPath, scriptTuple.Item3.Name));
                }
                else
                {
                    script = scriptTuple.Item3.Script;
                }

                var data = (LLParseData)lexer.Parse(script);
                var snapshot = data.Snapshot;
                var reader = snapshot.GetReader(0);

                reader.GoToSnapshotStart();

                // A small state machine: step 0 waits for screens or showscreen, step 1 for the
                // matching opening bracket, step 2 for a string, and step 3 for the matching
                // closing bracket.
                int step = 0;
                string func = null;
                string name = null;

                while (!reader.IsAtSnapshotEnd)
                {
                    var tokenText = reader.TokenText;

                    // "screens" must lex as an Object token and "showscreen" as an Identifier. The
                    // word found is kept in func so that the later steps know which brackets to
                    // expect.
                    if (step == 0 && (reader.Token.Id == (int)LuaToken.SyntaxToken.Object && tokenText == "screens" || reader.Token.Id == (int)LuaToken.SyntaxToken.Identifier && tokenText == "showscreen"))
                    {
                        step = 1;
                        func = tokenText;
                    }
                    else if (step == 1 && (func == "screens" && reader.Token.Id == (int)LuaToken.SyntaxToken.BracketOpen || func == "showscreen" && reader.Token.Id == (int)LuaToken.SyntaxToken.ParenthesisOpen))
                    {
                        // screens must be followed by "[" and showscreen by "(". Any other token
                        // sends the machine back to step 0 through the final else.
                        step = 2;
                    }
                    else if (
                             step == 2 && reader.Token.Id == (int)LuaToken.SyntaxToken.String)
                    {
                        // Single quotes are trimmed first and then double quotes, so both 'Main'
                        // and "Main" give Main.
                        name = tokenText.Trim('\'').Trim('"');
                        step = 3;
                    }
                    else if (step == 3 && (func == "screens" && reader.Token.Id == (int)LuaToken.SyntaxToken.BracketClose || func == "showscreen" && reader.Token.Id == (int)LuaToken.SyntaxToken.ParenthesisClose))
                    {
                        // The screen name is compared ignoring case. For example, screens["main"]
                        // matches a screen named "Main".
                        if (name != null && name.Equals(screenName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            var additionalInfo = "";

                            if (scriptTuple.Item2 is ControlInfo control)
                            {
                                if (!String.IsNullOrEmpty(control.Name))
                                {
                                    additionalInfo = " (" + control.Name + ")";
                                }
                                else
                                {
                                    additionalInfo = " (" + control.GetDisplayName() + ")";
                                }

                                // Create hint.
                                if (scriptTuple.Item4 != null)
                                {
                                    additionalInfo += " [Template]";
                                }
                            }
                            else if (scriptTuple.Item2 is DataElementInfo element)
                            {
                                additionalInfo = " (" + element.Name + ")";
                            }

                            if (scriptTuple.Item3 is TimerScriptInfo)
                                additionalInfo = " (Timer)";

                            if (!scriptNames.Contains(scriptTuple.Item3.Name + additionalInfo))
                            {
                                scriptNames.Add(scriptTuple.Item3.Name + additionalInfo);
                            }

                            // At maximum 3 script should be listed to the user because a longer list results in a big user interface.
                            if (scriptNames.Count >= 3)
                            {
                                break;
                            }
                        }

                        // The machine resets after each closing bracket, matched or not, so the
                        // next reference is recognised from step 0.
                        step = 0;
                        func = null;
                        name = null;
                    }
                    else
                    {
                        step = 0;
                        func = null;
                        name = null;
                    }

                    reader.ReadToken();
                }
            }

            return scriptNames;
        }

        /// <summary>
        /// Resolves the screen by index in ObdenixProject.Package and casts it to RootInfo before
        /// the search.
        /// </summary>
        public bool ContainsControlName(string controlName, int screenIndex)
        {
            return ContainsControlName(controlName, (RootInfo)ObdenixProject.Package.Screens[screenIndex]);
        }

        /// <summary>
        /// Only the direct Controls of the root are searched, with a case-sensitive ordinal
        /// comparison. A null root or a null Controls list gives false.
        /// </summary>
        public bool ContainsControlName(string controlName, RootInfo root)
        {
            if (root?.Controls == null)
                return false;

            foreach (var c in root.Controls)
            {
                if (c.Name?.Equals(controlName, StringComparison.Ordinal) == true)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// A null or empty control name gives false at once. Otherwise the method returns true at
        /// the first script that ScriptHelper reports as referencing the control.
        /// </summary>
        public bool ContainsControlUsedInScriptFileNames(string controlName)
        {
            if (controlName.IsNullOrEmpty())
                return false;

            foreach (var scriptTuple in ObdenixProject.Package.GetScripts())
            {
                string script;

                if (scriptTuple.Item3 is FileScriptInfo)
                {
                    script = File.ReadAllText(Path.Combine(MainWindow.Current.ViewModel.TempPackageResourcesFolderPath, scriptTuple.Item3.Name));
                }
                else
                {
                    script = scriptTuple.Item3.Script;
                }

                if (ScriptHelper.ContainsReferencedControl(script, controlName))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Unlike the other finders, this adds the full text of each script that references the
        /// control, not a label, and it does no de-duplication.
        /// </summary>
        public List<string> GetControlUsedInScriptFileNames(string controlName)
        {
            var info = ObdenixProject.Package;
            var scriptNames = new List<string>();

            foreach (var scriptTuple in info.GetScripts())
            {
                string script;

                if (scriptTuple.Item3 is FileScriptInfo)
                {
                    script = File.ReadAllText(Path.Combine(MainWindow.Current.ViewModel.TempPackageResourcesFolderPath, scriptTuple.Item3.Name));
                }
                else
                {
                    script = scriptTuple.Item3.Script;
                }

                if (ScriptHelper.ContainsReferencedControl(script, controlName))
                    scriptNames.Add(script);
            }

            return scriptNames;
        }
        
        /// <summary>
        /// Gathers the connection ids that every script of this package refers to, with each id
        /// listed once.
        /// </summary>
        public List<string> GetConnectionIdsUsedInScripts(string packageTempFilePath = null)
        {
            var lexer = new LuaSyntaxLanguageEdited();
            var usedInScriptsIds = new List<string>();

            foreach (var scriptTuple in this.GetScripts())
            {
                string script;

                if (scriptTuple.Item3 is FileScriptInfo)
                {
                    // Given a package folder, file scripts are read from its Resources subfolder.
                    // Otherwise they are read from the temporary resources folder, as in the
                    // finders.
                    script = File.ReadAllText(packageTempFilePath != null 
                        ? Path.Combine(packageTempFilePath, "Resources", scriptTuple.Item3.Name)
                        : Path.Combine(MainWindow.Current.ViewModel.TempPackageResourcesFolderPath, scriptTuple.Item3.Name));
                }
                else
                {
                    script = scriptTuple.Item3.Script;
                }

                // Ids that are already in the list from earlier scripts are left out, so the
                // result lists each id once.
                usedInScriptsIds.AddRange(ConnectionManagerHelper.ParseConnectionIdsFromScript(script, lexer).Where(id => !usedInScriptsIds.Contains(id)));
            }

            return usedInScriptsIds;
        }

        /// <summary>
        /// Takes the ids of connection resources, skipping null ids. The same id can appear more
        /// than once.
        /// </summary>
        public List<string> GetConnectionIdsUsedInResources()
        {
            var connectionsIds = new List<string>();

            foreach (var resource in this.Resources)
                if (resource is ConnectionResourceInfo connectionResource && connectionResource.ConnectionId != null)
                    connectionsIds.Add(connectionResource.ConnectionId);

            return connectionsIds;
        }

        /// <summary>
        /// Only the top-level controls of each screen are visited, and repeated ids are kept.
        /// </summary>
        public List<string> GetConnectionIdsUsedInControls()
        {
            var connectionsIds = new List<string>();

            foreach (var screen in this.Screens)
                foreach (var control in screen.Controls)
                    if (control is ConnectionControlInfo connectionControl && connectionControl.ConnectionId != null)
                        connectionsIds.Add(connectionControl.ConnectionId);

            return connectionsIds;
        }

        /// <summary>
        /// Passes the rename to every list element that Data returns as a list element.
        /// </summary>
        public void UpdateDataElementInListElements(string oldName, string newName)
        {
            foreach (var element in this.Data.GetListElements())
            {
                element.UpdateDataElementReferences(oldName, newName);
            }
        }

        public void UpdateDataElementInQueryListElements(string oldName, string newName)
        {
            foreach (QueryListElementInfo element in this.Data.GetQueryListElements())
            {
                element.ReplaceSource(oldName, newName);
            }
        }

        public void UpdateDataElementInFlows(string oldName, string newName)
        {
            this.Flows.UpdateDataElementReferences(oldName, newName);
        }

        /// <summary>
        /// Rewrites references to a renamed data element, or to a column of a list when
        /// updateColumn is true, in each script's blocks definition and in its script text.
        /// </summary>
        public void UpdateDataElementInScripts(string oldName, string newName, bool updateColumn, string listName)
        {
            foreach (var scriptTuple in this.GetScripts())
            {
                // blocksUpdated becomes true when either the blocks XML or the script text
                // changed, and it decides whether the text is written back.
                bool blocksUpdated = false;
                bool isScript = false;

                var script = scriptTuple.Item3;
                string scriptFileName = null;
                string scriptData = null;

                // The temporary resources folder, where file scripts are read and written.
                var packager = MainWindow.Current.ViewModel.TempPackageResourcesFolderPath;

                // Only scripts with a blocks definition get the XML update, which is saved back to
                // the script before the text is handled.
                if (script.ContainsBlocksDefinition())
                {
                    // Update blocks XML.
                    var blocks = new Obdenix.BuildingBlocks.BlocksXmlUpdater(script.ReadBlocksDefinition());
                    // A column rename replaces the column inside the named list, a non-blank
                    // listName with updateColumn false renames the list itself, and anything else
                    // falls back to a plain text replacement.
                    if (updateColumn)
                    {
                        blocksUpdated = blocks.ReplaceColumn(listName, oldName, newName);
                    }
                    else if (listName.IsNotNullOrWhiteSpace())
                    {
                        blocksUpdated = blocks.ReplaceList(oldName, newName);
                    }
                    else
                    {
                        blocksUpdated = blocks.ReplaceText(oldName, newName);
                    }

                    // Update block XML in project model.
                    if (blocksUpdated)
                    {
                        script.SaveBlocksDefinition(blocks.Xml);
                    }  
                }

                // Update script content.
                if (script is FileScriptInfo)
                {
                    // isScript marks a file-backed script, so the save step below writes the file
                    // instead of setting Script.
                    isScript = true;

                    // For file scripts the path is the temporary resources folder, the same folder
                    // the finder methods above read from.
                    scriptFileName = Path.Combine(packager, script.Name);
                    scriptData = File.ReadAllText(scriptFileName);
                }
                else
                {
                    scriptData = script.Script;
                }

                // The text replacement mirrors the blocks update: column references within
                // listName, or references to the element itself.
                if (updateColumn)
                {
                    if (ScriptHelper.TryReplaceReferencedSourceColumn(scriptData, null, listName, oldName, newName, out string updatedScript))
                    {
                        scriptData = updatedScript;
                        blocksUpdated = true;
                    }
                }
                else
                {
                    if (ScriptHelper.TryReplaceReferencedSource(scriptData, null, oldName, newName, out string updatedScript))
                    {
                        scriptData = updatedScript;
                        blocksUpdated = true;
                    }
                }

                // Save script.
                if (blocksUpdated)
                {
                    // Inline scripts get their Script property set, and file scripts are written
                    // back to the same path they were read from. When nothing changed, neither
                    // happens.
                    if (!isScript)
                    {
                        script.Script = scriptData;
                    }
                    else
                    {
                        File.WriteAllText(scriptFileName, scriptData);
                    }
                }
            }
        }

        public void UpdateDataElementInControls(string oldName, string newName)
        {
            // Skips the update when either name is null or whitespace. Otherwise every screen
            // rewrites its own control bindings.
            if (oldName.IsNotNullOrWhiteSpace() && newName.IsNotNullOrWhiteSpace())
            {
                foreach (var screen in this.Screens)
                {
                    screen.UpdateDataElementReferences(oldName, newName);
                }
            }
        }

        /// <summary>
        /// Same read, replace and save cycle as UpdateDataElementInScripts, but for flow names,
        /// with blocks always updated by plain text replacement.
        /// </summary>
        public void UpdateFlowInScripts(string oldName, string newName)
        {
            foreach (var scriptTuple in this.GetScripts())
            {
                bool blocksUpdated = false;
                bool isScript = false;

                var script = scriptTuple.Item3;
                string scriptFileName = null;
                string scriptData = null;

                var packager = MainWindow.Current.ViewModel.TempPackageResourcesFolderPath;

                if (script.ContainsBlocksDefinition())
                {
                    // Update blocks XML.
                    var blocks = new Obdenix.BuildingBlocks.BlocksXmlUpdater(script.ReadBlocksDefinition());
                    blocksUpdated = blocks.ReplaceText(oldName, newName);

                    // Update block XML in project model.
                    if (blocksUpdated)
                    {
                        script.SaveBlocksDefinition(blocks.Xml);
                    }
                }

                // Update script content.
                if (script is FileScriptInfo)
                {
                    isScript = true;

                    scriptFileName = Path.Combine(packager, script.Name);
                    scriptData = File.ReadAllText(scriptFileName);
                }
                else
                {
                    scriptData = script.Script;
                }

                if (ScriptHelper.TryReplaceReferencedFlow(scriptData, null, oldName, newName, out string updatedScript))
                {
                    scriptData = updatedScript;
                    blocksUpdated = true;
                }


                // Save script.
                if (blocksUpdated)
                {
                    if (!isScript)
                    {
                        script.Script = scriptData;
                    }
                    else
                    {
                        File.WriteAllText(scriptFileName, scriptData);
                    }
                }
            }
        }

        /// <summary>
        /// Only the flows hold function references outside the scripts. Script text is handled by
        /// UpdateFunctionInScripts.
        /// </summary>
        public void UpdateFunctionScriptReferences(string oldName, string newName)
        {
            this.Flows.UpdateFunctionScriptReferences(oldName, newName);
        }

        public void UpdateFunctionInScripts(string oldName, string newName)
        {
            foreach (var scriptTuple in this.GetScripts())
            {
                bool blocksUpdated = false;
                bool isScript = false;

                var script = scriptTuple.Item3;
                string scriptFileName = null;
                string scriptData = null;

                var packager = MainWindow.Current.ViewModel.TempPackageResourcesFolderPath;

                if (script.ContainsBlocksDefinition())
                {
                    // Update blocks XML.
                    var blocks = new Obdenix.BuildingBlocks.BlocksXmlUpdater(script.ReadBlocksDefinition());
                    blocksUpdated = blocks.ReplaceText(oldName, newName);

                    // Update block XML in project model.
                    if (blocksUpdated)
                    {
                        script.SaveBlocksDefinition(blocks.Xml);
                    }
                }

                // Update script content.
                if (script is FileScriptInfo)
                {
                    isScript = true;

                    scriptFileName = Path.Combine(packager, script.Name);
                    scriptData = File.ReadAllText(scriptFileName);
                }
                else
                {
                    scriptData = script.Script;
                }

                // ScriptHelper decides which function references in the text are replaced. The
                // blocks update above is a plain text replacement.
                if (ScriptHelper.TryReplaceReferencedFunction(scriptData, oldName, newName, out string updatedScript))
                {
                    scriptData = updatedScript;
                    blocksUpdated = true;
                }

                // Save script.
                if (blocksUpdated)
                {
                    if (!isScript)
                    {
                        script.Script = scriptData;
                    }
                    else
                    {
                        File.WriteAllText(scriptFileName, scriptData);
                    }
                }
            }
        }

        /// <summary>
        /// Renames a screen in the scripts. When no control is given, the control-event script
        /// paths and folder keys are renamed first.
        /// </summary>
        public void UpdateScreenInScripts(string oldName, string newName, ControlInfo controlInfo = null)
        {
            if (controlInfo == null)
            {
                this.UpdateScreenInScriptFolderPaths(oldName, newName);
            }

            foreach (var scriptTuple in this.GetScripts(controlInfo))
            {
                bool blocksUpdated = false;
                bool isScript = false;

                var script = scriptTuple.Item3;
                string scriptFileName = null;
                string scriptData = null;

                var packager = MainWindow.Current.ViewModel.TempPackageResourcesFolderPath;

                if (script.ContainsBlocksDefinition())
                {
                    // Update blocks XML.
                    var blocks = new Obdenix.BuildingBlocks.BlocksXmlUpdater(script.ReadBlocksDefinition());
                    blocksUpdated = blocks.ReplaceText(oldName, newName);

                    // Update block XML in project model.
                    if (blocksUpdated)
                    {
                        script.SaveBlocksDefinition(blocks.Xml);
                    }
                }

                // Update script content.
                if (script is FileScriptInfo)
                {
                    isScript = true;

                    scriptFileName = Path.Combine(packager, script.Name);
                    scriptData = File.ReadAllText(scriptFileName);
                }
                else
                {
                    scriptData = script.Script;
                }

                // The text replacement is done by ScriptHelper. The blocks XML above gets a plain
                // text replacement of the old name.
                if (ScriptHelper.TryReplaceReferencedScreen(scriptData, oldName, newName, out string updatedScript))
                {
                    scriptData = updatedScript;
                    blocksUpdated = true;
                }

                // Save script.
                if (blocksUpdated)
                {
                    if (!isScript)
                    {
                        script.Script = scriptData;
                    }
                    else
                    {
                        File.WriteAllText(scriptFileName, scriptData);
                    }
                }
            }
        }

        /// <summary>
        /// Moves control-event script paths and script-folder keys from the old screen name to the
        /// new one.
        /// </summary>
        private void UpdateScreenInScriptFolderPaths(string oldName, string newName)
        {
            // Nothing happens when a name is null or empty, or when the two names are identical.
            if (string.IsNullOrEmpty(oldName) || string.IsNullOrEmpty(newName) || oldName == newName)
            {
                return;
            }

            // With oldName "Main" and newName "Home", "/Main/Buttons" becomes "/Home/Buttons" and
            // "/Main" becomes "/Home". "/Mainframe/x" is left alone because the prefix includes
            // the trailing slash.
            var oldPathPrefix = "/" + oldName + "/";
            var oldPathExact = "/" + oldName;
            var newPathPrefix = "/" + newName + "/";
            var newPathExact = "/" + newName;

            foreach (var scriptTuple in this.GetScripts<ScriptInfo>())
            {
                if (!(scriptTuple.Item3 is ControlEventScriptInfo eventScript) || string.IsNullOrEmpty(eventScript.Path))
                {
                    continue;
                }

                // The path comparisons ignore case, so "/main/Buttons" is also moved to
                // "/Home/Buttons".
                if (eventScript.Path.StartsWith(oldPathPrefix, StringComparison.OrdinalIgnoreCase))
                {
                    eventScript.Path = newPathPrefix + eventScript.Path.Substring(oldPathPrefix.Length);
                }
                else if (string.Equals(eventScript.Path, oldPathExact, StringComparison.OrdinalIgnoreCase))
                {
                    eventScript.Path = newPathExact;
                }
            }

            // Without a ControlScriptFolder entry in the explorer metadata there are no folder
            // keys to move, and the method returns after updating the paths.
            if (this.PackageExplorerInfo?.PackageExplorerFoldersInfo == null ||
                !this.PackageExplorerInfo.PackageExplorerFoldersInfo.TryGetValue(TreeViewNodeItemTypes.ControlScriptFolder,
                    out var controlScriptFolders) || controlScriptFolders == null)
            {
                return;
            }

            // Folder keys have no leading slash. For example, "Main" and "Main/Buttons" are
            // selected, but "Mainframe" is not.
            var keyPrefix = oldName + "/";
            // The keys are copied into a list first, because entries are added and removed below
            // and a dictionary cannot change while it is being enumerated.
            var keysToRemove = controlScriptFolders.Keys.Where(k =>
                !string.IsNullOrEmpty(k) && (k.StartsWith(keyPrefix, StringComparison.OrdinalIgnoreCase) ||
                                             string.Equals(k, oldName, StringComparison.OrdinalIgnoreCase))).ToList();

            if (keysToRemove.Count <= 0)
            {
                return;
            }

            foreach (var key in keysToRemove)
            {
                string newKey;
                // A key equal to the old name becomes the new name. A sub-folder keeps its suffix,
                // so "Main/Buttons" becomes "Home/Buttons".
                if (string.Equals(key, oldName, StringComparison.OrdinalIgnoreCase))
                {
                    newKey = newName;
                }
                else
                {
                    // Preserve sub-path suffix exactly as-is
                    newKey = newName + key.Substring(oldName.Length);
                }

                // If the new key already exists, the old entry is kept as it is: nothing is moved
                // and nothing is removed.
                if (!controlScriptFolders.ContainsKey(newKey))
                {
                    controlScriptFolders[newKey] = controlScriptFolders[key];
                    controlScriptFolders.Remove(key);
                }
            }

            // Raised once after all moves, so listeners of the explorer metadata refresh a single
            // time.
            this.PackageExplorerInfo.RaisePropertyChanged(nameof(PackageExplorerInfo.PackageExplorerFoldersInfo));
        }

        /// <summary>
        /// Gives a duplicated screen its own script paths and folder entries under the new name,
        /// leaving the original screen's paths and folders unchanged.
        /// </summary>
        internal bool DuplicateScreenInScriptFolderPaths(ScreenInfo originalScreen, ScreenInfo clonedScreen, string oldName, string newName)
        {
            // Returns false without doing anything for empty or equal names, or when either screen
            // is null.
            if (string.IsNullOrEmpty(oldName) || string.IsNullOrEmpty(newName) || oldName == newName ||
                originalScreen == null || clonedScreen == null)
            {
                return false;
            }

            var oldPathPrefix = "/" + oldName + "/";
            var oldPathExact = "/" + oldName;
            var newPathPrefix = "/" + newName + "/";
            var newPathExact = "/" + newName;

            // Clone path references inside cloned screen control events
            var count = Math.Min(originalScreen.Controls.Count, clonedScreen.Controls.Count);
            // Controls are paired by index up to the shorter list. This relies on the clone
            // keeping the original's control and event order.
            for (var i = 0; i < count; i++)
            {
                var originalControl = originalScreen.Controls[i];
                var clonedControl = clonedScreen.Controls[i];
                if (originalControl == null || clonedControl == null)
                {
                    continue;
                }

                // Events are paired by index in the same way. Pairs where either event is not a
                // control-event script are skipped.
                var eventCount = Math.Min(originalControl.Events.Count, clonedControl.Events.Count);
                for (var eventIndex = 0; eventIndex < eventCount; eventIndex++)
                {
                    if (!(originalControl.Events[eventIndex] is ControlEventScriptInfo originalEventScript) ||
                        !(clonedControl.Events[eventIndex] is ControlEventScriptInfo duplicatedEventScript))
                    {
                        continue;
                    }

                    // A null or empty path is copied over as it is.
                    if (string.IsNullOrEmpty(originalEventScript.Path))
                    {
                        duplicatedEventScript.Path = originalEventScript.Path;
                        continue;
                    }

                    // Same mapping as the rename: with "Main" to "Main2", "/Main/Click" becomes
                    // "/Main2/Click" on the clone, and paths under other screens are copied
                    // unchanged.
                    if (originalEventScript.Path.StartsWith(oldPathPrefix, StringComparison.OrdinalIgnoreCase))
                    {
                        duplicatedEventScript.Path = newPathPrefix + originalEventScript.Path.Substring(oldPathPrefix.Length);
                    }
                    else if (string.Equals(originalEventScript.Path, oldPathExact, StringComparison.OrdinalIgnoreCase))
                    {
                        duplicatedEventScript.Path = newPathExact;
                    }
                    else
                    {
                        duplicatedEventScript.Path = originalEventScript.Path;
                    }
                }
            }

            // Only folder changes decide the return value. Path rewrites alone leave it false.
            var duplicatedScreenInFolders = false;

            // Clone folder metadata for the new screen and all of its descendant
            // sub-folders (originals are left untouched).
            if (this.PackageExplorerInfo?.PackageExplorerFoldersInfo != null &&
                this.PackageExplorerInfo.PackageExplorerFoldersInfo.TryGetValue(TreeViewNodeItemTypes.ControlScriptFolder,
                    out var controlScriptFolders) &&
                controlScriptFolders != null)
            {
                var keyPrefix = oldName + "/";
                // New entries are collected in a separate dictionary, because the folder
                // dictionary cannot be changed while it is being enumerated.
                var clonedEntries = new Dictionary<string, PackageExplorerItemInfo>();

                foreach (var kvp in controlScriptFolders)
                {
                    if (string.IsNullOrEmpty(kvp.Key))
                    {
                        continue;
                    }

                    string newKey;
                    if (kvp.Key.StartsWith(keyPrefix, StringComparison.OrdinalIgnoreCase))
                    {
                        newKey = newName + kvp.Key.Substring(oldName.Length);
                    }
                    else if (string.Equals(kvp.Key, oldName, StringComparison.OrdinalIgnoreCase))
                    {
                        newKey = newName;
                    }
                    else
                    {
                        continue;
                    }

                    // Keys that already exist under the new name are not overwritten.
                    if (controlScriptFolders.ContainsKey(newKey))
                    {
                        continue;
                    }

                    // Each entry gets its own clone of the folder item, or a new empty item when
                    // the value is null, so the two screens do not share folder objects.
                    clonedEntries[newKey] = (kvp.Value?.Clone() as PackageExplorerItemInfo) ?? new PackageExplorerItemInfo();
                }

                if (clonedEntries.Count > 0)
                {
                    foreach (var kvp in clonedEntries)
                    {
                        controlScriptFolders[kvp.Key] = kvp.Value;
                    }

                    this.PackageExplorerInfo.RaisePropertyChanged(nameof(PackageExplorerInfo.PackageExplorerFoldersInfo));
                    duplicatedScreenInFolders = true;
                }
            }

            // True only when at least one folder entry was added for the new screen.
            return duplicatedScreenInFolders;
        }

        /// <summary>
        /// Deletes the script-folder keys of a screen: the screen name itself and every "Name/..."
        /// sub-folder, ignoring case.
        /// </summary>
        internal bool RemoveScreenFromScriptFolderPaths(string screenName)
        {
            if (string.IsNullOrEmpty(screenName) ||
                this.PackageExplorerInfo?.PackageExplorerFoldersInfo == null ||
                !this.PackageExplorerInfo.PackageExplorerFoldersInfo.TryGetValue(TreeViewNodeItemTypes.ControlScriptFolder,
                    out var controlScriptFolders) || controlScriptFolders == null)
            {
                return false;
            }

            var keyPrefix = screenName + "/";
            var keysToRemove = controlScriptFolders.Keys.Where(k =>
                !string.IsNullOrEmpty(k) && (k.StartsWith(keyPrefix, StringComparison.OrdinalIgnoreCase) ||
                                             string.Equals(k, screenName, StringComparison.OrdinalIgnoreCase))).ToList();

            if (keysToRemove.Count == 0)
            {
                return false;
            }

            foreach (var key in keysToRemove)
            {
                controlScriptFolders.Remove(key);
            }

            this.PackageExplorerInfo.RaisePropertyChanged(nameof(PackageExplorerInfo.PackageExplorerFoldersInfo));
            // True when at least one key was removed. The change notification is raised only in
            // that case.
            return true;
        }

        /// <summary>
        /// Brings control-event script paths and folder keys back in line with the current screen
        /// titles, and returns true when anything changed.
        /// </summary>
        internal bool RepairControlEventScriptPaths()
        {
            if (this.Screens == null)
            {
                return false;
            }

            // Screen titles are collected ignoring case, so both phases compare first segments
            // without regard to case.
            var screenTitles = new HashSet<string>(
                this.Screens.Where(s => !string.IsNullOrEmpty(s?.Title)).Select(s => s.Title),
                StringComparer.OrdinalIgnoreCase);

            var modified = false;

            // Phase 1: Path repair — for every control-event script whose Path
            // does NOT begin with its owner's screen title, try the first segment
            // as an alternate-case screen title; if it matches, update the path.
            foreach (var screen in this.Screens)
            {
                if (string.IsNullOrEmpty(screen?.Title))
                {
                    continue;
                }

                var ownerTitle = screen.Title;
                var pathPrefix = "/" + ownerTitle + "/";
                var pathExact = "/" + ownerTitle;

                foreach (var control in screen.Controls)
                {
                    foreach (var eventScript in control.Events.OfType<ControlEventScriptInfo>())
                    {
                        if (string.IsNullOrEmpty(eventScript.Path))
                        {
                            continue;
                        }

                        // Path is already correct
                        if (eventScript.Path.StartsWith(pathPrefix, StringComparison.OrdinalIgnoreCase) ||
                            string.Equals(eventScript.Path, pathExact, StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }

                        // For a control on screen "Home" with path "/Main/Buttons" and a screen
                        // titled "Main", the first segment is "Main" and the remainder is
                        // "Buttons", giving "/Home/Buttons".
                        var trimmed = eventScript.Path.TrimStart('/');
                        var firstSlash = trimmed.IndexOf('/');
                        var firstSegment = firstSlash < 0 ? trimmed : trimmed.Substring(0, firstSlash);

                        // Paths whose first segment is empty or is not any screen's title are left
                        // untouched.
                        if (string.IsNullOrEmpty(firstSegment) ||
                            !screenTitles.Contains(firstSegment) ||
                            string.Equals(firstSegment, ownerTitle, StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }

                        // A path with no second segment, such as "/Main", becomes the bare owner
                        // path "/Home".
                        var remainder = firstSlash < 0 ? string.Empty : trimmed.Substring(firstSlash + 1);
                        eventScript.Path = string.IsNullOrEmpty(remainder)
                            ? pathExact
                            : pathPrefix + remainder;
                        modified = true;
                    }
                }
            }

            // Phase 2: Folder metadata cleanup — remove control script folder
            // keys whose owner title no longer belongs to any screen (deleted screen rule).
            if (this.PackageExplorerInfo?.PackageExplorerFoldersInfo != null &&
                this.PackageExplorerInfo.PackageExplorerFoldersInfo.TryGetValue(
                    TreeViewNodeItemTypes.ControlScriptFolder, out var controlScriptFolders) &&
                controlScriptFolders != null)
            {
                // A key is orphaned when the part before its first slash is not a current screen
                // title. For example, "Old/Sub" is removed when no screen is titled "Old".
                var orphanedKeys = controlScriptFolders.Keys.Where(k =>
                {
                    if (string.IsNullOrEmpty(k))
                    {
                        return false;
                    }

                    var firstSlash = k.IndexOf('/');
                    var first = firstSlash < 0 ? k : k.Substring(0, firstSlash);

                    return !screenTitles.Contains(first);
                }).ToList();

                if (orphanedKeys.Count > 0)
                {
                    foreach (var key in orphanedKeys)
                    {
                        controlScriptFolders.Remove(key);
                    }

                    this.PackageExplorerInfo.RaisePropertyChanged(nameof(PackageExplorerInfo.PackageExplorerFoldersInfo));
                    modified = true;
                }
            }

            return modified;
        }

        /// <summary>
        /// Renames a control in the scripts. Both the blocks XML and the text update are limited by
        /// the title of the screen currently open in the main window.
        /// </summary>
        public void UpdateControlInScripts(string oldName, string newName, ControlInfo controlInfo = null)
        {
            foreach (var scriptTuple in this.GetScripts(controlInfo))
            {
                bool blocksUpdated = false;
                bool isScript = false;

                var script = scriptTuple.Item3;
                string scriptFileName = null;
                string scriptData = null;

                var packager = MainWindow.Current.ViewModel.TempPackageResourcesFolderPath;

                // ElementAtOrDefault gives null when the current index is outside the screen list,
                // and the title is then null.
                var screenName = ObdenixProject.Package.Screens.ElementAtOrDefault(MainWindow.Current.ViewModel.CurrentScreenIndex)?.Title;

                if (script.ContainsBlocksDefinition())
                {
                    // Update blocks XML. 
                    var blocks = new Obdenix.BuildingBlocks.BlocksXmlUpdater(script.ReadBlocksDefinition());
                    // The blocks XML is checked against the current screen's title before the old
                    // name is replaced.
                    blocksUpdated = blocks.ReplaceTextWithScreenCheck(oldName, newName, screenName);

                    // Update block XML in project model.
                    if (blocksUpdated)
                    {
                        script.SaveBlocksDefinition(blocks.Xml);
                    }
                }

                // Update script content.
                if (script is FileScriptInfo)
                {
                    isScript = true;

                    scriptFileName = Path.Combine(packager, script.Name);
                    scriptData = File.ReadAllText(scriptFileName);
                }
                else
                {
                    scriptData = script.Script;
                }

                // The same screen title is passed to the text replacement.
                if (ScriptHelper.TryReplaceReferencedControl(scriptData, screenName, oldName, newName, out string updatedScript))
                {
                    scriptData = updatedScript;
                    blocksUpdated = true;
                }

                // Save script.
                if (blocksUpdated)
                {
                    if (!isScript)
                    {
                        script.Script = scriptData;
                    }
                    else
                    {
                        File.WriteAllText(scriptFileName, scriptData);
                    }
                }
            }
        }

        #endregion

        #region serialization

        /// <summary>
        /// Writes the package into a string as indented XML.
        /// </summary>
        public string ToXml()
        {
            using (var stream = new StringWriter())
            {
                // The writer is disposed before the string is read, so everything it buffered has
                // reached the StringWriter.
                using (XmlTextWriter writer = new XmlTextWriter(stream) { Formatting = System.Xml.Formatting.Indented })
                {
                    this.ToXml(writer);
                }

                return stream.ToString();
            }
        }

        /// <summary>
        /// Writes the package as one root element with its sections in a fixed order: properties,
        /// resources, data, flows, events, timers, browser, hub and screens.
        /// </summary>
        public void ToXml(XmlTextWriter writer)
        {
            // A null writer throws before any scope is opened.
            writer.ThrowIfNull(nameof(writer));

            // Opens an ObjectContext scope and registers the package, so the parts' own ToXml
            // calls run inside it.
            using (ObjectContext.BeginScope(false))
            {
                ObjectContext.Set(this);

                var resourcesTemporarilyAdded = new List<ResourceInfo>();
                // The list is shared through the context under this key. Resources that nested
                // writers add to it are removed from Resources after the root element is closed.
                ObjectContext.Set("ResourcesTemporarilyAdded", resourcesTemporarilyAdded);

                // Root element in the package's XML namespace. Every section below is written
                // inside it.
                writer.WriteStartElement("Obdenix", "http://schemas.vendor.example/pbmx/2015");


                this.Properties.ToXml(writer);
                this.Resources.ToXml(writer);
                this.Data.ToXml(writer);

                // The flows section is left out entirely when there are no flows.
                if (this.Flows.Count > 0)
                {
                    // We need to do that because a function could be triggered from flow but be not used in any script.
                    foreach (var flow in this.Flows)
                    {
                        foreach (var functionTrigger in flow.Triggers.OfType<FunctionFlowTriggerInfo>())
                        {
                            var function = this.FunctionScripts[functionTrigger.Name];

                            if (function != null)
                            {
                                // Functions named by a flow's function trigger are flagged here,
                                // even when no script calls them. A trigger whose name matches no
                                // function is skipped.
                                function.CheckFlowTriggersInRuntime = true;
                            }
                        }
                    }

                    this.Flows.ToXml(writer);
                }

                if (this.Events != null && this.Events.Count > 0)
                {
                    // Only events with a non-blank name and script are written. When none qualify,
                    // no Events element appears at all.
                    var validEvents = this.Events.Where(e => !e.Name.IsNullOrWhiteSpace() && !e.Script.IsNullOrWhiteSpace()).ToArray();

                    if (validEvents.Length > 0)
                    {
                        writer.WriteStartElement("Events");

                        foreach (var eventScript in validEvents)
                        {
                            writer.WriteStartElement("Event");

                            // Each event is written as attributes of its own element, with its
                            // script text stored in the Script attribute.
                            writer.WriteAttributeString("Name", eventScript.Name);
                            writer.WriteAttributeString("Script", eventScript.Script);

                            writer.WriteEndElement();
                        }

                        writer.WriteEndElement();
                    }
                }

                this.Timers.ToXml(writer);

                // Browser settings are written only for UI packages.
                if (this.Type == PackageInfoTypes.UI)
                {
                    this.Browser.ToXml(writer);
                }

                this.ObdenixHubInfo.ToXml(writer);
                this.Screens.ToXml(writer);

                writer.WriteEndElement();

                // Runs after the root element is closed. This removal is what keeps the
                // temporarily added resources out of the package once the XML has been written.
                foreach (var resource in resourcesTemporarilyAdded)
                {
                    this.Resources.Remove(resource);
                }
            }

        }

        /// <summary>
        /// Passes this package and false to the JSON helper. The properties marked [JsonIgnore]
        /// above are not in the result.
        /// </summary>
        public string ToJson()
        {
            return Helpers.JsonHelper.SerializePackage(this, false);
        }

        #endregion
    }
}
