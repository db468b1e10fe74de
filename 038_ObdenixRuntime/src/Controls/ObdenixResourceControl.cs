using Obdenix.Common.Logging;
using Obdenix.Runtime.ConnectionManager;
using Obdenix.Runtime.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Obdenix.Runtime.Controls
{
    /// <summary>
    /// Obdenix control base class for PPC Resources
    /// </summary>
    /// <typeparam name="TBaseControl">Base type for this Control</typeparam>
    public abstract class ObdenixResourceControl<TBaseControl>
        : ObdenixControl<TBaseControl>, IDisposable, IResourceItem
        where TBaseControl : System.Windows.FrameworkElement
    {
        /// <summary>
        /// Identifies the <see cref="WebAuthScheme"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty WebAuthSchemeProperty = DependencyProperty.Register(
            nameof(WebAuthScheme),
            typeof(string), typeof(ObdenixResourceControl<TBaseControl>), new PropertyMetadata(null));

        /// <summary>
        /// Identifies the <see cref="WebAuthParameter"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty WebAuthParameterProperty = DependencyProperty.Register(
            nameof(WebAuthParameter),
            typeof(string), typeof(ObdenixResourceControl<TBaseControl>), new PropertyMetadata(null));

        /// <summary>
        /// Identifies the <see cref="Source"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register(
            nameof(Source),
            typeof(string), typeof(ObdenixResourceControl<TBaseControl>),
            new PropertyMetadata(null, OnSourcePropertyChanged));

        /// <summary>
        /// Identifies the <see cref="Token"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TokenProperty = DependencyProperty.Register(
            nameof(Token),
            typeof(string), typeof(ObdenixResourceControl<TBaseControl>), new PropertyMetadata(null));

        /// <summary>
        /// Identifies the <see cref="Username"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty UsernameProperty = DependencyProperty.Register(
            nameof(Username),
            typeof(string), typeof(ObdenixResourceControl<TBaseControl>), new PropertyMetadata(null));

        /// <summary>
        /// Identifies the <see cref="FileSource"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty FileSourceProperty = DependencyProperty.Register(
            nameof(FileSource),
            typeof(FileSourceType), typeof(ObdenixResourceControl<TBaseControl>),
            new PropertyMetadata(FileSourceType.Unknown));

        /// <summary>
        /// Identifies the <see cref="ResourceID"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ResourceIDProperty = DependencyProperty.Register(
            nameof(ResourceID),
            typeof(string), typeof(ObdenixResourceControl<TBaseControl>),
            new PropertyMetadata(null, OnResourceIDPropertyChanged));

        /// <summary>
        /// Identifies the <see cref="Filename"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty FilenameProperty = DependencyProperty.Register(
            nameof(Filename),
            typeof(string), typeof(ObdenixResourceControl<TBaseControl>),
            new PropertyMetadata(null, OnFilenamePropertyChanged));

        /// <summary>
        /// The resource ID this control is currently registered with for callbacks; UpdateSource
        /// only rewrites the source while ResourceID still equals this value.
        /// </summary>
        private string _lastResourceID;
        /// <summary>
        /// Holds a ResourceID that arrived before the template was applied; OnApplyTemplate
        /// registers it and then clears it.
        /// </summary>
        private string _resourceIDCache;
        /// <summary>
        /// Set whenever a ResourceID is applied, and cleared only by UpdateResourceAsync, so
        /// HasResourceIDChanged reports a change that no resource update has answered yet.
        /// </summary>
        private bool _onResourceIDChanged = false;

        /// <summary>
        /// While true, UpdateSource keeps the old network share resource instead of asking the
        /// resource manager to remove it when unused.
        /// </summary>
        private bool _suppressResourceCleanup;
        /// <summary>
        /// When true, changes of the source are not applied to the resource.
        /// </summary>
        public bool UpdateSourceIgnore = false;

        #region Public Properties

        /// <summary>
        /// Web Authentication scheme.
        /// </summary>
        public string WebAuthScheme
        {
            get => (string)GetValue(WebAuthSchemeProperty);
            set => SetValue(WebAuthSchemeProperty, value);
        }

        /// <summary>
        /// Web Authentication parameter for scheme.
        /// </summary>
        public string WebAuthParameter
        {
            get => (string)GetValue(WebAuthParameterProperty);
            set => SetValue(WebAuthParameterProperty, value);
        }

        /// <summary>
        /// Source File path of resource.
        /// </summary>
        public string Source
        {
            get => (string)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        /// <summary>
        /// Forwards to the instance handler so subclasses can override OnSourceChanged.
        /// </summary>
        private static void OnSourcePropertyChanged (DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ObdenixResourceControl<TBaseControl>)d).OnSourceChanged((string)e.OldValue, (string)e.NewValue);
        }

        /// <summary>
        /// Dependency property change handler for property <see cref="Source"/>
        /// </summary>
        /// <param name="oldValue">Old value of <see cref="Source"/> property</param>
        /// <param name="newValue">New value of <see cref="Source"/> property</param>
        protected virtual void OnSourceChanged (string oldValue, string newValue)
        {
            // Before the template exists there is no bound resource to rewrite, so a source set
            // early is only stored in the property.
            if (TemplateApplied)
            {
                // The source is rewritten first so that Refresh reloads the resource the new
                // ResourceID points to.
                UpdateSource(newValue);
                Refresh();
            }
        }

        /// <summary>
        /// Source token for file.
        /// </summary>
        public string Token
        {
            get => (string)GetValue(TokenProperty);
            set => SetValue(TokenProperty, value);
        }

        /// <summary>
        /// Source username for file.
        /// </summary>
        public string Username
        {
            get => (string)GetValue(UsernameProperty);
            set => SetValue(UsernameProperty, value);
        }

        /// <summary>
        /// Source file type of resource.
        /// </summary>
        public FileSourceType FileSource
        {
            get => (FileSourceType)GetValue(FileSourceProperty);
            set => SetValue(FileSourceProperty, value);
        }

        /// <summary>
        /// Resource identifier.
        /// </summary>
        public string ResourceID
        {
            get => (string)GetValue(ResourceIDProperty);
            set => SetValue(ResourceIDProperty, value);
        }

        /// <summary>
        /// A null ResourceID is dropped here, so clearing the property never unregisters the
        /// callback; the null check in OnResourceIDChanged only matters for direct calls from
        /// subclasses.
        /// </summary>
        private static void OnResourceIDPropertyChanged (DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue == null)
            {
                return;
            }

            ((ObdenixResourceControl<TBaseControl>)d).OnResourceIDChanged((string)e.OldValue, (string)e.NewValue);
        }

        /// <summary>
        /// Dependency property change handler for property <see cref="ResourceID"/>
        /// </summary>
        /// <param name="oldValue">Old value of <see cref="ResourceID"/> property</param>
        /// <param name="newValue">New value of <see cref="ResourceID"/> property</param>
        protected virtual void OnResourceIDChanged (string oldValue, string newValue)
        {
            if (newValue == null)
            {
                Log.Error("An attempt was made to set a zero value as a resource.");
                return;
            }

            // Registering needs the template, so the ID is cached and applied later by
            // OnApplyTemplate.
            if (TemplateApplied)
            {
                _onResourceIDChanged = true;
                UpdateResourceID(newValue);
            }
            else
            {
                _resourceIDCache = newValue;
            }
        }

        /// <summary>
        /// Filename for the image to be displayed in this control.<br/>
        /// If a ResourceID is set, the resource for the corresponding file is retrieved from the Obdenix
        /// runtime's resource management.<br/>
        /// When a new file is set in the source, a new ResourceID is set for the corresponding file.
        /// </summary>
        [ForcePropertyCallback(nameof(OnFilenameChangedFromConditionalFormatting))]
        public string Filename
        {
            get => (string)GetValue(FilenameProperty);
            set => SetValue(FilenameProperty, value);
        }

        private static void OnFilenamePropertyChanged (DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ObdenixResourceControl<TBaseControl>)d).OnFilenameChanged((string)e.OldValue, (string)e.NewValue);
        }

        /// <summary>
        /// Dependency property change handler for property <see cref="Filename"/>
        /// </summary>
        protected virtual void OnFilenameChanged (string oldValue, string newValue)
        {
            // Nothing happens unless the current ResourceID resolves to a resource; a control with
            // no resource ignores Filename changes.
            var rm = RuntimePage.Current.ViewerEngine.ResourceManager;
            var res = rm.GetResourceByID(ResourceID);

            if (res != null)
            {
                // in case the ResourceID has not been changed from the outside, but the filename changed:
                //   - if the new Filename does not exist, use it as a new value and set the source property

                var anotherRes = rm.GetByResourcePathAndFilename(res, newValue);
                // The filename matches another known resource next to the current one, so the
                // control switches to it instead of building a new source.
                if (anotherRes != null)
                {
                    if (anotherRes.ID != res.ID)
                    {
                        ResourceID = anotherRes.ID;
                        Refresh();
                    }
                }

                // A null or blank filename with no matching resource is ignored.
                if (anotherRes == null && newValue.IsNotNullOrWhiteSpace())
                {
                    // UpdateSource only rewrites the source when ResourceID equals
                    // _lastResourceID, so the two are forced equal here.
                    _lastResourceID = ResourceID;
                    if (ResourceID != null)
                    {
                        // When a file is changed through a script and the resource ID is not changed,
                        // the resource is deleted and replaced by a new one. The trigger that deletes
                        // the resource must be suppressed in this scenario, because the resource will
                        // be used again by the UI control and can not be removed because of that.

                        _suppressResourceCleanup = true;
                        // The finally block clears the flag even if UpdateSource throws, so later
                        // source changes can still remove unused network resources.
                        try
                        {
                            UpdateSource(newValue);
                        }
                        finally
                        {
                            _suppressResourceCleanup = false;
                        }

                        Refresh();
                    }
                }
            }
        }

        /// <summary>
        /// Callback method that is triggered by conditional formatting to update the resource, without interfering
        /// with the already set file source.
        /// </summary>
        protected virtual void OnFilenameChangedFromConditionalFormatting ()
        {
            // A null old value is passed because this path runs even when the filename is
            // unchanged.
            OnFilenameChanged(null, Filename);
        }

        #endregion


        #region Publich Methods

        /// <summary>
        /// Refreshes the Resource this control was bound to.<br/>
        /// This also includes the file download from the source, for example.
        /// </summary>
        [MoonSharp.Interpreter.Interop.MoonSharpVisible(true)]
        public void Refresh()
        {
            // Runs on the dispatcher, so the reload happens later and Refresh returns before it
            // finishes.
            Dispatcher.RunAsync(() =>
            {
                if (ResourceID != null)
                {
                    var resource = RuntimePage.Current.ViewerEngine.ResourceManager.GetResourceByID(ResourceID);

                    if (resource != null)
                    {
                        resource.Reload();
                        return;
                    }
                }

                Log.Info("No resource ID defined.");
            });
        }

        /// <summary>
        /// Sets the source and reset the resource id of the control, then retrieve a new item.
        /// </summary>
        /// <param name="source">The new source that should be retrieved.</param>
        /// <param name="timeout">Timout in milliseconds to wait for download of resource.</param>
        /// <returns>The new source item.</returns>
        [MoonSharp.Interpreter.Interop.MoonSharpVisible(true)]
        public bool SetSourceAndWait(string source, double timeout = 5000)
        {
            // Blocks the calling thread until the dispatcher work finishes; the reload waits up to
            // the given timeout.
            return Dispatcher.RunWithHighPriorityAsync(async () =>
            {
                UpdateSource(source);

                if (ResourceID != null)
                {
                    var resource = RuntimePage.Current.ViewerEngine.ResourceManager.GetResourceByID(ResourceID);

                    if (resource != null)
                    {
                        // The result is false whenever there is no ResourceID or the ID does not
                        // resolve to a resource.
                        return await resource.ReloadAsync((int)timeout);
                    }
                }

                Log.Info("No resource ID defined.");
                return false;
            }).GetAwaiter().GetResult();
        }

        #endregion

        #region Protected Methods

        /// <inheritdoc/>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Applies a ResourceID that was set before the template existed.
            if (_resourceIDCache != null)
            {
                _onResourceIDChanged = true;
                UpdateResourceID(_resourceIDCache);
                _resourceIDCache = null;
            }
        }

        /// <summary>
        /// Create a new resource if needed.
        /// </summary>
        /// <returns>True if new resource was created.</returns>
        protected virtual bool CreateResourceIfNeeded ()
        {
            try
            {
                // A resource is created only when no ResourceID is set; otherwise false is
                // returned and the caller registers the existing ID.
                if (ResourceID == null)
                {
                    var resourceManager = RuntimePage.Current.ViewerEngine.ResourceManager;
                    Resource resource = null;
                    bool resourceWasUsed = false;
                    switch (FileSource)
                    {
                        case FileSourceType.File:
                            resourceWasUsed = resourceManager.TryGetOrUseNewInstance(new FileResource(Source), out resource);
                            break;
                        case FileSourceType.URL:
                            resourceWasUsed = resourceManager.TryGetOrUseNewInstance(new UrlResource(Source, WebAuthScheme, WebAuthParameter), out resource);
                            break;
                        case FileSourceType.Dropbox:
                            resourceWasUsed = resourceManager.TryGetOrUseNewInstance(new DropboxResource(Source, Token), out resource);
                            break;
                        case FileSourceType.OneDrive:
                            resourceWasUsed = resourceManager.TryGetOrUseNewInstance(new OneDriveResource(Source, Token), out resource);
                            break;
                        case FileSourceType.SharePoint:
                            resourceWasUsed = resourceManager.TryGetOrUseNewInstance(new SharePointResource(Source, Token), out resource);
                            break;
                        case FileSourceType.Office365:
                            resourceWasUsed = resourceManager.TryGetOrUseNewInstance(new MicrosoftGraphResource(Source, Token), out resource);
                            break;
                        case FileSourceType.GoogleDrive:
                            resourceWasUsed = resourceManager.TryGetOrUseNewInstance(new GoogleDriveResource(Source, Token), out resource);
                            break;
                        case FileSourceType.NetworkShareFileDirect:
                            resourceWasUsed = resourceManager.TryGetOrUseNewInstance(new NetworkShareFileDirectResource(Source), out resource);
                            break;
                        default:
                            // Thrown for FileSourceType.Unknown or any other unlisted type; the catch
                            // below logs it and returns false.
                            throw new NotImplementedException();
                    }

                    if (resource != null)
                    {
                        // For a shared instance, the reload interval is only ever lowered, so the
                        // fastest refresh time among its controls wins. Example: an existing
                        // interval of 60 with a RefreshTime of 10 becomes 10.
                        if (resourceWasUsed)
                        {
                            uint refreshTime = GetReloadIntervalInSeconds();
                            if (resource is ReloadableResource reloadable && refreshTime < reloadable.ReloadInterval)
                            {
                                reloadable.ReloadInterval = refreshTime;
                            }
                        }
                        else
                        {
                            // A new instance is added to the manager only when no matching
                            // resource was there already.
                            resourceManager.AddResource(resource);
                        }

                        // Setting ResourceID raises OnResourceIDChanged, which registers this
                        // control for callbacks.
                        ResourceID = resource.ID;
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }

            return false;
        }

        /// <inheritdoc/>
        protected override void UpdateVisual()
        {
            base.UpdateVisual();

            // A new resource registers itself through the ResourceID change, so only the existing
            // ID has to be registered here.
            if (!CreateResourceIfNeeded())
            {
                UpdateResourceID(ResourceID);
            }
        }

        /// <summary>
        /// Update the data source for the control.
        /// </summary>
        /// <param name="source">The new source for the control.</param>
        protected virtual void UpdateSource (string source)
        {
            try
            {
                // Set while UpdateResourceID writes the normalized source back, so that write does
                // not start another source change.
                if (UpdateSourceIgnore)
                    return;

                // Only a control whose current resource is already registered can switch its
                // source; every other case is logged and nothing changes.
                if (ResourceID != null && ResourceID == _lastResourceID)
                {
                    var resourceManager = RuntimePage.Current.ViewerEngine.ResourceManager;
                    var currentResource = resourceManager.GetResourceByID(_lastResourceID);

                    if (currentResource != null)
                    {
                        if (currentResource is FileResource)
                        {
                            // Local files are looked up by their data-scheme URI, and only files
                            // that the manager already holds can be used.
                            var newSourceUri = UriSchemeHelper.CreatePbmxDataSchemeUri(source)?.ToString();

                            if (newSourceUri == null)
                            {
                                throw new MessageException("Unable to create local URI string.");
                            }

                            var targetResource = resourceManager.GetResourceBySource(newSourceUri, true);

                            if (targetResource != null)
                            {
                                // simple case - use existing FileResource
                                ResourceID = targetResource.ID;
                            }
                            else
                            {
                                Log.Error("Unable to set source for the current control (file resource not available).");
                            }
                        }
                        else if (currentResource is UrlResource urlResource)
                        {
                            // the new source should be a valid URI here, so we
                            // can try to create a new UrlResource and display it

                            if (!Uri.TryCreate(source, UriKind.Absolute, out Uri newUri))
                            {
                                Log.Error("Source is not a valid URI.");
                                return;
                            }

                            /* path and query part of source URI, since PathAndQuery can not store any fragments */
                            string sourcePathAndQuery = newUri.PathAndQuery;

                            // current source
                            string currentSource = urlResource.Source;
                            string evaluatedCurrentSource = currentSource;
                            // A stored source that contains script code or parameters is evaluated
                            // first, so the comparison uses the value actually in effect.
                            if (!string.IsNullOrEmpty(currentSource) && ScriptHelper.ContainsCodeOrParameter(currentSource))
                            {
                                evaluatedCurrentSource = ScriptHelper.EvalText(urlResource.HostId, currentSource, true);
                            }

                            // check if we need to craete a new UrlResource
                            Resource newResource = urlResource;
                            // When the path is unchanged, the current resource is kept and only
                            // its connection may change.
                            if (!evaluatedCurrentSource.Equals(sourcePathAndQuery, StringComparison.InvariantCulture))
                            {
                                // a different URI, so we might need to create a new UrlResource with the correct source...
                                newResource = resourceManager.GetResourceBySource(sourcePathAndQuery, true);
                            }

                            // the port number is always part of the string
                            var newHost = $"{newUri.Scheme}://{newUri.Host}:{newUri.Port}";

                            // get the host for the current connection
                            string currentHost = urlResource.Connection?.Host ?? string.Empty;
                            string evaluatedCurrentHost = currentHost;
                            if (!string.IsNullOrEmpty(currentHost) && ScriptHelper.ContainsCodeOrParameter(currentHost))
                            {
                                evaluatedCurrentHost = ScriptHelper.EvalText(urlResource.HostId, currentHost, true);
                            }

                            // check for the correct connection 
                            UrlResourceConnection connection = urlResource.Connection;
                            if (!evaluatedCurrentHost.Equals(newHost, StringComparison.InvariantCulture))
                            {
                                connection = ConnectionManagerHelper.GetUrlConnectionByHost(newHost);
                            }

                            // When no known connection matches the host, a temporary connection is
                            // registered so the resource has something to point to.
                            if (connection == null)
                            {
                                connection = new UrlResourceConnection()
                                {
                                    Id = ConnectionManagerHelper.CreateUniqueIdFromString("temp"),
                                    Host = newHost
                                };
                                RuntimePage.Current.ViewerEngine.Obdenix.ConnectionCollection.Add(connection);
                            }


                            // create a new UrlResource if necessary
                            if (newResource == null)
                            {
                                // The headers are copied into a new dictionary, so later edits to
                                // the new resource do not change the old one.
                                var newHeaders = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
                                foreach (var (name, value) in urlResource.Headers)
                                {
                                    newHeaders.Add(name, value);
                                }

                                newResource = new UrlResource(sourcePathAndQuery)
                                {
                                    Body = urlResource.Body,
                                    Headers = newHeaders,
                                    HttpMethod = urlResource.HttpMethod,
                                    ReloadInterval = urlResource.ReloadInterval,
                                    ConnectionId = connection.Id
                                };

                                resourceManager.AddResource(newResource);
                            }
                            else
                            {
                                // The connection is set on the resource that the control binds to.
                                if (newResource is UrlResource newUrlResource)
                                {
                                    newUrlResource.ConnectionId = connection.Id;
                                }
                            }

                            ResourceID = newResource.ID;
                        }
                        else if (currentResource is NetworkShareFileDirectResource networkShare)
                        {
                            // When ReplaceFileName returns null, the given source is used as the
                            // whole new path.
                            var newSource = ResourceManager.ReplaceFileName(networkShare.Source, source) ?? source;

                            // Existing resources are reused only when both the connection and the
                            // path match; the path comparison ignores case.
                            var newNetworkSource = resourceManager.Resources.FirstOrDefault(c =>
                                c is NetworkShareFileDirectResource newNetworkResource &&
                                newNetworkResource.ConnectionId.Equals(networkShare.ConnectionId) &&
                                newNetworkResource.Source.Equals(newSource, StringComparison.InvariantCultureIgnoreCase));

                            if (newNetworkSource != null)
                            {
                                ResourceID = newNetworkSource.ID;
                            }
                            else
                            {
                                var networkResource = new NetworkShareFileDirectResource(newSource)
                                {
                                    ConnectionId = networkShare.ConnectionId,
                                    Source = newSource,
                                };
                                resourceManager.AddResource(networkResource);
                                ResourceID = networkResource.ID;
                            }

                            // Skipped when OnFilenameChanged reports that the old resource is
                            // still shown by this control.
                            if (!_suppressResourceCleanup)
                            {
                                resourceManager.RemoveResourceIfUnused(networkShare.ID);
                            }
                        }
                        else if (currentResource is SharePointResource shareSource)
                        {
                            // Only sources with exactly one ':' can be changed, because the part
                            // before it is kept as the drive prefix.
                            if (shareSource.Source.Split(':').Length != 2)
                            {
                                throw new MessageException("This SharePoint resource can not be changed");
                            }

                            // For external SharePoint resources that use an UID and GID to identify the source,
                            // we need to check if "source" contains a "/" or not.
                            //
                            //   - if it does, the source path string contains the sharepoint drive and relative
                            //     path already, and it's simply replaced
                            //
                            //   - if not, the new file will be assumed to be in the same dir as before
                            var newSharepointSource = source.Contains('/')
                                ? shareSource.Source.Split(':').First() + ":" + source
                                : shareSource.Source.Replace(shareSource.Source.Split('/').Last(), source) ?? "";

                            var newShareSource = new SharePointResource(
                                ConnectionManagerHelper.CreateUniqueIdFromString("temp"),
                                newSharepointSource)
                            {
                                ConnectionId = shareSource.ConnectionId
                            };
                            resourceManager.AddResource(newShareSource);
                            ResourceID = newShareSource.ID;
                        }
                        else if (currentResource is MicrosoftGraphResource msGraphSource)
                        {
                            // Uses the same rule for ':' and the same replacement pattern as the
                            // SharePoint branch above.
                            if (msGraphSource.Source.Split(':').Count() != 2)
                            {
                                throw new MessageException("This SharePoint resource can not be changed");
                            }

                            var newMsGraphSource = source.Contains('/')
                                ? msGraphSource.Source.Split(':').First() + ":" + source
                                : msGraphSource.Source.Replace(msGraphSource.Source.Split('/').Last(), source) ?? "";
                            var newSource = new MicrosoftGraphResource(
                                ConnectionManagerHelper.CreateUniqueIdFromString("temp"),
                                newMsGraphSource)
                            {
                                ConnectionId = msGraphSource.ConnectionId
                            };
                            resourceManager.AddResource(newSource);
                            ResourceID = newSource.ID;
                        }
                        else if (currentResource is GoogleDriveResource2 googleSource)
                        {
                            // The new resource keeps the old URL; the source passed in is not used
                            // for this type.
                            var newUrl = googleSource.Source;
                            var newSource = new GoogleDriveResource2(ConnectionManagerHelper.CreateUniqueIdFromString("temp"), newUrl)
                            {
                                ConnectionId = googleSource.ConnectionId
                            };
                            resourceManager.AddResource(newSource);
                            ResourceID = newSource.ID;
                        }
                        else if (currentResource is HubResource hubSource)
                        {
                            var newUrl = source;
                            // A source that contains '/' replaces the whole URL; a bare name
                            // replaces only the last segment.
                            if (!source.Contains('/'))
                            {
                                // use default source replacement pattern, see comments for sharepoint source above
                                newUrl = hubSource.Source.Replace(hubSource.Source.Split('/').Last(), source) ?? "";
                            }

                            var newSource = new HubResource
                            {
                                Source = newUrl
                            };

                            resourceManager.AddResource(newSource);
                            ResourceID = newSource.ID;
                        }
                        else
                        {
                            throw new MessageException($"Resource type {currentResource.GetType().Name} is currently not supported for dynamic change.");
                        }
                    }
                }
                else
                {
                    Log.Error("Unable to dynamically change the source for the current control.");
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Update the resource ID.
        /// </summary>
        protected virtual void UpdateResourceID (string resourceID)
        {
            UpdateResourceID(resourceID, GetResourceCallbackOptions(resourceID));
        }

        /// <inheritdoc/>
        protected virtual void UpdateResourceID (string resourceID, ResourceCallbackOptions options)
        {
            // Registering again with the same ID does nothing, which keeps the callback from being
            // registered twice.
            if (_lastResourceID != resourceID)
            {
                var resourceManager = RuntimePage.Current.ViewerEngine.ResourceManager;
                var resource = resourceManager.GetResourceByID(resourceID);

                // On an unknown ID the previous registration stays in place, and _lastResourceID
                // is left unchanged.
                if (resource == null)
                {
                    Log.Error("Unable to update resource ID: resource '" + resourceID + "' not found.");
                    return;
                }

                if (_lastResourceID != null)
                {
                    resourceManager.UnregisterItemForCallback(_lastResourceID, this);
                }

                resourceManager.RegisterItemForCallback(resourceID, this, options);

                // Writing Source back here would otherwise run UpdateSource and replace the
                // resource that is being bound.
                UpdateSourceIgnore = true;
                Source = resource.GetNormalizedSource();
                UpdateSourceIgnore = false;

                _lastResourceID = resourceID;
            }
        }

        /// <inheritdoc/>
        protected virtual ResourceCallbackOptions GetResourceCallbackOptions (string resourceID)
        {
            return ResourceCallbackOptions.Default;
        }

        /// <summary>
        /// This can be used to check whether the <see cref="ResourceID"/> has been changed.
        /// Useful when strings of a text control are overwritten and the change callback is called too late.
        /// This can be reset with the <see cref="UpdateResourceAsync"/> method.
        /// </summary>
        /// <returns>True if the <see cref="ResourceID"/> has been changed, otherwise false.</returns>
        public bool HasResourceIDChanged ()
        {
            return _onResourceIDChanged;
        }

        /// <summary>
        /// Update the current control with new resource. Note 
        /// </summary>
        /// <param name="resource">The new Resource. This resource may not bound to the current control.</param>
        public async Task UpdateResourceAsync (Resource resource)
        {
            try
            {
                // Cleared before the dispatch, so HasResourceIDChanged is false from the moment an
                // update begins.
                _onResourceIDChanged = false;
                await Dispatcher.RunAsync(async () =>
                {
                    await UpdateResourceOverrideAsync(resource);
                });
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Returns the reload interval for the image refresh.<br/>
        /// Must <b>not</b> be overwritten by controls without an original reload interval property.
        /// </summary>
        private uint GetReloadIntervalInSeconds ()
        {
            // Only these control types supply an interval; all others give 0, and that lowers any
            // shared reload interval to 0.
            if (this is ObdenixCachedImage pcvi)
            {
                return (uint)pcvi.RefreshTime;
            }
            if (this is ObdenixExcelViewer pev)
            {
                return (uint)pev.RefreshTime;
            }
            if (this is ObdenixPDFViewer ppv)
            {
                return (uint)ppv.RefreshTime;
            }
            return 0;
        }

        /// <summary>
        /// Updates a control if the resource has changed. Note this is called from resource manager working thread,
        /// so there should be no dependency property change method called directly. if needed, run it with RunAsync
        /// </summary>
        /// <param name="resource">The resource that changed.</param>
        protected abstract Task UpdateResourceOverrideAsync (Resource resource);

        #endregion

        #region IDisposable

        /// <inheritdoc/>
        public void Dispose ()
        {
            // Only the callback is unregistered; the resource itself stays in the manager.
            var resourceManager = RuntimePage.Current.ViewerEngine.ResourceManager;

            if (ResourceID != null)
            {
                resourceManager.UnregisterItemForCallback(ResourceID, this);
            }

            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
