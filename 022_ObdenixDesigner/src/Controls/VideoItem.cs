namespace Obdenix.Designer.Controls;

using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Obdenix.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;

/// <summary>
/// Represents a designer item for a video.
/// </summary>
internal class VideoItem : DesignerControl<PBMediaElement, VideoInfo>, IResizeAction
{
    /// <summary>
    /// Set only during a hit test in UpdateSelection and read right after it; it holds the visible
    /// play or stop button under the mouse, or null.
    /// </summary>
    private ValriMexButton _clickedPlayStopButton;

    /// <summary>
    /// Identifies the Url dependency property.
    /// </summary>
    public static readonly DependencyProperty UrlProperty =
        DependencyProperty.Register("Url", typeof(string), typeof(VideoItem), new PropertyMetadata(null));

    /// <summary>
    /// Identifies the Filename dependency property.
    /// </summary>
    public static readonly DependencyProperty FilenameProperty =
        DependencyProperty.Register("Filename", typeof(string), typeof(VideoItem), new PropertyMetadata(null));

    /// <summary>
    /// Gets or sets if this VideoItem is used as a default element to drop a resource at.
    /// </summary>
    public override bool UseDefaultActionOnDrag => this.Model.Resource == null;

    /// <summary>
    /// Gets or sets the URL for the user-defined source.
    /// </summary>
    public string Url
    {
        get { return (string)this.GetValue(UrlProperty); }
        set { this.SetValue(UrlProperty, value); }
    }

    /// <summary>
    /// gets or sets the current video filename.
    /// </summary>
    public string Filename
    {
        get => (string)this.GetValue(FilenameProperty);
        set => this.SetValue(FilenameProperty, value);
    }
    
    /// <summary>
    /// Gets or sets the MessagePanel of the designer control.
    /// </summary>
    protected System.Windows.Controls.Border MessagePanel { get; set; }

    /// <summary>
    /// Gets or sets the VideoPanel of the designer control.
    /// </summary>
    protected System.Windows.Controls.Border VideoPanel { get; set; }

    /// <summary>
    /// Gets or sets the play button of the designer control.
    /// </summary>
    protected ValriMexButton PlayButton { get; set; }

    /// <summary>
    /// Gets or sets the stop button of the designer control.
    /// </summary>
    protected ValriMexButton StopButton { get; set; }

    /// <summary>
    /// Points WPF at the default style keyed by this type, so the template with MessagePanel,
    /// VideoPanel and the buttons is found.
    /// </summary>
    static VideoItem()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(VideoItem), new FrameworkPropertyMetadata(typeof(VideoItem)));
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="VideoItem"/> class.
    /// </summary>
    public VideoItem()
        : this(new VideoInfo())
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="VideoItem"/> class.
    /// </summary>
    public VideoItem(VideoInfo model)
        : base(model)
    {
    }

    /// <summary>
    /// Called whe the "UpdateSelection" event occurs.
    /// </summary>
    protected override void UpdateSelection()
    {
        base.UpdateSelection();

        // Clicks that leave nothing selected are ignored, so play and stop only react while an
        // item is selected.
        if (this.GetDesigner().SelectedItem == null)
        {
            return;
        }
        
        var designer = this.GetDesigner();
        var surface = designer.GetSurface();
        var mousePosition = Mouse.GetPosition(surface);
        // Reset before the hit test, so a click that misses both buttons does not replay the
        // result of an earlier click.
        this._clickedPlayStopButton = null;
        // The filter records the first visible designer button under the mouse and stops the walk;
        // the result callback only keeps the walk going.
        VisualTreeHelper.HitTest(surface, this.OnHitTestFilter, this.OnVisualHitTestResult, new PointHitTestParameters(mousePosition));

        // Play and stop swap visibility, so at most one of them can be hit and only one branch
        // runs per click.
        if (this._clickedPlayStopButton == this.PlayButton)
        {
            this.PlayButton.Visibility = Visibility.Collapsed;
            this.StopButton.Visibility = Visibility.Visible;
            // The returned task is not awaited, so the selection update finishes before playback
            // starts.
            this.BaseControl.PlayAsync(true);
        }

        if (this._clickedPlayStopButton == this.StopButton)
        {
            this.StopButton.Visibility = Visibility.Collapsed;
            this.PlayButton.Visibility = Visibility.Visible;
            this.BaseControl.Stop();
        }
    }
    
    /// <summary>
    /// This method is called when the BaseControl has received a dragOver event.
    /// Changes the border in case the required ResourceType (the own one) is being dragged
    /// on BaseControl.
    /// </summary>
    /// <param name="dragData"></param>
    /// <returns></returns>
    protected override bool IsDropPossible(DragData dragData)
    {
        if (dragData.Type == DragDataTypes.Resource && dragData.IsResourceOfType(DragDataResourceTypes.Video))
        {
            // Only a video resource that exists in the package makes the drop possible; any other
            // drag is left to the base class.
            var res = ObdenixProject.Package.Resources.GetByIdOrPathOrSourceValue(dragData.Value1);
            if (res != null)
            {
                return true;
            }
        }

        return base.IsDropPossible(dragData);
    }
    
    /// <summary>
    /// Called when something is dropped onto the control.
    /// </summary>
    /// <param name="dragData"></param>
    protected override bool DoDrop(DragData dragData)
    {
        //create Item for dragged resource
        if (dragData.Type == DragDataTypes.Resource && dragData.IsResourceOfType(DragDataResourceTypes.Video))
        {
            var res = ObdenixProject.Package.Resources.GetByIdOrPathOrSourceValue(dragData.Value1);
            if (res != null)
            {
                // The scope gathers the property change made inside it, so one undo action for the
                // whole drop can be read from the context.
                using (ObjectContext.BeginScopeWithUndoCollectControlPropertyAction(MainWindow.Current.ViewModel.CurrentScreenIndex, true))
                {
                    //set new one
                    this.Model.Resource = res;
                    //create undo action
                    var action = ObjectContext.Get<UpdatedMultipleControlPropertyAction>(ObjectContextID.UndoCollectCPActions);
                    // The title names the item as it is after the resource was set, since it is
                    // built after the assignment.
                    action.SetSpecificTitle("Updated " + this.Model.GetDisplayName(true, false, true) + " source");
                    App.UndoManager.Add(action);

                    // Returning inside the using block still disposes the scope first, which
                    // closes the undo collection.
                    return true;
                }
            }
        }

        return base.DoDrop(dragData);
    }

    /// <summary>
    /// Called when the IsSelected property value changes.
    /// </summary>
    /// <param name="oldValue">The old value.</param>
    /// <param name="newValue">The new value.</param>
    protected override void OnIsSelectedChanged(bool oldValue, bool newValue)
    {
        base.OnIsSelectedChanged(oldValue, newValue);

        // if this control got selected and has no file name, then force a update of the filename according to the 
        // resource and thereby get the filename
        if (newValue && this.Model.Filename.IsNullOrWhiteSpace())
        {
            this.UpdateFilename(true);
        }
    }

    /// <summary>
    /// Called during the initialization of the Template.
    /// </summary>
    protected override void InitializeTemplate()
    {
        //get controls
        base.InitializeTemplate();
        this.MessagePanel = this.GetTemplateChild("MessagePanel") as System.Windows.Controls.Border;
        this.VideoPanel = this.GetTemplateChild("VideoPanel") as System.Windows.Controls.Border;
        this.PlayButton = this.GetTemplateChild("PlayButton") as ValriMexButton;
        this.StopButton = this.GetTemplateChild("StopButton") as ValriMexButton;

        // Media setup waits for Loaded, since BaseControl may not be ready when the template is
        // applied. Loaded can fire more than once, and each time MediaEnded gains another handler.
        this.Loaded += (s, e) =>
        {
            // Manual loaded behavior keeps the video from starting on its own; it only plays
            // through the play button or the loop.
            this.BaseControl.SetMediaElementLoadedBehavior(System.Windows.Controls.MediaState.Manual);
            this.BaseControl.MediaEnded += this.BaseControl_MediaEnded;
            this.BaseControl.IsMuted = true;
            this.UpdateSource();
        };
    }

    /// <summary>
    /// Updates the visual appearance for this instance.
    /// </summary>
    protected override void UpdateVisual()
    {
        base.UpdateVisual();

        this.UpdateUrlProperty();
        this.UpdateSource();
        this.UpdateFilename();
    }

    /// <summary>
    /// Updates the visual appearance for the model changes.
    /// </summary>
    /// <param name="propertyName"></param>
    protected override void UpdateVisualOnModelChanged(string propertyName)
    {
        base.UpdateVisualOnModelChanged(propertyName);

        // A change to any source value rebuilds the source and forces the filename to the new
        // resource's name, even over one the user typed.
        if (propertyName == "Resource" || propertyName == "Url" || propertyName == "SourceType")
        {
            this.UpdateUrlProperty();
            this.UpdateSource();
            //we need to force a file name update
            this.UpdateFilename(true);
        }
        else if(propertyName == "Filename")
        {
            this.UpdateFilename();
        }
        //the user has changed the video loop property
        else if(propertyName == "Loop")
        {
            this.Loop();
        }
    }
    
    /// <summary>
    /// Updates the value of the specific UrlProperty.
    /// </summary>
    private void UpdateUrlProperty()
    {
        this.UpdateProperty(UrlProperty, this.Model.Url);
    }

    /// <summary>
    /// Updates the value of the specific FilenameProperty.
    /// </summary>
    /// <param name="forceFileNameUpdate">If character case of the filename does not change when setting to the designer item, than you need to force the update to the designer control. Note that this could be also expensive to do.</param>
    protected void UpdateFilename(bool forceFileNameUpdate = false)
    {
        // The filename of the current resource, remembered at the end as LastResourceFilename, so
        // the next call can tell whether the user changed Filename.
        var resourceFilename = ObdenixProject.Package.Resources.GetResourceFilename(this.Model.Resource);

        // if the update is forced, or we neither had a resource filename nor a filename yet, then we take the filename of the resource
        if (forceFileNameUpdate || (this.Model.LastResourceFilename == null && this.Model.Filename == null))
        {
            this.Model.Filename = resourceFilename;
        }
        // if the Model.Filename is not a data binding and the filename is not null and the new resource filename 
        //  is not null and does not equal the Model.Filename and we already had a resource and the filename has not been
        //  changed by the user, then we use the filename of the new resource
        else if (BindingHelper.GetBinding(this.Model.Filename) == null && !string.IsNullOrWhiteSpace(this.Model.Filename) && !string.IsNullOrWhiteSpace(resourceFilename) &&
            !this.Model.Filename.Equals(resourceFilename) && this.Model.LastResourceFilename == this.Model.Filename)
        {
            this.Model.Filename = resourceFilename;
        }
        //else: the user has manually changed the filename, so we do not touch the file name of the model
        this.UpdateProperty(FilenameProperty, this.Model.Filename);

        // Stored on every call, even when the model filename was kept, so the next comparison is
        // made against the current resource.
        this.Model.LastResourceFilename = resourceFilename;
    }

    private void ClearResource()
    {
        this.BaseControl.Source = null;
        this.MessagePanel.Visibility = Visibility.Visible;
        this.VideoPanel.Visibility = Visibility.Hidden;
    }

    private void BaseControl_MediaEnded(object sender, System.EventArgs e)
    {
        // Looping is checked at media end, so turning Loop off takes effect when the current run
        // finishes.
        this.Loop();
    }

    private void Loop()
    {
        try
        {
            //start playing again 
            if (this.Model.Loop)
            {
                this.BaseControl.LoopAsync();
            }
        }
        catch (Exception ex)
        {
            MessageBoxHelper.ShowError(MainWindow.Current, ResourcesHelper.GetValue("VideoItem_CouldNotPlayVideo_"), ex);
        }
    }

    /// <summary>
    /// Update source url property. 
    /// </summary>
    protected void UpdateSource()
    {
        // Starts from the no-video state with play showing; only a source that can be played below
        // switches to the video panel.
        this.MessagePanel.Visibility = Visibility.Visible;
        this.VideoPanel.Visibility = Visibility.Hidden;
        this.StopButton.Visibility = Visibility.Collapsed;
        this.PlayButton.Visibility = Visibility.Visible;

        try
        {
            this.BaseControl.SourceType = this.Model.SourceType;

            if (this.Model.SourceType == VideoSourceTypes.File && this.Model.Resource == null)
            {
                this.ClearResource();
                return;
            }
            
            if (this.Model.SourceType == VideoSourceTypes.MediaUri && this.Model.Url.IsNullOrWhiteSpace())
            {
                this.ClearResource();
                return;
            }

            // A data video is never shown here; it always shows the message panel.
            if (this.Model.SourceType == VideoSourceTypes.Stream)
            {
                this.ClearResource();
                return;
            }

            if (this.Model.SourceType == VideoSourceTypes.File)
            {
                // Resource and Url are kept apart: choosing one source type clears the other in
                // the model.
                this.Model.Url = null;
                var resourceInfo = this.Model.Resource;
                if (resourceInfo is FileResourceInfo)
                {
                    var resourcePath = Path.Combine(MainWindow.Current.ViewModel.TempPackageResourcesFolderPath, this.Model.Resource.Path);
                    var sourcePath = "file://" + resourcePath;
                    // A file resource is only shown once its file exists in the temporary package
                    // folder; otherwise the message panel stays up.
                    if (File.Exists(resourcePath))
                    {
                        this.BaseControl.Source = sourcePath;
                        this.MessagePanel.Visibility = Visibility.Hidden;
                        this.VideoPanel.Visibility = Visibility.Visible;
                    }
                }
                else
                    if (resourceInfo is UrlResourceInfo)
                    {
                        this.BaseControl.Source = this.Model.Resource.Path;
                        this.MessagePanel.Visibility = Visibility.Hidden;
                        this.VideoPanel.Visibility = Visibility.Visible;
                    }

            }
            else if (this.Model.SourceType == VideoSourceTypes.MediaUri)
            {
                this.Model.Resource = null;
                // The bound Url property is read, not Model.Url; UpdateUrlProperty has to run
                // first, as both callers do.
                this.BaseControl.Source = this.Url;
                this.MessagePanel.Visibility = Visibility.Hidden;
                this.VideoPanel.Visibility = Visibility.Visible;
            }
            // Each source change leaves the video stopped, matching the play button that was made
            // visible above.
            this.BaseControl.Stop();
            this.ContainingDesigner.RaiseDisplayNameChangedEvent(this);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// A corner thumb takes both sizes from the rendered media element, a side thumb only the
    /// width, and a top or bottom thumb only the height.
    /// </summary>
    public virtual void UpdateAfterThumbDoubleClicked(ResizeThumbs thumb)
    {
        bool dimensionDefinedByWidth = false;
        bool dimensionDefinedByHeight = false;

        // Any other thumb changes nothing and does not call UpdateBounds.
        if (thumb == ResizeThumbs.TopLeft || thumb == ResizeThumbs.TopRight || thumb == ResizeThumbs.BottomLeft || thumb == ResizeThumbs.BottomRight)
        {
            dimensionDefinedByWidth = dimensionDefinedByHeight = true;
        }
        else if (thumb == ResizeThumbs.CenterLeft || thumb == ResizeThumbs.CenterRight)
        {
            dimensionDefinedByWidth = true;
        }
        else if (thumb == ResizeThumbs.TopCenter || thumb == ResizeThumbs.BottomCenter)
        {
            dimensionDefinedByHeight = true;
        }

        if (dimensionDefinedByWidth || dimensionDefinedByHeight)
        {
            if (dimensionDefinedByWidth)
            {
                this.Model.Width = this.BaseControl.ActualWidth;
            }

            if (dimensionDefinedByHeight)
            {
                this.Model.Height = this.BaseControl.ActualHeight;
            }

            this.UpdateBounds();
        }
    }
    
    /// <summary>
    /// Needed for database-update
    /// </summary>
    /// <returns></returns>
    public static ControlInfo CreateModel()
    {
        return new VideoInfo();
    }

    private HitTestFilterBehavior OnHitTestFilter(DependencyObject potentialHitTestTarget)
    {
        if (potentialHitTestTarget is ValriMexButton btn)
        {
            // Collapsed buttons are skipped, so a click lands on whichever of play or stop is
            // showing.
            if (btn.Visibility == Visibility.Visible)
            {
                this._clickedPlayStopButton = btn;
                return HitTestFilterBehavior.Stop;
            }
        }

        return HitTestFilterBehavior.Continue;
    }

    private HitTestResultBehavior OnVisualHitTestResult(HitTestResult result)
    {
        return HitTestResultBehavior.Continue;
    }
}
