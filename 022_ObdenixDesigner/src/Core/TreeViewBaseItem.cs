/*
 * Holds the shared state of one designer tree entry: name, data string, icon, and the selection,
 * expansion, match, visibility, highlight and enabled flags, each setter raising PropertyChanged
 * so bound views refresh. Assigning Object attaches the entry to a model object. It moves the
 * change subscription from the old object to the new one, unwraps an (object, ScriptInfo) tuple to
 * its script, picks up a PackageExplorerItemInfo by reflection, and announces every property
 * derived from Object. Changes reported by the watched object and by the PackageExplorerItemInfo
 * are relayed as PropertyChanged for those derived properties. When no icon source is set,
 * IconSource asks the subclass through GetIconSourceUri.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Core
{
    /// <summary>
    /// Setters raise PropertyChanged on every assignment, even when the new value equals the old
    /// one.
    /// </summary>
    [DebuggerDisplay("{Name}")]
    public class TreeViewBaseItem : DependencyObject, INotifyPropertyChanged
    {
        /// <summary>
        /// _isEnabled starts true and the other flags start false, until the constructor sets
        /// IsMatched, IsVisible and IsExpanded to true.
        /// </summary>
        private bool _isEnabled = true;
        private bool _isSelected;
        private bool _isExpanded;
        private bool _isMatched;
        private bool _isVisible;
        private bool _isHighlighted;
        private string _name;
        private object _object;
        private object _iconSource;
        private Brush _iconBrush;
        private TreeViewItemSourceMarkers _sourceMarker;
        private PackageExplorerItemInfo _packageExplorerItemInfo;

        /// <summary>
        /// A plain auto-property, so setting it raises no notification; the subclasses read it in
        /// GetIconSourceUri.
        /// </summary>
        public string IconName { get; set; }
        public Brush IconBrush
        {
            get => _iconBrush;
            set
            {
                _iconBrush = value;
                RaisePropertyChanged(nameof(IconBrush));
            }
        }

        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                _isExpanded = value;
                RaisePropertyChanged(nameof(IsExpanded));
            }
        }

        public object IconSource
        {
            get
            {
                // An explicit icon wins; a null value, or one whose ToString is empty, falls back
                // to the subclass's computed icon, which is produced again on each get and never
                // stored.
                var iconSource = _iconSource;
                if(iconSource == null || iconSource.ToString().IsNullOrEmpty())
                {
                    iconSource = GetIconSourceUri();
                }
                return iconSource;
            }
            set
            {
                _iconSource = value;
                RaisePropertyChanged(nameof(IconSource));
            }
        }
        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                _isEnabled = value;
                RaisePropertyChanged(nameof(IsEnabled));
            }
        }
        public bool IsMatched
        {
            get => _isMatched;
            set
            {
                _isMatched = value;
                RaisePropertyChanged(nameof(IsMatched));
            }
        }
        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                _isVisible = value;
                RaisePropertyChanged(nameof(IsVisible));
            }
        }
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                RaisePropertyChanged(nameof(IsSelected));
            }
        }
        public bool IsHighlighted
        {
            get => _isHighlighted;
            set
            {
                _isHighlighted = value;
                RaisePropertyChanged(nameof(IsHighlighted));
            }
        }
        public TreeViewItemSourceMarkers SourceMarker
        {
            get => _sourceMarker;
            set
            {
                _sourceMarker = value;
                RaisePropertyChanged(nameof(SourceMarker));
            }
        }
        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                RaisePropertyChanged(nameof(Name));
            }
        }
        public object Object
        {
            get => _object;
            set
            {
                // Only ControlInfo, DataElementInfo and ScreenInfo objects are watched; detaching
                // from the old object first keeps a replaced object from still raising events on
                // this item.
                var oldNotifier = GetChangeNotifier(_object);
                if (oldNotifier != null)
                    oldNotifier.PropertyChanged -= OnObjectPropertyChanged;

                _object = value;

                var newNotifier = GetChangeNotifier(_object);
                if (newNotifier != null)
                    newNotifier.PropertyChanged += OnObjectPropertyChanged;

                if (_object != null)
                {
                    // if _object is of type ValueTuple<object, ScriptInfo> (Event object is specified)
                    // we need to extract the two properties for our use
                    var objType = _object.GetType();
                    var unwrappedObject = _object;
                    // For a ValueTuple<object, ScriptInfo>, the reflection lookup below uses the
                    // declared ScriptInfo type and reads from Item2, not from the tuple itself.
                    if (objType.IsGenericType && objType.GetGenericTypeDefinition() == typeof(ValueTuple<,>))
                    {
                        Type[] genericTypeArguments = objType.GetGenericArguments();

                        if (genericTypeArguments[0] == typeof(object) && genericTypeArguments[1] == typeof(ScriptInfo))
                        {
                            objType = typeof(ScriptInfo);
                            var objAsTimerScript = ((ValueTuple<object, ScriptInfo>)_object).Item2;
                            unwrappedObject = objAsTimerScript;
                            
                            // A timer script also drives IsEnabled: its current value is copied
                            // now, and later changes arrive through Tsi_PropertyChanged.
                            if (objAsTimerScript is TimerScriptInfo tsi)
                            {
                                IsEnabled = tsi.IsEnabled;
                                tsi.PropertyChanged += Tsi_PropertyChanged;
                            }
                        }
                    }

                    // Reflection finds a property literally named PackageExplorerItemInfo; if it
                    // holds something of another type, the item's info becomes null.
                    var pInfo = objType.GetProperty(nameof(PackageExplorerItemInfo));
                    if (pInfo != null)
                    {
                        PackageExplorerItemInfo = pInfo.GetValue(unwrappedObject) as PackageExplorerItemInfo;
                        // A function script's Description is copied onto the info, so
                        // PackageExplorerDescription shows it; if the info reports the change,
                        // OnPackageExplorerItemInfoPropertyChanged re-announces it.
                        if (unwrappedObject is FunctionScriptInfo typedInfo && PackageExplorerItemInfo != null)
                        {
                            PackageExplorerItemInfo.Description = typedInfo.Description;
                        }
                    }
                }

                // Control, ControlGroup, Events and ObjectIsEnabled are computed from _object, so
                // they are announced together with Object.
                RaisePropertyChanged(nameof(Object));
                RaisePropertyChanged(nameof(Control));
                RaisePropertyChanged(nameof(ControlGroup));
                RaisePropertyChanged(nameof(Events));
                RaisePropertyChanged(nameof(ObjectIsEnabled));
            }
        }

        public ControlInfo Control => _object as ControlInfo;

        public ControlGroupInfo ControlGroup => _object as ControlGroupInfo;

        /// <summary>
        /// The cast to object gives both sides of ?? a common type; the result is null when _object
        /// is neither a ControlInfo nor a DataElementInfo.
        /// </summary>
        public object Events =>
            (object)(_object as ControlInfo)?.Events ??
            (_object as DataElementInfo)?.Events;

        /// <summary>
        /// Takes IsEnabled from whichever of ScreenInfo, ReloadableListElementInfo or
        /// MqttListElementInfo _object is. Any other object, or null, counts as enabled.
        /// </summary>
        public bool ObjectIsEnabled =>
            (_object as ScreenInfo)?.IsEnabled ??
            (_object as ReloadableListElementInfo)?.IsEnabled ??
            (_object as MqttListElementInfo)?.IsEnabled ??
            true;

        /// <summary>
        /// Returns the value cast to INotifyPropertyChanged only for the three watched model types,
        /// and null otherwise; the Object setter uses it both to detach and to attach.
        /// </summary>
        private static INotifyPropertyChanged GetChangeNotifier(object value)
        {
            return (value is ControlInfo || value is DataElementInfo || value is ScreenInfo)
                ? (INotifyPropertyChanged)value
                : null;
        }

        /// <summary>
        /// Mirrors a timer script's IsEnabled onto this item; the script's other property changes
        /// are ignored.
        /// </summary>
        private void Tsi_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(TimerScriptInfo.IsEnabled))
            {
                this.IsEnabled = ((TimerScriptInfo)sender).IsEnabled;
            }
        }

        public string Data { get; set; }

        public TreeViewNodeItem Parent { get; set; }

        /// <summary>
        /// Moving the subscription from the old info to the new one keeps a replaced info from
        /// raising events here. PackageExplorerDescription is announced as well because it reads
        /// through this info.
        /// </summary>
        public PackageExplorerItemInfo PackageExplorerItemInfo
        {
            get => _packageExplorerItemInfo;
            set
            {
                if (_packageExplorerItemInfo != null)
                {
                    _packageExplorerItemInfo.PropertyChanged -= OnPackageExplorerItemInfoPropertyChanged;
                }
                _packageExplorerItemInfo = value;

                if (_packageExplorerItemInfo != null)
                {
                    _packageExplorerItemInfo.PropertyChanged += OnPackageExplorerItemInfoPropertyChanged;
                }
                RaisePropertyChanged(nameof(PackageExplorerItemInfo));
                RaisePropertyChanged(nameof(PackageExplorerDescription));
            }
        }
        public string PackageExplorerDescription => _packageExplorerItemInfo?.Description;

        private void OnPackageExplorerItemInfoPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a Description change matters, since PackageExplorerDescription is the only
            // value derived from the info.
            if (e.PropertyName == nameof(PackageExplorerItemInfo.Description))
            {
                RaisePropertyChanged(nameof(PackageExplorerDescription));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Name passes through GetOrThrowIfNullOrWhiteSpace before it is stored, and new items
        /// start matched, visible and expanded. The setters fire PropertyChanged here, but no
        /// handler can be attached yet.
        /// </summary>
        public TreeViewBaseItem(string name, string data)
        {
            Name = name.GetOrThrowIfNullOrWhiteSpace(nameof(name));
            Data = data;
            IsMatched = true;
            IsVisible = true;
            IsExpanded = true;
        }

        /// <summary>
        /// Public, so subclasses such as TreeViewRootNodeItem can announce their own properties.
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Base items have no icon of their own: reading IconSource with no IconSource set throws
        /// NotSupportedException unless the runtime type overrides this method.
        /// </summary>
        protected virtual object GetIconSourceUri()
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// Any property change on a watched object refreshes Events and ObjectIsEnabled. Object
        /// itself is re-announced only for a ControlInfo, so bindings that read through Object
        /// re-evaluate.
        /// </summary>
        private void OnObjectPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if(sender is ControlInfo)
            {
                RaisePropertyChanged(nameof(Object));
            }
            RaisePropertyChanged(nameof(Events));
            RaisePropertyChanged(nameof(ObjectIsEnabled));
        }
    }
}
