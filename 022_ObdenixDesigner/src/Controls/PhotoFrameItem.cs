/*
 * Hosts a PhotoFrame in the designer and keeps it in step with a PhotoFrameInfo model, pushing
 * Source and Interval to the inner control when the visual is built and whenever either property
 * changes. With no source set, the frame is collapsed and a message panel is shown instead.
 * Hovering over a large enough frame reveals play and pause buttons that start and stop the
 * slideshow, and the default action opens an image selection dialog. Drag-and-drop accepts image
 * resources or image files and writes their references into Source.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Obdenix.Common;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Brush = System.Windows.Media.Brush;
using Point = System.Windows.Point;

namespace Obdenix.Designer.Controls
{
    internal class PhotoFrameItem : DesignerControl<PhotoFrame, PhotoFrameInfo>
    {
        static PhotoFrameItem()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(PhotoFrameItem),
                new FrameworkPropertyMetadata(typeof(PhotoFrameItem))
            );
        }

        public PhotoFrameItem()
            : this(new PhotoFrameInfo())
        {
        }

        public PhotoFrameItem(PhotoFrameInfo model)
            : base(model)
        {
            MouseEnter += OnMouseEnter;
            MouseLeave += OnMouseLeave;
        }

        protected StackPanel MessagePanel { get; set; }
        protected Grid ModalLayer { get; set; }
        protected Grid InteractionLayer { get; set; }
        protected Button PlayButton { get; set; }
        protected Button PauseButton { get; set; }
        protected Grid DropFeedbackLayer { get; set; }
        protected TextBlock DropFeedbackMessage { get; set; }

        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();

            MessagePanel = GetTemplateChild("MessagePanel") as StackPanel;
            ModalLayer = GetTemplateChild("ModalLayer") as Grid;
            InteractionLayer = GetTemplateChild("InteractionLayer") as Grid;
            PlayButton = GetTemplateChild("PlayButton") as Button;
            PauseButton = GetTemplateChild("PauseButton") as Button;
            DropFeedbackLayer = GetTemplateChild("DropFeedbackLayer") as Grid;
            DropFeedbackMessage = GetTemplateChild("DropFeedbackMessage") as TextBlock;

            // The buttons are wired once here; OnMouseEnter and OnMouseLeave show or hide the
            // layers that hold them.
            PlayButton.Click += OnPlayButtonClick;
            PauseButton.Click += OnPauseButtonClick;
        }

        protected override void UpdateVisual()
        {
            base.UpdateVisual();

            UpdateSource();
            UpdateInterval();
        }

        protected override void UpdateVisualOnModelChanged(string propertyName)
        {
            base.UpdateVisualOnModelChanged(propertyName);

            if (propertyName == nameof(PhotoFrameInfo.Source))
            {
                UpdateSource();
            }
            else if (propertyName == nameof(PhotoFrameInfo.Interval))
            {
                UpdateInterval();
            }
        }

        protected void UpdateSource()
        {
            try
            {
                // Whitespace-only counts as empty, and the inner control then gets an empty
                // string, which its UpdateSource treats as having no images.
                if (Model.Source.IsNullOrWhiteSpace())
                {
                    BaseControl.Source = string.Empty;
                    BaseControl.Visibility = Visibility.Collapsed;

                    MessagePanel.Visibility = Visibility.Visible;
                }
                else
                {
                    BaseControl.Source = Model.Source;
                    BaseControl.Visibility = Visibility.Visible;

                    // Hidden rather than Collapsed keeps the message panel's layout space.
                    MessagePanel.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception e)
            {
                // A failure hides the frame but leaves the message panel as it was.
                BaseControl.Visibility = Visibility.Collapsed;

                LogHelper.Error(e);
            }
        }

        protected void UpdateInterval()
        {
            try
            {
                // Once the inner control's template is applied, values below 3 are raised to 3
                // there; Model.Interval itself keeps the original value.
                BaseControl.Interval = Model.Interval;
            }
            catch (Exception e)
            {
                LogHelper.Error(e);
            }
        }

        private void OnMouseEnter(object sender, MouseEventArgs e)
        {
            // The overlay appears only when images are set and the frame is wider than 200 and
            // taller than 60, so a 250 by 50 frame shows nothing.
            if (!Model.Source.IsNullOrWhiteSpace() && ActualWidth > 200 && ActualHeight > 60)
            {
                ModalLayer.Visibility = Visibility.Visible;
                InteractionLayer.Visibility = Visibility.Visible;
            }
        }

        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            // Both layers are hidden on leave whatever the size or source.
            ModalLayer.Visibility = Visibility.Collapsed;
            InteractionLayer.Visibility = Visibility.Collapsed;
        }

        private void OnPlayButtonClick(object sender, RoutedEventArgs e)
        {
            PlayButton.Visibility = Visibility.Collapsed;
            PauseButton.Visibility = Visibility.Visible;

            // Start does nothing when the inner control has no images or Interval is 0 or less,
            // but the buttons are swapped anyway.
            BaseControl.Start();
        }

        private void OnPauseButtonClick(object sender, RoutedEventArgs e)
        {
            PlayButton.Visibility = Visibility.Visible;
            PauseButton.Visibility = Visibility.Collapsed;

            // Stop halts the timer and returns the frame to its first image.
            BaseControl.Stop();
        }

        public override void DefaultAction()
        {
            if (Model is { } model)
            {
                // The current project package is placed in an ObjectContext scope;
                // Dispatcher.Invoke is synchronous, so the dialog opens and closes while that
                // scope is still open.
                using (ObjectContext.BeginScope(false))
                {
                    ObjectContext.Set(ObdenixProject.Package);

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        try
                        {
                            var infoDialog = new SelectPhotoFrameImagesDialog(model.Source)
                            {
                                Owner = MainWindow.Current
                            };

                            // Cancelling or a null Value leaves the model unchanged; errors while
                            // building or showing the dialog go to a message box instead of being
                            // thrown.
                            if (infoDialog.ShowDialog() == true && infoDialog.Value is { } value)
                            {
                                model.Source = value;
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBoxHelper.ShowError(MainWindow.Current, ex);
                        }
                    });
                }
            }
        }

        protected override bool IsDropPossible(DragData dragData)
        {
            if (dragData != null)
            {
                // Accepts an image resource, or a file list with at least one image file,
                // returning at the first image file found; anything else is left to the base
                // class.
                if (dragData.IsResourceOfType(DragDataResourceTypes.Image))
                {
                    return true;
                }

                if (dragData.Type == DragDataTypes.Files)
                {
                    foreach (var file in dragData.GetFileList())
                    {
                        var type = FileHelper.GetResourceType(file);

                        if (type == ResourceInfoTypes.Image)
                        {
                            return true;
                        }
                    }
                }
            }

            return base.IsDropPossible(dragData);
        }

        protected override void ShowDropFeedback(DragData dragData)
        {
            if (dragData.Type != DragDataTypes.Control)
            {
                // The larger size checks imply the smallest one, so the message text is cleared
                // exactly when the frame is 50 or less high or 100 or less wide, while the layer
                // is still shown; Control drags show no feedback here.
                if (!(ActualHeight > 220 && ActualWidth > 300)
                    && !(ActualHeight > 120 && ActualWidth > 200)
                    && !(ActualHeight > 50 && ActualWidth > 100))
                {
                    DropFeedbackMessage.Text = string.Empty;
                }

                DropFeedbackLayer.Visibility = Visibility.Visible;
            }
        }

        protected override void HideDropFeedback()
        {
            DropFeedbackLayer.Visibility = Visibility.Collapsed;
        }

        protected override bool DoDrop(DragData dragData)
        {
            if (dragData.IsResourceOfType(DragDataResourceTypes.Image))
            {
                // Image resource drops append using the '|' separator that PhotoFrame splits on,
                // so a Source of "a" plus a dropped "b" becomes "a|b".
                if (Model.Source.IsNullOrEmpty())
                {
                    Model.Source = dragData.Value1;
                }
                else
                {
                    Model.Source += $"|{dragData.Value1}";
                }

                return true;
            }

            if (dragData.Type == DragDataTypes.Files)
            {
                // Non-image files are filtered out before import.
                var files = dragData.GetFileList().Where(f => FileHelper.GetResourceType(f) == ResourceInfoTypes.Image);

                // Blocks until the asynchronous import returns the added resources.
                var resources = MainWindow.Current.AddResourceAsync(files.ToArray()).GetAwaiter().GetResult();

                // File drops build a new list from the imported resources' Path values and replace
                // Source instead of appending; if no resource comes back, Source becomes empty.
                string source = String.Empty;

                foreach (var resource in resources)
                {
                    if (source.IsNullOrEmpty())
                    {
                        source = resource.Path;
                    }
                    else
                    {
                        source += $"|{resource.Path}";
                    }
                }

                Model.Source = source;

                return true;
            }

            return base.DoDrop(dragData);
        }

        /// <summary>
        /// Returns a fresh PhotoFrameInfo with its default values.
        /// </summary>
        public static ControlInfo CreateModel()
        {
            return new PhotoFrameInfo();
        }
    }
}
