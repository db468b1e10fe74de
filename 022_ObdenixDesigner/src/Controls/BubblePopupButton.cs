/*
 * A content control whose template button opens and closes a popup, placed by a custom callback
 * above the button with the right edges aligned.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;

namespace Obdenix.Designer.Controls
{
    internal class BubblePopupButton : Obdenix.Controls.TemplateContentControl
    {
        static BubblePopupButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BubblePopupButton), new FrameworkPropertyMetadata(typeof(BubblePopupButton)));
        }

        protected Popup ButtonPopup { get; set; }
        protected Button PopupButton { get; set; }

        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();
            this.ButtonPopup = GetTemplateChild("ButtonPopup") as Popup;
            this.PopupButton = GetTemplateChild("PopupButton") as Button;
            this.ButtonPopup!.CustomPopupPlacementCallback += OnButtonPopupCustomPlacement; 
            this.PopupButton!.Click += OnPopupButtonClick;
        }

        /// <summary>
        /// Example: button 40 wide, popup 200×100 gives (-160, -100), so the popup's bottom touches
        /// the button's top and its right edge lines up with the button's. The second placement,
        /// (0, 0), is used when the first does not fit on screen.
        /// </summary>
        protected virtual CustomPopupPlacement[] OnButtonPopupCustomPlacement(
            Size popupSize, Size targetSize, Point offset)
        {
            return new[]
            {
                new CustomPopupPlacement(new Point(Math.Round(-popupSize.Width + targetSize.Width), -popupSize.Height), PopupPrimaryAxis.Vertical),
                new CustomPopupPlacement(new Point(0, 0), PopupPrimaryAxis.Horizontal),
            };
        }

        protected virtual void OnPopupButtonClick(object sender, RoutedEventArgs e)
        {
            // Each click toggles the popup.
            this.ButtonPopup.IsOpen = !this.ButtonPopup.IsOpen;
        }
    }
}
