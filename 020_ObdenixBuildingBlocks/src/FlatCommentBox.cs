/*
 * Turns a ComboBox into a comment editor: the drop-down holds a text box that is filled from
 * GetCommentTextCallback when it opens and whose text is reported through the bubbling
 * CommentTextChanged routed event when it closes. OnApplyTemplate must run first, because it looks
 * up the template parts, installs the popup placement and hooks the open and close handlers that
 * drive this cycle. Key presses and text input are first checked by DropDownKeyboardHelper and
 * reach normal ComboBox handling only when it does not ask to ignore them.
 */
using Obdenix.Localization;
using Obdenix.Common;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Obdenix.BuildingBlocks
{
    public class FlatCommentBox : ComboBox
    {
        #region Fields

        /// <summary>
        /// A callback result equal to this constant is treated like no comment, so the text box
        /// opens empty.
        /// </summary>
        public const string EmptySignalString = "~*!^Comment##!!+~";

        public static readonly DependencyProperty FillBrushProperty =
            DependencyProperty.Register("FillBrush", typeof(Brush), typeof(FlatCommentBox),
                new FrameworkPropertyMetadata(Brushes.White));

        public static readonly DependencyProperty StrokeBrushProperty =
            DependencyProperty.Register("StrokeBrush", typeof(Brush), typeof(FlatCommentBox),
                new FrameworkPropertyMetadata(Brushes.White));

        public static readonly RoutedEvent CommentTextChangedEvent =
            EventManager.RegisterRoutedEvent("CommentTextChanged", RoutingStrategy.Bubble,
                typeof(CommentTextChangedEventHandler), typeof(FlatCommentBox));

        #endregion
        
        #region Properties

        /// <summary>
        /// Asked for the current comment each time the drop-down opens; a null callback or a null
        /// result gives an empty text box.
        /// </summary>
        public GetCommentTextCallback GetCommentTextCallback { get; set; }

        public Brush FillBrush
        {
            get { return (Brush)GetValue(FillBrushProperty); }
            set { SetValue(FillBrushProperty, value); }
        }

        public Brush StrokeBrush
        {
            get { return (Brush)GetValue(StrokeBrushProperty); }
            set { SetValue(StrokeBrushProperty, value); }
        }

        public event CommentTextChangedEventHandler CommentTextChanged
        {
            add { AddHandler(CommentTextChangedEvent, value);}
            remove { RemoveHandler(CommentTextChangedEvent, value);}
        }

        /// <summary>
        /// Goes through the virtual OnCommentTextChanged, so a subclass can inspect or replace the
        /// event args before RaiseEvent sends them up the tree.
        /// </summary>
        protected void RaiseCommentTextChanged(string commentText)
        {
            OnCommentTextChanged(new CommentTextChangedRoutedEventArgs(CommentTextChangedEvent, this, commentText));
        }

        protected virtual void OnCommentTextChanged(CommentTextChangedRoutedEventArgs e)
        {
            RaiseEvent(e);
        }

        #endregion

        #region Properties

        protected ToggleButton ToggleButton { get; set; }

        protected Popup Popup { get; set; }

        protected TextBox CommentTextBox { get; set; }

        protected ResizeGrip ResizeGrip { get; set; }

        protected PopupBalloon Balloon { get; set; }
        
        #endregion

        #region Constructors

        /// <summary>
        /// The default style is looked up by this type, so the template that supplies the named
        /// parts must be keyed to FlatCommentBox.
        /// </summary>
        public FlatCommentBox()
        {
            DefaultStyleKey = typeof(FlatCommentBox);

            MinHeight = 18.0;
        }
        
        #endregion

        #region Common Methods

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Each part is fetched with "as", so a missing or differently typed part leaves its
            // property null.
            ToggleButton = GetTemplateChild("ToggleButton") as ToggleButton;
            Popup = GetTemplateChild("Popup") as Popup;
            CommentTextBox = GetTemplateChild("CommentTextBox") as TextBox;
            ResizeGrip = GetTemplateChild("ResizeGrip") as ResizeGrip;
            Balloon = GetTemplateChild("Balloon") as PopupBalloon;

            // Placement is computed by PlacePopup instead of the ComboBox's default drop-down
            // position.
            Popup.CustomPopupPlacementCallback = PlacePopup;

            DropDownOpened += OnDropDownOpened;
            DropDownClosed += OnDropDownClosed;
        }

        /// <summary>
        /// Opens by checking the template's toggle button rather than setting IsDropDownOpen;
        /// before the template is applied ToggleButton is null and nothing happens.
        /// </summary>
        public void OpenPopup()
        {
            if (ToggleButton != null)
            {
                ToggleButton.IsChecked = true;
            }
        }

        #endregion

        #region Popup Methods

        /// <summary>
        /// Centres the popup horizontally under the box and lifts it 5 units so it overlaps the
        /// bottom edge. Example: popup 200 wide, target 100 wide gives delta 50 and x = offset.X -
        /// 50; popup 80 wide gives delta2 10 and x = offset.X + 10.
        /// </summary>
        protected virtual CustomPopupPlacement[] PlacePopup(Size popupSize, Size targetSize, Point offset)
        {
            Point point;

            if (popupSize.Width > targetSize.Width)
            {
                var delta = (popupSize.Width - targetSize.Width) / 2;
                point = new Point(-delta + offset.X, targetSize.Height + offset.Y - 5.0);
                return new[] { new CustomPopupPlacement(point, PopupPrimaryAxis.Vertical) };
            }

            var delta2 = (targetSize.Width - popupSize.Width) / 2;
            point = new Point(delta2 + offset.X, targetSize.Height + offset.Y - 5.0);
            return new[] { new CustomPopupPlacement(point, PopupPrimaryAxis.Vertical) };
        }

        #endregion

        #region Event Methods

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (DropDownKeyboardHelper.ShouldIgnoreKey(this, e))
            {
                return;
            }

            base.OnKeyDown(e);
        }

        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            if (DropDownKeyboardHelper.ShouldIgnoreTextInput(this))
            {
                return;
            }

            base.OnTextInput(e);
        }

        #endregion

        #region Private Methods

        private void OnDropDownOpened(object sender, EventArgs e)
        {
            // Deferred through the dispatcher so the sizing, text and focus are applied after the
            // open has been processed.
            Dispatcher.InvokeAsync(() =>
            {
                ResizeGrip.MinWidth = 60.0;
                ResizeGrip.MaxWidth = 400.0;
                ResizeGrip.MinHeight = 40.0;
                // The grip may grow to 300 but stays 40 below MaxDropDownHeight and never under
                // its 40 minimum; MaxDropDownHeight 200 gives 160, while 60 gives 20, which is
                // raised to 40.
                ResizeGrip.MaxHeight = Math.Max(ResizeGrip.MinHeight, Math.Min(300.0, MaxDropDownHeight - 40.0));

                var text = GetCommentTextCallback?.Invoke() ?? string.Empty;
                if (text == EmptySignalString) text = string.Empty;
                
                CommentTextBox.Text = text;
                // The text box goes back to 150 by 120 on every open, so a size the user set with
                // the grip does not carry over.
                CommentTextBox.Width = 150.0;
                CommentTextBox.Height = 120.0;
                CommentTextBox.Focus();
            });
        }

        private void OnDropDownClosed(object sender, EventArgs e)
        {
            // Raised on every close, even if the text did not change; text that the
            // IsNullOrWhiteSpace check accepts is reported as null, and any other text is passed
            // on as typed.
            RaiseCommentTextChanged(CommentTextBox.Text.IsNullOrWhiteSpace() ? null : CommentTextBox.Text);
        }

        #endregion
    }
}
