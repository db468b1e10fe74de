/*
 * A Grid that can paint an image from a feed resource as its background, order its descendants'
 * tab stops, and build a solid or gradient background from a string. On measuring, it finds or
 * creates a resource in the page's ResourceManager from Source, FileSource and the credential
 * properties, stores its ID in ResourceID and registers itself with the manager for that ID.
 * UpdateResourceAsync decodes a given resource's stream into an ImageBrush background.
 * TemplateApplied is set at the start of MeasureOverride, so later ResourceID changes re-register
 * at once while earlier ones wait for that pass. _lastResourceID keeps one registration and allows
 * the old ID to be unregistered.
 */
using Obdenix.Common;
using Obdenix.Common.Logging;
using Obdenix.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Obdenix.Runtime.Controls
{
    public class ObdenixGrid : Grid, IResourceItem
    {
        /// <summary>
        /// Cast to uint and offered as a ReloadInterval when this grid reuses a reloadable resource
        /// the manager already holds; 0 by default.
        /// </summary>
        public static readonly DependencyProperty RefreshTimeProperty =
            DependencyProperty.Register("RefreshTime", typeof(int), typeof(ObdenixGrid), new PropertyMetadata(0));


        [Category("Feed")]
        [Browsable(false)]
        public int RefreshTime
        {
            get => (int)GetValue(RefreshTimeProperty);
            set => SetValue(RefreshTimeProperty, value);
        }

        public static readonly DependencyProperty WebAuthSchemeProperty =
            DependencyProperty.Register("WebAuthScheme", typeof(string), typeof(ObdenixGrid), new PropertyMetadata(null));

        [Category("Feed")]
        [Browsable(false)]
        public string WebAuthScheme
        {
            get => (string)GetValue(WebAuthSchemeProperty);
            set => SetValue(WebAuthSchemeProperty, value);
        }

        public static readonly DependencyProperty WebAuthParameterProperty =
            DependencyProperty.Register("WebAuthParameter", typeof(string), typeof(ObdenixGrid), new PropertyMetadata(null));

        [Category("Feed")]
        [Browsable(false)]
        public string WebAuthParameter
        {
            get => (string)GetValue(WebAuthParameterProperty);
            set => SetValue(WebAuthParameterProperty, value);
        }


        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(string), typeof(ObdenixGrid), new PropertyMetadata(null));

        [Category("Feed")]
        [Browsable(false)]
        public string Source
        {
            get => (string)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public static readonly DependencyProperty TokenProperty =
            DependencyProperty.Register("Token", typeof(string), typeof(ObdenixGrid), new PropertyMetadata(null));

        [Category("Feed")]
        [Browsable(false)]
        public string Token
        {
            get => (string)GetValue(TokenProperty);
            set => SetValue(TokenProperty, value);
        }

        public static readonly DependencyProperty UsernameProperty =
            DependencyProperty.Register("Username", typeof(string), typeof(ObdenixGrid), new PropertyMetadata(null));

        [Category("Feed")]
        [Browsable(false)]
        public string Username
        {
            get => (string)GetValue(UsernameProperty);
            set => SetValue(UsernameProperty, value);
        }

        /// <summary>
        /// Picks which resource type CreateResourceIfNeeded builds from Source; the default Unknown
        /// matches no case, so no resource is created.
        /// </summary>
        public static readonly DependencyProperty FileSourceProperty =
            DependencyProperty.Register("FileSource", typeof(FileSourceType), typeof(ObdenixGrid), new PropertyMetadata(FileSourceType.Unknown));

        [Category("Feed")]
        [Browsable(false)]
        public FileSourceType FileSource
        {
            get => (FileSourceType)GetValue(FileSourceProperty);
            set => SetValue(FileSourceProperty, value);
        }

        /// <summary>
        /// Also assigned by CreateResourceIfNeeded once a resource is found or created; every
        /// change goes through OnResourceIDChanged.
        /// </summary>
        public static readonly DependencyProperty ResourceIDProperty =
           DependencyProperty.Register("ResourceID", typeof(string), typeof(ObdenixGrid), new PropertyMetadata(null, OnResourceIDPropertyChanged));

        [Category("Feed")]
        [Browsable(false)]
        public string ResourceID
        {
            get => (string)GetValue(ResourceIDProperty);
            set => SetValue(ResourceIDProperty, value);
        }

        private static void OnResourceIDPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ObdenixGrid)d).OnResourceIDChanged((string)e.OldValue, (string)e.NewValue);
        }
        #region gradient background

        public static readonly DependencyProperty GradientBackgroundProperty =
            DependencyProperty.Register("GradientBackground", typeof(string), typeof(ObdenixGrid), new PropertyMetadata(string.Empty, GradientBackgroundPropertyChanged));

        [Category("Common")]
        [Browsable(false)]
        public string GradientBackground
        {
            get => (string)GetValue(GradientBackgroundProperty);
            set => SetValue(GradientBackgroundProperty, value);
        }

        private static void GradientBackgroundPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ObdenixGrid)d).GradientBackgroundChanged((string)e.OldValue, (string)e.NewValue);
        }

        /// <summary>
        /// Skips when the text is unchanged or the new text is null or empty, so clearing
        /// GradientBackground keeps the last brush; any other string becomes a solid or gradient
        /// brush through ColorHelper.
        /// </summary>
        protected virtual void GradientBackgroundChanged(string oldValue, string newValue)
        {
            if (string.Equals(oldValue, newValue))
            {
                return;
            }

            if (newValue.IsNullOrEmpty())
            {
                return;
            }

            var bg = ColorHelper.GetSolidColorOrGradientFromAString(newValue);
            Background = bg;
        }

        #endregion gradient background

        public static readonly DependencyProperty BackgroundImageOpacityProperty =
            DependencyProperty.Register("BackgroundImageOpacity", typeof(double), typeof(ObdenixGrid), new PropertyMetadata(1d));

        [Category("Base")]
        [Browsable(false)]
        public double BackgroundImageOpacity
        {
            get => (double)GetValue(BackgroundImageOpacityProperty);
            set => SetValue(BackgroundImageOpacityProperty, value);
        }

        public static readonly DependencyProperty BackgroundImageStretchProperty =
            DependencyProperty.Register("BackgroundImageStretch", typeof(Stretch), typeof(ObdenixGrid), new PropertyMetadata(Stretch.None));

        [Category("Base")]
        [Browsable(false)]
        public Stretch BackgroundImageStretch
        {
            get => (Stretch)GetValue(BackgroundImageStretchProperty);
            set => SetValue(BackgroundImageStretchProperty, value);
        }

        /// <summary>
        /// Gets a value indicating whether the grid has been measured.
        /// </summary>
        protected bool TemplateApplied { get; private set; }

        public ObdenixGrid()
        {
            Loaded += ObdenixGrid_Loaded;
        }

        /// <summary>
        /// Renumbers TabIndex from 0 for each descendant tab stop that implements IIsTabable,
        /// sorted by group, then by the top and then the left of its position relative to this
        /// grid. Example: A in group 0 at Y 50, B in group 0 at Y 10 and C in group 1 at Y 0 get
        /// B=0, A=1, C=2. Tab stops that do not implement IIsTabable keep their own TabIndex.
        /// </summary>
        private void ObdenixGrid_Loaded(object sender, RoutedEventArgs e)
        {
            var allChildren = GetAllTabStopControls(this);

            var index = 0;
            var sortedList = new Dictionary<Control, int>();

            foreach (var p in allChildren.Where(c => (c as IIsTabable) != null))
            {
                var tabable = (IIsTabable)p;
                // The sort key is the group of the control GetTabControl returns, while the
                // TabIndex is later set on the IIsTabable control itself.
                sortedList.Add((tabable as Control), ObdenixXaml.GetGroup(tabable.GetTabControl()));
            }

            foreach (var p in sortedList.OrderBy(c => c.Value).ThenBy(c => c.Key.TranslatePoint(new Point(0, 0), this).Y)
                .ThenBy(c => c.Key.TranslatePoint(new Point(0, 0), this).X))
            {
                p.Key.TabIndex = index;
                index++;
            }
        }

        /// <summary>
        /// Walks the visual tree depth first, adding each control before its descendants and
        /// descending into every child, so tab stops nested inside other tab stops are found too.
        /// </summary>
        private System.Collections.Generic.List<Control> GetAllTabStopControls(DependencyObject parent)
        {
            var list = new System.Collections.Generic.List<Control>();
            var childCount = VisualTreeHelper.GetChildrenCount(parent);

            for (int i = 0; i < childCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                var childControl = child as Control;

                if (childControl != null && childControl.IsTabStop)
                {
                    list.Add(childControl);
                }

                list.AddRange(GetAllTabStopControls(child));
            }

            return list;
        }

        #region Overrides
        protected override Size MeasureOverride(Size constraint)
        {
            // Set before the resource work, so the ResourceID assignment inside
            // CreateResourceIfNeeded already passes the TemplateApplied check in
            // OnResourceIDChanged and registers at once.
            TemplateApplied = true;

            // A new resource is registered through the ResourceID change; otherwise the current ID
            // is registered here. Measuring repeats on every layout pass, but UpdateResourceID
            // returns early when the ID matches the last one registered.
            if (!CreateResourceIfNeeded())
            {
                UpdateResourceID(ResourceID);
            }

            return base.MeasureOverride(constraint);
        }

        protected virtual bool CreateResourceIfNeeded()
        {
            try
            {
                // Runs only while no ResourceID is set; once assigned, later measure passes skip
                // the lookup.
                if (ResourceID == null)
                {
                    ResourceManager resourceManager = RuntimePage.Current.ViewerEngine.ResourceManager;
                    Resource resource = null;
                    bool found = false;

                    switch (FileSource)
                    {
                        case FileSourceType.File:
                            found = resourceManager.TryGetOrUseNewInstance(new FileResource(Source), out resource);
                            break;

                        case FileSourceType.URL:
                            found = resourceManager.TryGetOrUseNewInstance(new UrlResource(Source, WebAuthScheme, WebAuthParameter), out resource);
                            break;

                        case FileSourceType.Dropbox:
                            found = resourceManager.TryGetOrUseNewInstance(new DropboxResource(Source, Token), out resource);
                            break;

                        case FileSourceType.OneDrive:
                            found = resourceManager.TryGetOrUseNewInstance(new OneDriveResource(Source, Token), out resource);
                            break;

                        case FileSourceType.SharePoint:
                            found = resourceManager.TryGetOrUseNewInstance(new SharePointResource(Source, Token), out resource);
                            break;

                        case FileSourceType.Office365:
                            found = resourceManager.TryGetOrUseNewInstance(new MicrosoftGraphResource(Source, Token), out resource);
                            break;
                        case FileSourceType.GoogleDrive:
                            found = resourceManager.TryGetOrUseNewInstance(new GoogleDriveResource(Source, Token), out resource);
                            break;
                        case FileSourceType.NetworkShareFileDirect:
                            found = resourceManager.TryGetOrUseNewInstance(new NetworkShareFileDirectResource(Source), out resource);
                            break;
                    }

                    // A null resource means FileSource matched no case, so the method returns
                    // false and ResourceID stays null.
                    if (resource != null)
                    {
                        // When the manager reports an existing instance, that instance is kept and
                        // its ReloadInterval can only be lowered: 60 with RefreshTime 30 becomes
                        // 30, while RefreshTime 120 leaves 60. A negative RefreshTime cast to uint
                        // becomes a very large number and never lowers it.
                        if (found)
                        {
                            uint newInterval = (uint)RefreshTime;

                            ReloadableResource reloadable = resource as ReloadableResource;
                            if (reloadable != null && newInterval < reloadable.ReloadInterval)
                            {
                                reloadable.ReloadInterval = newInterval;
                            }
                        }
                        else resourceManager.AddResource(resource);

                        // Assigning ResourceID runs OnResourceIDChanged, which registers this grid
                        // for callbacks on the new ID.
                        ResourceID = resource.ID;
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                // A failure is logged and returns false, so MeasureOverride then registers
                // whatever ResourceID holds.
                Log.Error(e);
            }

            return false;
        }
        #endregion

        /// <summary>
        /// The ID this grid is registered under with the ResourceManager, or null before any
        /// registration.
        /// </summary>
        private string _lastResourceID;
        /// <summary>
        /// Set when ResourceID changes after the first measure, cleared at the start of
        /// UpdateResourceAsync and reported by HasResourceIDChanged.
        /// </summary>
        private bool _onResourceIDChanged;

        #region IResourceItem
        public bool SkipScreen { get; set; }

        /// <summary>
        /// Before the first measure pass nothing is registered here; MeasureOverride registers the
        /// current value later.
        /// </summary>
        protected virtual void OnResourceIDChanged(string oldValue, string newValue)
        {
            if (TemplateApplied)
            {
                _onResourceIDChanged = true;
                UpdateResourceID(newValue);
            }
        }

        /// <summary>
        /// Unregisters the previous ID before registering the new one, so this grid holds at most
        /// one registration; passing the same ID again does nothing.
        /// </summary>
        protected virtual void UpdateResourceID(string resourceID)
        {
            if (_lastResourceID != resourceID)
            {
                ResourceManager resourceManager = RuntimePage.Current.ViewerEngine.ResourceManager;

                if (_lastResourceID != null)
                {
                    resourceManager.UnregisterItemForCallback(_lastResourceID, this);
                }

                ResourceCallbackOptions options = ResourceCallbackOptions.Default;

                resourceManager.RegisterItemForCallback(resourceID, this, options);
                _lastResourceID = resourceID;
            }
        }

        public bool HasResourceIDChanged()
        {
            return _onResourceIDChanged;
        }

        #endregion

        public async Task UpdateResourceAsync(Resource resource)
        {
            _onResourceIDChanged = false;
            try
            {
                // With OnLoad, EndInit reads the whole stream into memory, so the image no longer
                // needs the stream, and freezing makes it read-only and usable across threads.
                BitmapImage image = new();
                image.BeginInit();
                image.StreamSource = await resource.GetStreamAsync();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.EndInit();
                if (image.CanFreeze)
                {
                    image.Freeze();
                }

                // Fill stretches the image over the whole grid; every other BackgroundImageStretch
                // value, including Uniform and UniformToFill, draws it at natural size from the
                // top-left corner.
                if (BackgroundImageStretch == Stretch.Fill)
                {
                    ImageBrush brush = new(image)
                    {
                        Stretch = Stretch.Fill,
                        Opacity = BackgroundImageOpacity
                    };

                    Background = brush;
                }
                else
                {
                    var brush = new ImageBrush(image)
                    {
                        AlignmentX = System.Windows.Media.AlignmentX.Left,
                        AlignmentY = AlignmentY.Top,
                        Stretch = Stretch.None,
                        Opacity = BackgroundImageOpacity,
                    };

                    Background = brush;
                }
            }
            catch (Exception e)
            {
                // A read or decode failure is logged and the previous Background stays.
                Log.Error(e);
            }
        }
    }
}
