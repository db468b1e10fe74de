/*
 * Draws a selection frame and eight resize thumbs around one designer control, scaled by the
 * designer's ContentScale, and shows a group badge for grouped controls. InitializeTemplate
 * fetches the named template parts, which UpdateVisual then positions from the control's margin
 * and actual size. UpdateThumbs decides whether the thumbs are shown, and UpdateThumbsColor
 * decides their brush. In a non-main designer that color can come from a master component's
 * definition. Double-clicking a thumb is forwarded to controls that implement IResizeAction, and
 * clicking the group symbol ungroups the control.
 */
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ControlInfo = Obdenix.Designer.DataModels.ControlInfo;
using ScreenInfo = Obdenix.Designer.DataModels.ScreenInfo;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// This class handles the chrome for a control in a designer.
    /// </summary>
    internal class ResizeChrome : DesignerChrome
    {
        protected Border Frame { get; set; }
        protected ResizeThumb TopCenter { get; set; }
        protected ResizeThumb CenterLeft { get; set; }
        protected ResizeThumb CenterRight { get; set; }
        protected ResizeThumb BottomCenter { get; set; }
        protected ResizeThumb TopLeft { get; set; }
        protected ResizeThumb TopRight { get; set; }
        protected ResizeThumb BottomLeft { get; set; }
        protected ResizeThumb BottomRight { get; set; }
        protected StackPanel GroupPanel { get; set; }
        protected TextBlock GroupNumber { get; set; }
        protected Image GroupSymbol { get; set; }

        static ResizeChrome()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ResizeChrome), new FrameworkPropertyMetadata(typeof(ResizeChrome)));
        }

        /// <summary>
        /// This brush is applied to all eight thumbs by the parameterless UpdateThumbsColor.
        /// UpdateThumbsColor(SelectionTypes) replaces it in non-main designers.
        /// </summary>
        protected Brush ThumbsBackgroundBrush { get; set; } = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#9FBDF4"));

        protected Brush ThumbIndicatorBackgroundBrush { get; set; } = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ED6B41"));

        /// <summary>
        /// Double-clicks anywhere on the chrome reach OnMouseDoubleClick, which then filters for
        /// thumbs.
        /// </summary>
        public ResizeChrome(DesignerControl control)
            : base(control)
        {
            MouseDoubleClick += OnMouseDoubleClick;
        }

        /// <summary>
        /// Every part looked up here must exist in the style, because GroupSymbol is used at once
        /// and the others are dereferenced without null checks in UpdateVisual and the color
        /// methods.
        /// </summary>
        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();
            Frame = GetTemplateChild("Frame") as Border;
            TopCenter = GetTemplateChild("TopCenter") as ResizeThumb;
            CenterLeft = GetTemplateChild("CenterLeft") as ResizeThumb;
            CenterRight = GetTemplateChild("CenterRight") as ResizeThumb;
            BottomCenter = GetTemplateChild("BottomCenter") as ResizeThumb;
            TopLeft = GetTemplateChild("TopLeft") as ResizeThumb;
            TopRight = GetTemplateChild("TopRight") as ResizeThumb;
            BottomLeft = GetTemplateChild("BottomLeft") as ResizeThumb;
            BottomRight = GetTemplateChild("BottomRight") as ResizeThumb;
            GroupPanel = GetTemplateChild("GroupPanel") as StackPanel;
            GroupNumber = GetTemplateChild("GroupNumber") as TextBlock;
            GroupSymbol = GetTemplateChild("GroupSymbol") as Image;
            GroupSymbol.PreviewMouseLeftButtonDown += OnGroupSymbolPreviewMouseLeftButtonDown;
        }

        protected override void UpdateVisual()
        {
            base.UpdateVisual();
            // The frame rectangle is the control's top-left margin and actual size, both
            // multiplied by ContentScale. For example, margin (10,20), size 100x50 and scale 2
            // give x1=20, y1=40, x2=220, y2=140, xm=120 and ym=90.
            var marginLeft = Control.Margin.Left;
            var marginTop = Control.Margin.Top;
            var scale = ContainingDesigner.ContentScale;
            var w = Control.ActualWidth * scale;
            var h = Control.ActualHeight * scale;
            var x1 = marginLeft * scale;
            var y1 = marginTop * scale;
            var x2 = x1 + w;
            var y2 = y1 + h;
            var xm = x1 + w / 2;
            var ym = y1 + h / 2;
            Frame.Width = w;
            Frame.Height = h;
            Frame.Margin = new Thickness(x1, y1, 0, 0);
            if (UpdateThumbs())
            {
                // Each thumb straddles the frame edge. Near edges shift by 3, while far edges
                // shift by 4 and use a far margin of -3. With the example above, TopCenter lands
                // at (117,37) and BottomRight at (216,136).
                TopCenter.Margin = new Thickness(xm - 3, y1 - 3, 0, 0);
                CenterLeft.Margin = new Thickness(x1 - 3, ym - 3, 0, 0);
                CenterRight.Margin = new Thickness(x2 - 4, ym - 3, -3, 0);
                BottomCenter.Margin = new Thickness(xm - 3, y2 - 4, 0, -3);
                TopLeft.Margin = new Thickness(x1 - 3, y1 - 3, 0, 0);
                TopRight.Margin = new Thickness(x2 - 4, y1 - 3, -3, 0);
                BottomLeft.Margin = new Thickness(x1 - 3, y2 - 4, 0, -3);
                BottomRight.Margin = new Thickness(x2 - 4, y2 - 4, -3, -3);
                UpdateThumbsColor();
            }
            // The badge appears only when SupportsControlGroups is false and the model is a
            // ControlInfo with a positive GroupNumber. In every other case its text is cleared and
            // the panel collapsed.
            if (!ContainingDesigner.SupportsControlGroups)
            {
                var controlInfo = Control.Model as ControlInfo;
                if (controlInfo != null && controlInfo.GroupNumber > 0)
                {
                    GroupNumber.Text = controlInfo.GroupNumber.ToString();
                    // The badge sits 6 units inside the frame's right edge and 2 above its top,
                    // using the panel's ActualWidth and ActualHeight from the last layout pass.
                    GroupPanel.Margin = new Thickness(x2 - GroupPanel.ActualWidth - 6, y1 - GroupPanel.ActualHeight - 2, 0, 0);
                    GroupPanel.Visibility = Visibility.Visible;
                }
                else
                {
                    GroupNumber.Text = string.Empty;
                    GroupPanel.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                GroupNumber.Text = string.Empty;
                GroupPanel.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Outside the main designer the thumbs are left as they are and true is returned. In the
        /// main designer a fixed control hides all eight thumbs and returns false, so UpdateVisual
        /// skips positioning and coloring them.
        /// </summary>
        protected virtual bool UpdateThumbs()
        {
            if (ContainingDesigner.IsMainDesigner)
            {
                if (Control.IsFixed())
                {
                    TopCenter.Visibility = Visibility.Collapsed;
                    CenterLeft.Visibility = Visibility.Collapsed;
                    CenterRight.Visibility = Visibility.Collapsed;
                    BottomCenter.Visibility = Visibility.Collapsed;
                    TopLeft.Visibility = Visibility.Collapsed;
                    TopRight.Visibility = Visibility.Collapsed;
                    BottomLeft.Visibility = Visibility.Collapsed;
                    BottomRight.Visibility = Visibility.Collapsed;
                    return false;
                }
                else
                {
                    TopCenter.Visibility = Visibility.Visible;
                    CenterLeft.Visibility = Visibility.Visible;
                    CenterRight.Visibility = Visibility.Visible;
                    BottomCenter.Visibility = Visibility.Visible;
                    TopLeft.Visibility = Visibility.Visible;
                    TopRight.Visibility = Visibility.Visible;
                    BottomLeft.Visibility = Visibility.Visible;
                    BottomRight.Visibility = Visibility.Visible;
                }
            }
            return true;
        }

        protected virtual void UpdateThumbsColor()
        {
            var brush = ThumbsBackgroundBrush;
            BottomRight.Background = brush;
            BottomLeft.Background = brush;
            TopRight.Background = brush;
            TopLeft.Background = brush;
            BottomCenter.Background = brush;
            CenterRight.Background = brush;
            CenterLeft.Background = brush;
            TopCenter.Background = brush;
        }

        /// <summary>
        /// Acts only in a non-main designer. The color starts as white for the main selection and
        /// the default thumb color otherwise. If the control's group belongs to a master component
        /// instance whose definition has a parseable color, that color replaces it and also colors
        /// the frame border. A color string that fails to parse is ignored and keeps the earlier
        /// choice.
        /// </summary>
        public virtual void UpdateThumbsColor(SelectionTypes type)
        {
            if (!ContainingDesigner.IsMainDesigner)
            {
                var color = type == SelectionTypes.Main ? Colors.White : (Color)ColorConverter.ConvertFromString("#9FBDF4");
                if (Control.Model is ControlInfo controlInfo && controlInfo.GroupNumber > 0)
                {
                    if (ContainingDesigner.Model is ScreenInfo screenInfo)
                    {
                        var instance = ComponentHelper.GetComponentInstanceForGroup(screenInfo, controlInfo.GroupNumber);
                        if (instance != null && ComponentHelper.IsMasterInstance(instance))
                        {
                            var def = ComponentHelper.GetDefinition(instance);
                            if (def?.Color != null)
                            {
                                try
                                {
                                    color = (Color)ColorConverter.ConvertFromString(def.Color);
                                    Frame.BorderBrush = new SolidColorBrush(color);
                                }
                                catch { }
                            }
                        }
                    }
                }
                ThumbsBackgroundBrush = new SolidColorBrush(color);
                // Before the template is applied the brush is only stored. UpdateVisual's call to
                // the parameterless overload applies it later.
                if (TemplateApplied)
                {
                    UpdateThumbsColor();
                }
            }
        }

        private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Walks up from the clicked element to the enclosing ResizeThumb. The thumb's Name
            // must parse as a ResizeThumbs value, so template part names also serve as the thumb
            // type.
            var thumb = (e.OriginalSource as DependencyObject)?.GetParent<ResizeThumb>();
            if (thumb != null && !string.IsNullOrEmpty(thumb.Name) && Enum.TryParse(thumb.Name, out ResizeThumbs thumbType))
            {
                // Controls that don't implement IResizeAction ignore thumb double-clicks.
                if (Control is IResizeAction resizeAction)
                {
                    resizeAction.UpdateAfterThumbDoubleClicked(thumbType);
                }
            }
        }

        private void OnGroupSymbolPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only a control with a GroupNumber above zero triggers an ungroup, and that group
            // number is passed to the designer.
            if (Control.Model is ControlInfo controlInfo && controlInfo.GroupNumber > 0)
            {
                ContainingDesigner.UngroupSelection(controlInfo.GroupNumber);
            }
        }
    }
}
