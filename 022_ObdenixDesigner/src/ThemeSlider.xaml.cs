/*
 * Lets the user pick a theme by stepping through a fixed ring of six themes with previous and next
 * buttons, showing a preview image for each. The current theme name lives in TitleBox.Tag, which
 * SelectedTheme exposes and the step handlers read to find the neighbouring theme. Two stacked
 * images take turns: each step flips which one is visible, then SetImage loads the new preview
 * into it, updates the title and text colours and fades it in. Clicking the theme button or the
 * title raises the bubbling ThemeSelected event, so a parent can then read SelectedTheme.
 */
#nullable enable

using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Obdenix.Designer.Helpers;


using PackageThemeService = Obdenix.Designer.UI.DesignerTemplates.PackageThemeService;

namespace Obdenix.Designer
{
   public partial class ThemeSlider

   {
      #region Fields and Constructor
      /// <summary>
      /// Bubble routing lets ancestor elements handle ThemeSelected without subscribing to this
      /// control directly.
      /// </summary>
      public static readonly RoutedEvent ThemeSelectedEvent = EventManager.RegisterRoutedEvent("ThemeSelected", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ThemeSlider));
      /// <summary>
      /// Whichever of Image1 and Image2 receives the next preview. It is null until the first
      /// SetActiveImage call.
      /// </summary>
      private Image? _activeImage;
      /// <summary>
      /// Direction of the last step: true for previous, false for next.
      /// </summary>
      private bool _leftMove;
      private CustomAnimationSet? _leftMoveAnimation;
      private CustomAnimationSet? _rightMoveAnimation;
      public event RoutedEventHandler ThemeSelected
      {
         add { AddHandler(ThemeSelectedEvent, value); }
         remove { RemoveHandler(ThemeSelectedEvent, value); }
      }
      protected void RaiseThemeSelected()
      {
         var newEventArgs = new RoutedEventArgs(ThemeSelectedEvent, this);
         OnThemeSelected(newEventArgs);
      }
      /// <summary>
      /// Subclasses can override this to act before or instead of raising the routed event.
      /// </summary>
      protected virtual void OnThemeSelected(RoutedEventArgs e)
      {
         RaiseEvent(e);
      }
      /// <summary>
      /// Returns the theme name stored by SetImage, or null when TitleBox or its Tag is not a
      /// string.
      /// </summary>
      public string? SelectedTheme => this.TitleBox?.Tag as string;
      #endregion
      /// <summary>
      /// cache all images for performance
      /// </summary>
      Dictionary<string, ImageSource> _images = new();
      #region Constructor
      public ThemeSlider()
      {
         this.InitializeComponent();
         _leftMoveAnimation = CustomAnimationSet.CreateZigZagBounceSetWithParams(0.4f, 220, false);
         _rightMoveAnimation = CustomAnimationSet.CreateZigZagBounceSetWithParams(0.4f, 220, true);
         // _activeImage is still null here, so SetActiveImage takes its else branch and makes
         // Image1 active. SetImage then assigns the Dark preview to it, which it could not do
         // against a null image.
         SetActiveImage();
         this.SetImage(PackageThemeService.Theme.Dark);
      }
      #endregion
      private void OnThemeButtonClick(object sender, RoutedEventArgs e)
      {
         RaiseThemeSelected();
      }
      private void OnTitleBoxMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
      {
         RaiseThemeSelected();
      }
      /// <summary>
      /// Steps backward: Dark to Retro, Retro to Aurora, Aurora to Petrol, Petrol to Indigo, Indigo
      /// to Light, Light to Dark. A name matching no case jumps to Petrol.
      /// </summary>
      private void OnPButtonClick(object sender, RoutedEventArgs e)
      {
         _leftMove = true;
         SetActiveImage();
         if (TitleBox?.Tag is string tag)
         {
            var tagEnum = PackageThemeService.GetThemeFromName(tag);
            switch (tagEnum)
            {
               case PackageThemeService.Theme.Dark:
                  SetImage(PackageThemeService.Theme.Retro);
                  break;
               case PackageThemeService.Theme.Light:
                  SetImage(PackageThemeService.Theme.Dark);
                  break;
               case PackageThemeService.Theme.Indigo:
                  SetImage(PackageThemeService.Theme.Light);
                  break;
               case PackageThemeService.Theme.Petrol:
                  SetImage(PackageThemeService.Theme.Indigo);
                  break;
               case PackageThemeService.Theme.Aurora:
                  SetImage(PackageThemeService.Theme.Petrol);
                  break;
               case PackageThemeService.Theme.Retro:
                  SetImage(PackageThemeService.Theme.Aurora);
                  break;
               default:
                  SetImage(PackageThemeService.Theme.Petrol);
                  break;
            }
         }
      }
      /// <summary>
      /// Steps forward, the exact reverse of the previous button; for example, Petrol leads to
      /// Aurora. A name matching no case sets no image.
      /// </summary>
      private void OnNButtonClick(object sender, RoutedEventArgs e)
      {
         _leftMove = false;
         SetActiveImage();

         if (TitleBox?.Tag is string tag)
         {
            var tagEnum = PackageThemeService.GetThemeFromName(tag);
            switch (tagEnum)
            {
               case PackageThemeService.Theme.Dark:
                  SetImage(PackageThemeService.Theme.Light);
                  break;
               case PackageThemeService.Theme.Light:
                  SetImage(PackageThemeService.Theme.Indigo);
                  break;
               case PackageThemeService.Theme.Indigo:
                  SetImage(PackageThemeService.Theme.Petrol);
                  break;

               case PackageThemeService.Theme.Petrol:
                  SetImage(PackageThemeService.Theme.Aurora);
                  break;
               case PackageThemeService.Theme.Aurora:
                  SetImage(PackageThemeService.Theme.Retro);
                  break;
               case PackageThemeService.Theme.Retro:
                  SetImage(PackageThemeService.Theme.Dark);
                  break;
               default:
                  break;
            }
         }
      }
      #region Private Methods

      /// <summary>
      /// Alternates the two images on every call. Hidden, unlike Collapsed, keeps each image's
      /// layout slot reserved while it is invisible.
      /// </summary>
      private void SetActiveImage()
      {
         if (_activeImage == Image1)
         {
            Image1.Visibility = Visibility.Hidden;
            Image2.Visibility = Visibility.Visible;
            _activeImage = Image2;
         }
         else
         {
            Image1.Visibility = Visibility.Visible;
            Image2.Visibility = Visibility.Hidden;
            _activeImage = Image1;
         }

      }
      private void SetImage(PackageThemeService.Theme theme)
      {
         var themeName = theme.ToString();

         if (!_images.TryGetValue(themeName, out var imageSource))
         {
            // Builds a pack URI to a PNG named after the theme in the Backstage images folder of
            // the Obdenix.Designer assembly, for example Backstage/Petrol.png for Theme.Petrol.
            imageSource = new BitmapImage(new System.Uri($"pack://application:,,,/Obdenix.Designer;component/Resources/Images/Backstage/{themeName}.png",System.UriKind.Absolute));
            _images.Add(themeName, imageSource);
         }

         // The Tag stores the enum name, which the step handlers turn back into a theme via
         // GetThemeFromName. The title reads, for example, "AURORA THEME".
         TitleBox.Tag = themeName;
         TitleBox.Content = themeName.ToUpper() + " THEME";


         // Dark gets black text on both buttons and the title, and every other theme gets white.
         if (theme == PackageThemeService.Theme.Dark)
         {
            PButton.Foreground = NButton.Foreground = TitleBox.Foreground = Brushes.Black;
         }
         else
         {
            PButton.Foreground = NButton.Foreground = TitleBox.Foreground = Brushes.White;
         }

         // Writes the preview into the image just made visible by SetActiveImage, then fades it in
         // with a duration argument of 500.
         _activeImage.Source = imageSource;

         if (_leftMove)
         {
            AnimationHelper.FadeIn(_activeImage, 500);
         }
         else
         {
            AnimationHelper.FadeIn(_activeImage, 500);

         }
      }

      #endregion
   }
}
