using Obdenix.Common.Logging;
using Obdenix.Controls;
using Obdenix.Controls.Helpers;
using Obdenix.Runtime.Scripting;
using Syncfusion.Windows.Controls.Input;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Obdenix.Runtime.Controls
{
    /// <summary>
    /// Custom ItemsControl
    /// </summary>
    public class ObdenixItemsControl : ScrollableItemsControl, GongSolutions.Wpf.DragDrop.IDropTarget
    {
        /// <summary>
        /// Is / Gets the <see cref="TitleProperty"/>
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title",
            typeof(string),
            typeof(ObdenixItemsControl),
            new PropertyMetadata(string.Empty, OnTitlePropertyChanged));

        /// <summary>
        /// Is / Gets the <see cref="SubtitleProperty"/>
        /// </summary>
        public static readonly DependencyProperty SubtitleProperty =
            DependencyProperty.Register("Subtitle",
            typeof(string),
            typeof(ObdenixItemsControl),
            new PropertyMetadata(string.Empty, OnSubtitlePropertyChanged));

        /// <summary>
        /// Is / Gets the <see cref="GroupKeyProperty"/>
        /// </summary>
        public static readonly DependencyProperty GroupKeyProperty =
            DependencyProperty.Register("GroupKey",
            typeof(string),
            typeof(ObdenixItemsControl),
            new PropertyMetadata(string.Empty));

        /// <summary>
        /// Is / Gets the <see cref="DragAndDropModeProperty"/>
        /// </summary>
        public static readonly DependencyProperty DragAndDropModeProperty =
            DependencyProperty.Register("DragAndDropMode",
            typeof(DragAndDropMode),
            typeof(ObdenixItemsControl),
            new PropertyMetadata(DragAndDropMode.Disabled));

        /// <summary>
        /// Is / Gets the <see cref="ShadowDepthProperty"/>
        /// </summary>
        public static readonly DependencyProperty ShadowDepthProperty =
            DependencyProperty.Register("ShadowDepth",
            typeof(int),
            typeof(ObdenixItemsControl),
            new PropertyMetadata(0, OnShadowDepthPropertyChanged));

        /// <summary>
        /// Is / Gets the <see cref="ElementDroppedEvent"/>
        /// </summary>
        public static readonly RoutedEvent ElementDroppedEvent = EventManager.RegisterRoutedEvent(
            "ElementDropped",
            RoutingStrategy.Bubble,
            typeof(EventHandler<ElementDroppedRoutedEventArgs>),
            typeof(ObdenixItemsControl));

        private double _baseControlTop = 0;
        private double _baseControlBottom = 0;
        private double _baseControlRight = 0;
        private double _baseControlLeft = 0;

        private string _lastFocusedElementPath;
        private int _lastCursorPosition;

        /// <summary>
        /// Is / Gets the left position in pixel
        /// </summary>
        public double Left 
        { 
            get => Margin.Left;
            // Setting Left or Top rebuilds Margin with zero right and bottom, so those margin
            // sides are never kept.
            set => Margin = new Thickness(value, Margin.Top, 0, 0);
        }

        /// <summary>
        /// Is / Gets the top position in pixel
        /// </summary>
        public double Top
        {
            get => Margin.Top;
            set => Margin = new Thickness(Margin.Left, value, 0, 0);
        }

        /// <summary>
        /// Is / Gets the padding top in pixel
        /// </summary>
        public double PaddingTop
        {
            // The padding getters read from ShadowFrame and throw before the template is applied;
            // the setters store into fields that UpdateVisual applies later.
            get => ShadowFrame.Padding.Top;
            set
            {
                _baseControlTop = value;
                if (ShadowFrame != null)
                {
                    ShadowFrame.Padding = new Thickness(_baseControlLeft, _baseControlTop, _baseControlRight, _baseControlBottom);
                }
            }
        }

        /// <summary>
        /// Is / Gets the padding right in pixel
        /// </summary>
        public double PaddingRight
        {
            get => ShadowFrame.Padding.Right;
            set
            {
                _baseControlRight = value;
                if (ShadowFrame != null)
                {
                    ShadowFrame.Padding = new Thickness(_baseControlLeft, _baseControlTop, _baseControlRight, _baseControlBottom);
                }
            }
        }

        /// <summary>
        /// Is / Gets the padding bottom in pixel
        /// </summary>
        public double PaddingBottom
        {
            get => ShadowFrame.Padding.Bottom;
            set
            {
                _baseControlBottom = value;
                if (ShadowFrame != null)
                {
                    ShadowFrame.Padding = new Thickness(_baseControlLeft, _baseControlTop, _baseControlRight, _baseControlBottom);
                }
            }
        }

        /// <summary>
        /// Is / Gets the padding left in pixel
        /// </summary>
        public double PaddingLeft
        {
            get => ShadowFrame.Padding.Left;
            set
            {
                _baseControlLeft = value;
                if (ShadowFrame != null)
                {
                    ShadowFrame.Padding = new Thickness(_baseControlLeft, _baseControlTop, _baseControlRight, _baseControlBottom);
                }
            }
        }

        /// <summary>
        /// Is / Get title dependency property accessor.
        /// </summary>
        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        private static void OnTitlePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ObdenixItemsControl)d).OnTitleChanged((string)e.OldValue, (string)e.NewValue);
        }

        /// <summary>
        /// Does handle the Title property change event.
        /// </summary>
        /// <param name="oldValue">Old value.</param>
        /// <param name="newValue">New value.</param>
        protected virtual void OnTitleChanged(string oldValue, string newValue)
        {
            if (TemplateApplied)
            {
                ShadowFrame.Title = newValue;
                // Clearing the title also clears the subtitle, since a subtitle is only shown with
                // a title.
                if (newValue.IsNullOrWhiteSpace() && Subtitle.IsNotNullOrEmpty())
                {
                    Subtitle = string.Empty;
                }
            }
        }

        /// <summary>
        /// Is / Get subtitle dependency property accessor.
        /// </summary>
        public string Subtitle
        {
            // Returns empty whenever the title is empty, even if a subtitle value is stored.
            get => !string.IsNullOrEmpty((string)GetValue(TitleProperty)) ? (string)GetValue(SubtitleProperty) : string.Empty;
            set => SetValue(SubtitleProperty, value);
        }

        private static void OnSubtitlePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ObdenixItemsControl)d).OnSubtitleChanged((string)e.OldValue, (string)e.NewValue);
        }

        /// <summary>
        /// Does handle the Subtitleproperty change event.
        /// </summary>
        /// <param name="oldValue">Old value.</param>
        /// <param name="newValue">New value.</param>
        protected virtual void OnSubtitleChanged(string oldValue, string newValue)
        {
            if (TemplateApplied)
            {
                ShadowFrame.Subtitle = ShadowFrame.Title.IsNullOrEmpty() ? string.Empty : newValue;
            }
        }

        /// <summary>
        /// Is / Get groupkey dependency property accessor.
        /// </summary>
        public string GroupKey
        {
            get => (string)GetValue(GroupKeyProperty);
            set => SetValue(GroupKeyProperty, value);
        }

        /// <summary>
        /// Is / Get dragAndDropMode dependency property accessor.
        /// </summary>
        public DragAndDropMode DragAndDropMode
        {
            get => (DragAndDropMode)GetValue(DragAndDropModeProperty);
            set => SetValue(DragAndDropModeProperty, value);
        }

        /// <summary>
        /// Is / Get shadowdepth dependency property accessor.
        /// </summary>
        public int ShadowDepth
        {
            get => (int)GetValue(ShadowDepthProperty);
            set => SetValue(ShadowDepthProperty, value);
        }

        private static void OnShadowDepthPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ObdenixItemsControl)d).OnShadowDepthChanged((int)e.OldValue, (int)e.NewValue);
        }

        /// <summary>
        /// Handle the ShadowDepth change event.
        /// </summary>
        /// <param name="oldValue">Old value.</param>
        /// <param name="newValue">New value.</param>
        protected virtual void OnShadowDepthChanged(int oldValue, int newValue)
        {
            if (TemplateApplied)
            {
                ShadowFrame.ShadowDepth = ShadowDepth;
            }
        }

        /// <summary>
        /// Is / Gets the shadow frame control
        /// </summary>
        protected ObdenixShadowFrame ShadowFrame { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public ObdenixItemsControl()
        {
            DefaultStyleKey = typeof(ObdenixItemsControl);

            Unloaded += OnUnloaded;

            ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;
            IsTabStop = false;
        }

        /// <summary>
        /// Element dropped event.
        /// </summary>
        public event EventHandler<ElementDroppedRoutedEventArgs> ElementDropped
        {
            add => AddHandler(ElementDroppedEvent, value);
            remove => RemoveHandler(ElementDroppedEvent, value);
        }

        /// <summary>
        /// Raise the element dropped event
        /// </summary>
        protected void RaiseElementDropped(int sourceIndex, int targetIndex)
        {
            RaiseEvent(new ElementDroppedRoutedEventArgs(sourceIndex, targetIndex, ElementDroppedEvent, this));
        }

        /// <summary>
        /// Template initialization.
        /// </summary>
        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();

            ShadowFrame = GetTemplateChild("Shadow") as ObdenixShadowFrame;

            // register this ItemsControl to Screenview
            if (Parent is ObdenixGrid parentGrid && parentGrid.Parent is ScreenView screenView)
            {
                screenView.RegisterItemsControl(this);
            }

            // register list dropping to ObdenixShadowFrame
            // so that dragging list items over the header area
            // also shows the dropping adorner.
            DependencyObject templatedParent = ShadowFrame?.TemplatedParent;
            // Drag and drop is wired only when a mode is set at template time; setting
            // DragAndDropMode later does not attach the handlers.
            if (DragAndDropMode != DragAndDropMode.Disabled && templatedParent != null)
            {
                // The drop handler sits on the shadow frame's templated parent so that dragging
                // over the header also shows the drop adorner.
                GongSolutions.Wpf.DragDrop.DragDrop.SetDropHandler(templatedParent, this);
                GongSolutions.Wpf.DragDrop.DragDrop.SetIsDragSource(this, true);
                GongSolutions.Wpf.DragDrop.DragDrop.SetIsDropTarget(this, true);
                TouchDown += OnTouchDown;
                TouchMove += OnTouchMove;
                TouchUp += OnTouchUp;
            }
        }

        /// <summary>
        /// Touch is turned into synthetic left mouse events so the drag library, which works on
        /// mouse input, also responds to touch.
        /// </summary>
        private void OnTouchDown(object sender, TouchEventArgs e)
        {
            Point point = e.GetTouchPoint(this).Position;
            RaiseMouseEvent(MouseButton.Left, point, MouseButtonState.Pressed);
            e.Handled = true;
        }

        private void OnTouchMove(object sender, TouchEventArgs e)
        {
            Point point = e.GetTouchPoint(this).Position;
            // A move is sent as another mouse down, since only down and up events are synthesized.
            RaiseMouseEvent(MouseButton.Left, point, MouseButtonState.Pressed);
            e.Handled = true;
        }

        private void OnTouchUp(object sender, TouchEventArgs e)
        {
            Point point = e.GetTouchPoint(this).Position;
            RaiseMouseEvent(MouseButton.Left, point, MouseButtonState.Released);
            e.Handled = true;
        }

        private void RaiseMouseEvent(MouseButton button, Point position, MouseButtonState state)
        {
            MouseButtonEventArgs args = new MouseButtonEventArgs(InputManager.Current.PrimaryMouseDevice, Environment.TickCount, button)
            {
                RoutedEvent = state == MouseButtonState.Pressed ? Mouse.MouseDownEvent : Mouse.MouseUpEvent,
                Source = this,
                Handled = false
            };

            InputManager.Current.ProcessInput(args);
        }

        private void CompleteInitialization()
        {
            base.InitializeTemplate();
            ShadowFrame = GetTemplateChild("Shadow") as ObdenixShadowFrame;
        }

        /// <summary>
        /// Visual initialization.
        /// </summary>
        protected override void UpdateVisual()
        {
            base.UpdateVisual();
            if (ShadowFrame != null)
            {
                ShadowFrame.Title = Title;
                ShadowFrame.Subtitle = Subtitle;
                ShadowFrame.Background = Background;
                ShadowFrame.ShadowDepth = ShadowDepth;
                ShadowFrame.Padding = new Thickness(_baseControlLeft, _baseControlTop, _baseControlRight, _baseControlBottom);
                // Registered on every UpdateVisual call; OnUnloaded removes it only when
                // ShadowFrame exists.
                this.RegisterPropertyChangedCallback(BackgroundProperty, OnBackgroundPropertyChanged);
            }
        }

        /// <summary>
        /// OnUnloaded event handler, does clean up.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        protected virtual void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (ShadowFrame != null)
            {
                this.UnregisterPropertyChangedCallback(BackgroundProperty, OnBackgroundPropertyChanged);
            }

            // After unload the focus restore no longer runs, even if the control is loaded again.
            ItemContainerGenerator.StatusChanged -= ItemContainerGenerator_StatusChanged;
        }

        /// <summary>
        /// Background property change event.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        private void OnBackgroundPropertyChanged(object sender, EventArgs e)
        {
            if (TemplateApplied)
            {
                ShadowFrame.Background = Background;
            }
        }

        private void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(_lastFocusedElementPath))
            {
                return;
            }

            // Focus is restored only once containers exist; the work runs at Loaded priority so
            // the new rows' visual trees are built before they are searched.
            if (sender is ItemContainerGenerator generator && generator.Status == GeneratorStatus.ContainersGenerated)
            {
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    foreach (var item in Items)
                    {
                        var container = ItemContainerGenerator.ContainerFromItem(item) as ContentPresenter;

                        if (container != null)
                        {
                            // Get all text box, button, and SfTextBoxExt objects in this container
                            var textBoxes = container.GetDescendents<PBTextBox>().ToList();
                            var buttons = container.GetDescendents<PBButton>().ToList();
                            var sfTextBoxEx = container.GetDescendents<SfTextBoxExt>().ToList();

                            var allControls = textBoxes
                                              .Select(textBox => (textBox, textBox.GenerateControlIdentifier()))
                                              .Select(dummy => ((UIElement)dummy.Item1, dummy.Item2))
                                              .ToList();

                            allControls.AddRange(buttons
                                                 .Select(button => (button, button.GenerateControlIdentifier()))
                                                 .Select(dummy => ((UIElement)dummy.Item1, dummy.Item2)));

                            allControls.AddRange(sfTextBoxEx
                                                 .Select(sfTextBoxExt => (sfTextBoxExt, sfTextBoxExt.GenerateControlIdentifier()))
                                                 .Select(dummy => ((UIElement)dummy.Item1, dummy.Item2)));

                            // Matching is by generated control identifier, since refreshed rows
                            // hold new element instances.
                            var exactTextBoxById = allControls.FirstOrDefault(x => x.Item2?.Equals(_lastFocusedElementPath) ?? false);

                            if (!string.IsNullOrWhiteSpace(exactTextBoxById.Item2))
                            {
                                exactTextBoxById.Item1.Focus();
                                // Cleared after the first match so later generator status changes
                                // do not refocus or click again.
                                _lastFocusedElementPath = null;

                                // A focused button is clicked again after the refresh, so its
                                // click handlers run a second time.
                                if (exactTextBoxById.Item1 is PBButton button)
                                {
                                    button.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                                }

                                if (exactTextBoxById.Item1 is PBTextBox tb)
                                {
                                    // Restores the caret index saved in SetFocusedItem; this value
                                    // is not reset when the path is cleared here.
                                    tb.CaretIndex = _lastCursorPosition;
                                }
                            }
                        }
                    }
                }), DispatcherPriority.Loaded);
            }
        }

        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            base.ClearContainerForItemOverride(element, item);

            // Assumes each row container's first visual child is a Grid; only its direct children
            // are disposed.
            if (VisualTreeHelper.GetChildrenCount(element) > 0)
            {
                var grid = VisualTreeHelper.GetChild(element, 0) as Grid;

                if (grid != null)
                {
                    foreach (var child in grid.Children)
                    {
                        if (child is IDisposable disposable)
                        {
                            disposable.Dispose();
                        }
                    }
                }
            }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            var contentPresenter = base.GetContainerForItemOverride() as ContentPresenter;
            // Each generated row gets its own Loaded handler, which attaches scripts and the row
            // index once the row's children exist.
            contentPresenter.Loaded += Cp_Loaded;

            return contentPresenter;
        }

        /// <summary>
        /// Walks the whole visual tree under parent but does not descend into a nested
        /// ObdenixItemsControl, so its rows stay with that inner list; the nested control itself
        /// is still returned.
        /// </summary>
        public static IEnumerable<FrameworkElement> FindChildren(DependencyObject parent)
        {
            if (parent == null)
            {
                yield break;
            }

            var items = new List<FrameworkElement>();
            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);

            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);

                if (child is FrameworkElement frameworkElement)
                {
                    items.Add(frameworkElement);
                }

                // stop if child is a ObdenixItemsControl
                if (child is ObdenixItemsControl)
                {
                    continue;
                }

                // OfType here only narrows the type; recursion already yields only
                // FrameworkElements.
                items.AddRange(FindChildren(child).OfType<FrameworkElement>());
            }

            foreach (var item in items)
            {
                yield return item;
            }
        }

        /// <summary>
        /// Handles the Loaded event of the Cp control. Securely waits for the children to be set up.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private async void Cp_Loaded(object sender, RoutedEventArgs e)
        {
            bool isLoaded = false;
            int retries = 0;
            int maxRetries = 50; // 50 * 100ms = 5 seconds max wait

            while (isLoaded == false && retries < maxRetries)
            {
                // InvokeAsync is awaited so the delay below starts only after the lookup ran; the
                // loop makes up to 50 tries spaced by 100 ms, about 5 seconds in all.
                await Dispatcher.InvokeAsync /* Do not change InvokeAsync to BeginInvoke ! */(() =>
                {
                    if (sender is ContentPresenter cp)
                    {
                        // Read inside the dispatcher call so the index matches the container at
                        // the time the children are found.
                        var rowIndex = ItemContainerGenerator.IndexFromContainer(cp);
                        var children = FindChildren(cp);

                        // The first try that sees any child both ends the loop and runs the row
                        // setup, so CpLoaded runs at most once for each Loaded event.
                        if (children.Count() > 0)
                        {
                            isLoaded = true;
                            CpLoaded(children, rowIndex);
                        }
                    }
                }, DispatcherPriority.Render);

                await Task.Delay(100);
                retries++;
            }
            
            if (!isLoaded)
            {
                Log.Error($"Content failed to load after {maxRetries} attempts. The children of the ContentPresenter were not available, " +
                          $"which may indicate a problem with the dynamic loading process or the rendering of the UI elements. " +
                          $"Please contact technical support if the issue persists.");
            }
        }

        /// <summary>
        /// Handles the actual initialization logic after children are loaded.
        /// </summary>
        private void CpLoaded(IEnumerable<FrameworkElement> x, int rowIndex)
        {

            // Without a screen view that has content, rows get neither event scripts nor row
            // indices.
            if (ContainingScreenView == null || ContainingScreenView.Content == null)
            {
                return;
            }

            var screenViewContext = ContainingScreenView.Context;
            // An unnamed control gets a new key on every row load, so rows of the same unnamed
            // list do not share a key.
            string itemsControlKey = string.IsNullOrEmpty(Name) ? Guid.NewGuid().ToString().Replace("-", string.Empty) : Name;
            // The template key is lower-cased, and "default" is used when no
            // ObdenixTemplateSelector picked a template.
            string defaultTemplateKey = ((ItemTemplateSelector as ObdenixTemplateSelector)?.SelectedTemplateName ?? "default").ToLowerInvariant();

            foreach (var item in x)
            {
                // dynamically add event handlers
                // (see https://learn.microsoft.com/en-us/dotnet/desktop/wpf/advanced/how-to-add-handlers-for-routed-events?view=netframeworkdesktop-4.8)
                EventScriptsHelper.AttachEventScripts(screenViewContext, item, defaultTemplateKey, itemsControlKey, Guid.NewGuid().ToString());

                // dynamically register row index
                RuntimeAutomationHelper.ApplyRowIndex(item, rowIndex);
            }
        }

        public virtual int GetIndexFromElement(object element)
        {
            try
            {
                var dataContext = (element as FrameworkElement)?.DataContext;
                var obdenixControl = (element as ObdenixControl);

                // if the element is part of an resource dictionary (e. g. obdenix styles)
                // then we have to retrieve the original data context from its cached counter part.
                if (obdenixControl != null && dataContext.GetType().Name == "NamedObject")
                {
                    dataContext = obdenixControl.CachedDataContext;
                }

                var container = ItemContainerGenerator.ContainerFromItem(dataContext);

                // Elements that are not in a generated row give -1, the same value used for
                // failures.
                if (container is null)
                {
                    return -1;
                }

                var index = ItemContainerGenerator.IndexFromContainer(container);

                return index;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return -1;
            }
        }

        public virtual ObjectElement GetObjectElement(object element)
        {
            return (element as FrameworkElement)?.DataContext as ObjectElement;
        }

        public virtual DependencyObject GetContainerFromIndex(int index)
        {
            try
            {
                var container = ItemContainerGenerator.ContainerFromIndex(index);
                return container;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return null;
            }
        }

        void GongSolutions.Wpf.DragDrop.IDropTarget.DragEnter(GongSolutions.Wpf.DragDrop.IDropInfo dropInfo)
        {
        }

        void GongSolutions.Wpf.DragDrop.IDropTarget.DragOver(GongSolutions.Wpf.DragDrop.IDropInfo dropInfo)
        {
            var data = dropInfo.Data;
            var targetCollection = dropInfo.TargetCollection;
            // A drag from outside the application has no drag info, and one from another control
            // type has no ObdenixItemsControl as its source; either leaves sourceVisual null, and
            // no mode accepts the drop.
            var sourceVisual = dropInfo.DragInfo?.VisualSource as ObdenixItemsControl;
            var targetVisual = dropInfo.VisualTarget as ObdenixItemsControl;

            if (DragAndDropMode == DragAndDropMode.Disabled)
            {
                dropInfo.Effects = DragDropEffects.None;
                return;
            }

            // WithinList allows drops only within the same control; a drop from another list
            // leaves Effects unset, so it is not accepted.
            if (this.DragAndDropMode == DragAndDropMode.WithinList)
            {
                if (sourceVisual == targetVisual)
                {
                    dropInfo.DropTargetAdorner = GongSolutions.Wpf.DragDrop.DropTargetAdorners.Insert;
                    dropInfo.Effects = DragDropEffects.Copy;
                }
            }
            else if (DragAndDropMode == DragAndDropMode.WithOtherLists)
            {
                // Cross-list drops need a matching, non-empty GroupKey on both controls plus data
                // and a target collection; lists with an empty GroupKey never exchange items.
                if (sourceVisual?.GroupKey != null &&
                    targetVisual?.GroupKey != null &&
                    sourceVisual.GroupKey == targetVisual.GroupKey &&
                    !sourceVisual.GroupKey.IsNullOrEmpty() &&
                    !targetVisual.GroupKey.IsNullOrEmpty() &&
                    data != null &&
                    targetCollection != null)
                {
                    dropInfo.DropTargetAdorner = GongSolutions.Wpf.DragDrop.DropTargetAdorners.Insert;
                    dropInfo.Effects = DragDropEffects.Copy;
                }
            }
        }

        void GongSolutions.Wpf.DragDrop.IDropTarget.DragLeave(GongSolutions.Wpf.DragDrop.IDropInfo dropInfo)
        {
        }

        void GongSolutions.Wpf.DragDrop.IDropTarget.Drop(GongSolutions.Wpf.DragDrop.IDropInfo dropInfo)
        {
            // Assumes the dragged data is a single ObjectElement and both collections are
            // ObjectElementCollection; other payloads throw here or at the first collection call.
            var itemToMove = (ObjectElement)dropInfo.Data;
            var targetItem = dropInfo.TargetItem;
            var sourceCollection = dropInfo.DragInfo.SourceCollection as ObjectElementCollection;
            var targetCollection = dropInfo.TargetCollection as ObjectElementCollection;
            var insertIndex = dropInfo.InsertIndex;
            // Captured before any insert or remove, so it is the position in the source list
            // before the move and is later raised as the event's source index.
            var previousIndex = sourceCollection.IndexOf(itemToMove);

            // If reordeing is going accross lists or
            // if we are sorting downwards we want to remove the element before we insert it, but this is 
            // not the case if we are sorting upwards, otherwise the indeces would be wrong in 'sourceCollection.Insert'
            if (targetCollection != sourceCollection)
            {
                // Across lists, insert and remove touch different collections, so order does not
                // shift indices; Remove by value is used because previousIndex refers to the
                // source list only.
                targetCollection.Insert(insertIndex, itemToMove);
                sourceCollection.Remove(itemToMove);
            }
            else if (previousIndex < insertIndex)
            {
                // Moving down: inserting first at insertIndex leaves previousIndex valid because
                // it lies before the insert point. Example: item at 1 dropped at insert index 4
                // lands at 4, removing index 1 shifts it to 3.
                targetCollection.Insert(insertIndex, itemToMove);
                sourceCollection.RemoveAt(previousIndex);
            }
            else
            {
                // Moving up or in place: removing first keeps insertIndex valid because it lies at
                // or before previousIndex. Example: item at 4 dropped at 1 is removed, then
                // inserted at 1.
                sourceCollection.RemoveAt(previousIndex);
                targetCollection.Insert(insertIndex, itemToMove);
            }

            // Read back after the move so the event reports the final position, not the insert
            // index the drag library computed.
            var currentIndex = targetCollection.IndexOf(itemToMove);

            // If there is no change in the list, early out
            if (targetCollection == sourceCollection && currentIndex == previousIndex)
            {
                // Dropping an item onto its own slot changes nothing, so no refresh and no
                // ElementDropped event are raised.
                return;
            }

            // The binding path of the source list's ItemsSource is the key into the screen data
            // context; a null path or a missing key makes from null and skips the refresh.
            var fromBindingName = ((ObdenixItemsControl)dropInfo.DragInfo.VisualSource).GetBindingExpression(ItemsSourceProperty)?.ParentBinding.Path.Path;
            var from = RuntimePage.Current.GetScreensDataContext()[fromBindingName] as ListElement;
            from?.RaisePropertyChanged(fromBindingName, true);

            if (targetCollection != sourceCollection)
            {
                // The target list is refreshed only across lists; for a reorder the source refresh
                // already covers the same collection.
                var toBindingName = GetBindingExpression(ItemsSourceProperty)?.ParentBinding.Path.Path;
                var to = RuntimePage.Current.GetScreensDataContext()[toBindingName] as ListElement;
                to?.RaisePropertyChanged(toBindingName, true);
            }

            // It is important to raise the elemenet dropped events before the runtime trigger is active
            // Showing the dialogs for confirmations will set the 'BusyControl' on the runtime would open a circle loader, and the
            // Actions in the Element dropped will be executed after the loader is closed. 
            RaiseElementDropped(previousIndex, currentIndex);
        }

        /// <summary>
        /// Saves the focused <see cref="PBTextBox"/> to retream the focus if the list will be refreshed
        /// </summary>
        public void SetFocusedItem()
        {
            // Check which element in the render tree has keyboard focus
            var focusedElement = Keyboard.FocusedElement;

            if (focusedElement is DependencyObject dependencyObject)
            {
                // Saved as an identifier, not an element, because the focused element may be
                // replaced by a refresh.
                _lastFocusedElementPath = dependencyObject.GenerateControlIdentifier();

                if (focusedElement is PBTextBox textBox)
                {
                    var mousePosition = Mouse.GetPosition(textBox);
                    var index = textBox.GetCharacterIndexFromPoint(mousePosition, true);

                    // Index must point at a real character; outside that range, such as a pointer
                    // past the text end, the caret goes to the end of the text.
                    if (index >= 0 && index < textBox.Text.Length)
                    {
                        // Width is measured up to and including the hit character, so a pointer
                        // beyond that width is in its right half. Example: text "abc", hit index
                        // 1, pointer right of the end of "ab" gives caret 2.
                        var textBeforeCursor = textBox.Text.Substring(0, index + 1);
                        var textSize = TextSizeHelper.Calculate(textBeforeCursor, textBox.FontFamily, textBox.FontStyle, textBox.FontWeight, textBox.FontSize);

                        // The char on cursor position is
                        // closer to next character if pointer is at its right half
                        if (mousePosition.X > textSize.Width)
                        {
                            _lastCursorPosition = index + 1;
                        }
                        else
                        {
                            _lastCursorPosition = index;
                        }
                    }
                    else
                    {
                        _lastCursorPosition = textBox.Text.Length;
                    }
                }
            }
        }

        /// <summary>
        /// Clears the <see cref="PBTextBox"/> that is focused
        /// </summary>
        public void ClearFocusedItem()
        {
            _lastFocusedElementPath = null;
            _lastCursorPosition = 0;
        }
    }
}
