/*
 * Code-behind for an editor bound to a ButtonInfo model. On load it subscribes to the model's
 * PropertyChanged and shows the current icon preview and label, preferring a resource icon over a
 * XAML icon. Later changes to the model refresh the preview, adjust button and icon padding when
 * alignment, icon position or text change, and the delete button clears every icon source. Icon
 * loading runs as async void: failures are logged and leave the preview empty.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Threading;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Media.Effects;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Controls
{
    public partial class ButtonInfoEditor : ControlEditorBase
    {
        public ButtonInfoEditor()
        {
            InitializeComponent();
        }

        private void ButtonInfoEditor_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Only a ButtonInfo data context is handled. With any other context the editor neither
            // subscribes nor shows an icon.
            if (DataContext is DataModels.ButtonInfo buttonInfo)
            {
                buttonInfo.PropertyChanged += OnButtonPropertyChanged;

                // A resource icon takes priority. A XAML icon's label comes from IconName, because
                // a XAML icon has no path.
                if (buttonInfo.IconResource is {} iconResource)
                {
                    UpdateIconImageSource(iconResource);
                    UpdateIconText(iconResource);
                }
                else if (buttonInfo.IconXaml is {} xamlIcon)
                {
                    UpdateIconImageSource(xamlIcon);
                    UpdateIconText(buttonInfo.IconName);
                }
            }
        }

        private void OnButtonPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (DataContext is DataModels.ButtonInfo buttonInfo)
            {
                // Each branch below tests the name independently, and at most one can match a
                // given event.
                if(e.PropertyName == "IconResource")
                {
                    if (buttonInfo.IconResource is { } iconResource)
                    {
                        UpdateIconImageSource(iconResource);
                        UpdateIconText(iconResource);
                    }
                    else
                    {
                        // Removing the resource icon also clears the name and the preview.
                        buttonInfo.IconName = null;
                        this.IconImageSource.Source = null;
                    }
                }

                if (e.PropertyName == "IconXaml")
                {
                    if (buttonInfo.IconXaml is { } xamlIcon)
                    {
                        UpdateIconImageSource(xamlIcon);
                        UpdateIconText(buttonInfo.IconName);
                    }
                    else
                    {
                        buttonInfo.IconName = null;
                        // Removing the XAML icon clears the preview only when no resource icon
                        // still supplies it.
                        if (buttonInfo.IconResource == null)
                            this.IconImageSource.Source = null;
                    }
                }

                // Changing the alignment gives any zero side padding a value of 20 and leaves
                // nonzero sides as they are.
                if (e.PropertyName == "Align")
                {
                    if (buttonInfo.Padding.Left == 0) 
                        buttonInfo.Padding.Left = 20;
                    if (buttonInfo.Padding.Right == 0) 
                        buttonInfo.Padding.Right = 20;
                }

                if (e.PropertyName == "IconPosition")
                {
                    // This snapshot is taken before any edit below, and each new Thickness is
                    // rebuilt from it.
                    Thickness iconPadding = buttonInfo.IconPadding;
                    bool isVerticalIconPosition = (buttonInfo.IconPosition == DataModels.ButtonInfoIconPositions.Top) | (buttonInfo.IconPosition == DataModels.ButtonInfoIconPositions.Bottom);
                    bool isHorizontalIconPosition = (buttonInfo.IconPosition == DataModels.ButtonInfoIconPositions.Left) | (buttonInfo.IconPosition == DataModels.ButtonInfoIconPositions.Right);
                    // Top or Bottom icon: the button's left and right padding are set to zero, and
                    // each positive side of the icon padding is rebuilt with that side zeroed.
                    if (isVerticalIconPosition)
                    {


                        buttonInfo.Padding.Left = 0;
                        buttonInfo.Padding.Right = 0;

                        if (buttonInfo.IconPadding.Left > 0)
                        {
                            buttonInfo.IconPadding = new Thickness(0, iconPadding.Top, iconPadding.Right, iconPadding.Bottom);
                        }
                        if (buttonInfo.IconPadding.Right > 0)
                        {
                            buttonInfo.IconPadding = new Thickness(iconPadding.Left, iconPadding.Top, 0, iconPadding.Bottom);

                        }

                    }

                    // Left or Right icon: the positive top or bottom of the icon padding is
                    // rebuilt with that side zeroed. The button's own padding is left alone.
                    if (isHorizontalIconPosition)
                    {

                        if (buttonInfo.IconPadding.Top > 0)
                        {
                            buttonInfo.IconPadding = new Thickness(iconPadding.Left, 0, iconPadding.Right, iconPadding.Bottom);
                        }
                        if (buttonInfo.IconPadding.Bottom > 0)
                        {
                            buttonInfo.IconPadding = new Thickness(iconPadding.Left, iconPadding.Top, iconPadding.Right, 0);
                        }
                    }

                    // After the cleanup for the new axis, the helper recomputes the icon padding
                    // from the new position, and its result replaces IconPadding.
                    Thickness newPadding = ControlInfoHelper.FlipIconPaddingOnIconPositionChange(buttonInfo.IconPadding, buttonInfo.IconPosition); 
                    buttonInfo.IconPadding = newPadding;
                }

                if (e.PropertyName == "Text")
                {
                    // Null or empty text resets all four sides of the icon padding to zero.
                    if (buttonInfo.Text.IsNullOrEmpty())
                    {
                        buttonInfo.IconPadding = new Thickness(0, 0, 0, 0);
                    }
                    
                }
            }

        }

        /// <summary>
        /// Nulls all three icon properties and blanks the label directly. The preview image is left
        /// to the null branches of OnButtonPropertyChanged.
        /// </summary>
        private void OnDeleteIconButtonClick(object sender, RoutedEventArgs e)
        {
            if (DataContext is DataModels.ButtonInfo buttonInfo)
            {
                buttonInfo.IconName = null;
                buttonInfo.IconResource = null;
                buttonInfo.IconXaml = null;
                this.IconText.Content = string.Empty;
            }
        }

        /// <summary>
        /// This overload is async void, so the caller continues before a stream-based load
        /// finishes. A null resource or any load error ends with a null preview.
        /// </summary>
        public async void UpdateIconImageSource(DataModels.ResourceInfo iconResource)
        {
            ImageSource iconImage = null;
            if (iconResource != null)
            {
                try
                {
                    // Resources that can build an image themselves skip the stream. Otherwise the
                    // stream is read asynchronously, decoded, and disposed at the end of the
                    // block.
                    if (iconResource.CanCreateImageDirectly)
                    {
                        iconImage = iconResource.CreateImage();
                    }
                    else
                    {
                        using var imageStream = await iconResource.GetStream(CancellationToken.None);
                        iconImage = ImageHelper.LoadFromStream(imageStream);
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Error(ex);
                }
            }
            // When the method is started on the UI thread, the await resumes on that thread's
            // context, so setting Source here stays on the UI thread.
            this.IconImageSource.Source = iconImage;
        }

        /// <summary>
        /// This overload contains no await, so it completes synchronously. A conversion error is
        /// logged and clears the preview.
        /// </summary>
        public async void UpdateIconImageSource(string xamlIcon)
        {
            ImageSource iconImage = null;
            if (xamlIcon != null)
            {
                try
                {
                    iconImage = (XamlHelper.ConvertXamlToImageSource(xamlIcon));
                } catch (Exception ex)
                {
                    LogHelper.Error(ex);
                }
            }
            this.IconImageSource.Source = iconImage;
        }

        /// <summary>
        /// Shows the resource path as the label. The label is empty when the resource is null or
        /// reading Path throws.
        /// </summary>
        public void UpdateIconText(DataModels.ResourceInfo resourceInfo)
        {
            string imagePath = string.Empty;
            if (resourceInfo != null)
            {
                try
                {
                    imagePath = resourceInfo.Path;
                }
                catch (Exception ex)
                {
                    LogHelper.Error(ex);
                }
            }
            IconText.Content = imagePath;
        }

        /// <summary>
        /// The label is "Icon: " followed by the name, for example "Icon: Home". A null name gives
        /// an empty label.
        /// </summary>
        public void UpdateIconText(string xamlIconText)
        {
            string imagePath = string.Empty;
            if (xamlIconText != null)
            {
                imagePath = "Icon: " + xamlIconText;
            }
            IconText.Content = imagePath;
        }
    }
}
