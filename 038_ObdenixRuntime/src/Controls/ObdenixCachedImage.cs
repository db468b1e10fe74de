using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Obdenix.Common.Logging;
using XamlAnimatedGif;

namespace Obdenix.Runtime.Controls
{
    /// <summary>
    /// Implementation of an Obdenix cached image
    /// </summary>
    public class ObdenixCachedImage : ObdenixResourceControl<System.Windows.Controls.Image>
    {
        #region DependencyProperties

        /// <summary>
        /// The dependency property for the ImageOpacity property
        /// </summary>
        public static readonly DependencyProperty ImageOpacityProperty = DependencyProperty.Register("ImageOpacity", typeof(int), typeof(ObdenixCachedImage),
            new PropertyMetadata(100, OnImageOpacityPropertyChanged));

        /// <summary>
        /// The dependency property for the ImageStretch property
        /// </summary>
        public static readonly DependencyProperty ImageStretchProperty = DependencyProperty.Register("ImageStretch", typeof(bool), typeof(ObdenixCachedImage),
            new PropertyMetadata(false, OnImageStretchPropertyChanged));

        /// <summary>
        /// The dependency property for the CornerRadius property
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(ObdenixCachedImage),
            new PropertyMetadata(default(CornerRadius), OnCornerRadiusPropertyChanged));

        /// <summary>
        /// The dependency property for the RefreshTime property
        /// </summary>
        public static readonly DependencyProperty RefreshTimeProperty = DependencyProperty.Register("RefreshTime", typeof(int), typeof(ObdenixCachedImage),
            new PropertyMetadata(0));

        /// <summary>
        /// The dependency property for the ScreenActivationAnimationTimeProperty property
        /// </summary>
        public static readonly DependencyProperty ScreenActivationAnimationTimeProperty = DependencyProperty.Register("ScreenActivationAnimationTime", typeof(int), typeof(ObdenixCachedImage),
            new PropertyMetadata(0));

        /// <summary>
        /// The dependency property for the ScreenActivationAnimationTypeProperty property
        /// </summary>
        public static readonly DependencyProperty ScreenActivationAnimationTypeProperty = DependencyProperty.Register("ScreenActivationAnimationType", typeof(ActivationAnimationType), typeof(ObdenixCachedImage),
            new PropertyMetadata(ActivationAnimationType.None));

        /// <summary>
        /// The dependency property for the ScreenDeactivationAnimationTimeProperty property
        /// </summary>
        public static readonly DependencyProperty ScreenDeactivationAnimationTimeProperty = DependencyProperty.Register("ScreenDeactivationAnimationTime", typeof(int), typeof(ObdenixCachedImage),
            new PropertyMetadata(0));

        /// <summary>
        /// The dependency property for the ScreenDeactivationAnimationTypeProperty property.
        /// </summary>
        public static readonly DependencyProperty ScreenDeactivationAnimationTypeProperty = DependencyProperty.Register("ScreenDeactivationAnimationType", typeof(DeactivationAnimationType), typeof(ObdenixCachedImage),
            new PropertyMetadata(DeactivationAnimationType.None));

        /// <summary>
        /// Selects where the picture comes from; with Base64 the resource lookup in
        /// CreateResourceIfNeeded is skipped.
        /// </summary>
        public static readonly DependencyProperty ImageSourceTypeProperty = DependencyProperty.Register("ImageSourceType", typeof(Obdenix.Controls.ImageSourceTypes), typeof(ObdenixCachedImage),
            new PropertyMetadata(Obdenix.Controls.ImageSourceTypes.Resource));

        public static readonly DependencyProperty Base64ImageProperty = DependencyProperty.Register("Base64Image", typeof(string), typeof(ObdenixCachedImage),
            new PropertyMetadata(null, OnBase64ImagePropertyChanged));
        #endregion
        /// <summary>
        /// Clip geometry taken from the template; its corner radius and size track CornerRadius and
        /// the size of the inner image.
        /// </summary>
        private System.Windows.Media.RectangleGeometry rectanlge;
        /// <summary>
        /// True while the shown picture came from Base64Image, so the next UpdateSource knows to
        /// clear the base64 text and re-apply the resource.
        /// </summary>
        private bool _base64Active = false;

        /// <summary>
        /// The image opacity.
        /// </summary>
        /// <value>The image opacity.</value>
        public int ImageOpacity
        {
            get { return (int)GetValue(ImageOpacityProperty); }
            set { SetValue(ImageOpacityProperty, value); }
        }

        /// <summary>
        /// Called when the value for the ImageOpacity property was changed.
        /// </summary>
        /// <param name="d">The sender of the change.</param>
        /// <param name="e">The actual value.</param>
        private static void OnImageOpacityPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ObdenixCachedImage)d).OnImageOpacityChanged((int)e.OldValue, (int)e.NewValue);
        }

        /// <summary>
        /// Called when [image opacity changed].
        /// </summary>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        protected virtual void OnImageOpacityChanged(int oldValue, int newValue)
        {
            if (TemplateApplied)
            {
                // ImageOpacity is a percentage: 100 gives full opacity 1.0, 40 gives 0.4.
                BaseControl.Opacity = (double)newValue / 100;
            }
        }

        /// <summary>
        /// Gets or sets the image stretch.
        /// </summary>
        public bool ImageStretch
        {
            get { return (bool)GetValue(ImageStretchProperty); }
            set { SetValue(ImageStretchProperty, value); }
        }

        /// <summary>
        /// Called when the value for the ImageStretch property was changed.
        /// </summary>
        /// <param name="d">The sender of the change.</param>
        /// <param name="e">The actual value.</param>
        private static void OnImageStretchPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ObdenixCachedImage)d).OnImageStretchChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        /// <summary>
        /// Called when the value for the ImageStretch property was changed.
        /// </summary>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        protected virtual void OnImageStretchChanged(bool oldValue, bool newValue)
        {
            if (TemplateApplied)
            {
                // Here false maps to UniformToFill, while InitializeTemplate maps false to
                // Uniform, so the same value can stretch differently depending on whether it was
                // set before or after the template was applied.
                BaseControl.Stretch = newValue ? Stretch.Fill : Stretch.UniformToFill;
            }
        }

        /// <summary>
        /// Gets or sets the corner radius.
        /// </summary>
        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        /// <summary>
        /// Called when the value for the CornerRadius property was changed.
        /// </summary>
        /// <param name="d">The sender of the change.</param>
        /// <param name="e">The actual value.</param>
        private static void OnCornerRadiusPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ObdenixCachedImage)d).OnCornerRadiusChanged((CornerRadius)e.OldValue, (CornerRadius)e.NewValue);
        }

        /// <summary>
        /// Called when [corner radius changed].
        /// </summary>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        protected virtual void OnCornerRadiusChanged(CornerRadius oldValue, CornerRadius newValue)
        {
            if (TemplateApplied)
            {
                // Only TopRight is used, and for both radii; InitializeTemplate reads BottomLeft
                // instead, so the clip is uniform on all four corners either way.
                rectanlge.RadiusX = rectanlge.RadiusY = newValue.TopRight;
            }
        }

        /// <summary>
        /// Get or sets the RefreshTime property
        /// </summary>
        public int RefreshTime
        {
            get { return (int)GetValue(RefreshTimeProperty); }
            set { SetValue(RefreshTimeProperty, value); }
        }

        /// <summary>
        /// Get or sets the ScreenActivationAnimationTime property.
        /// </summary>
        public int ScreenActivationAnimationTime
        {
            get { return (int)GetValue(ScreenActivationAnimationTimeProperty); }
            set { SetValue(ScreenActivationAnimationTimeProperty, value); }
        }

        /// <summary>
        /// Get or sets the ScreenActivationAnimationType property.
        /// </summary>
        public ActivationAnimationType ScreenActivationAnimationType
        {
            get { return (ActivationAnimationType)GetValue(ScreenActivationAnimationTypeProperty); }
            set { SetValue(ScreenActivationAnimationTypeProperty, value); }
        }

        /// <summary>
        /// Get or sets the ScreenDeactivationAnimationTime property.
        /// </summary>
        public int ScreenDeactivationAnimationTime
        {
            get { return (int)GetValue(ScreenDeactivationAnimationTimeProperty); }
            set { SetValue(ScreenDeactivationAnimationTimeProperty, value); }
        }

        /// <summary>
        /// Get or sets the ScreenDeactivationAnimationType property.
        /// </summary>
        public DeactivationAnimationType ScreenDeactivationAnimationType
        {
            get { return (DeactivationAnimationType)GetValue(ScreenDeactivationAnimationTypeProperty); }
            set { SetValue(ScreenDeactivationAnimationTypeProperty, value); }
        }

        /// <inheritdoc />
        public Obdenix.Controls.ImageSourceTypes ImageSourceType
        {
            get { return (Obdenix.Controls.ImageSourceTypes)GetValue(ImageSourceTypeProperty); }
            set { SetValue(ImageSourceTypeProperty, value); }
        }

        /// <inheritdoc />
        public string Base64Image
        {
            get { return (string)GetValue(Base64ImageProperty); }
            set { SetValue(Base64ImageProperty, value); }
        }

        /// <summary>
        /// Called when the value for the Base64Image property was changed.
        /// </summary>
        private static void OnBase64ImagePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ObdenixCachedImage)d).OnBase64ImageChanged((string)e.OldValue, (string)e.NewValue);
        }

        protected virtual void OnBase64ImageChanged(string oldValue, string newValue)
        {
            // Unlike the other handlers this one does not record the value for later; UpdateVisual
            // applies Base64Image once the template exists.
            if (!TemplateApplied) return;

            // Null, empty or whitespace text clears the displayed image but leaves Source and the
            // base64 flag as they are.
            if (string.IsNullOrWhiteSpace(newValue))
            {
                BaseControl.Source = null;
                return;
            }

            // Clear the resource path so the base-class Source property does not
            // trigger resource resolution while we hold a base64 image.
            UpdateSourceIgnore = true;
            // UpdateSourceIgnore is held around the reset so that clearing Source does not run the
            // resource path and overwrite the base64 image set below.
            Source = null;
            UpdateSourceIgnore = false;
            _base64Active = true;
            // Invalid base64 text makes Convert.FromBase64String throw here, and the exception
            // leaves this property-change handler.
            BaseControl.Source = CreateBitmapFromBase64(newValue);
        }

        private static BitmapImage CreateBitmapFromBase64(string base64)
        {
            // Support raw base64 and data URIs ("data:image/png;base64,....")
            int commaIdx = base64.IndexOf(',');
            // Everything up to and including the first comma is dropped, so
            // "data:image/png;base64,AAAA" becomes "AAAA"; plain base64 has no comma and is kept
            // whole.
            if (commaIdx >= 0) base64 = base64.Substring(commaIdx + 1);

            var bytes = System.Convert.FromBase64String(base64);
            using (var stream = new System.IO.MemoryStream(bytes))
            {
                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                // OnLoad decodes the whole picture during EndInit, which is what allows the stream
                // to be disposed when the using block ends.
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.StreamSource = stream;
                bitmap.EndInit();
                // Freezing makes the bitmap read-only so it can be shared and used from other
                // threads.
                bitmap.Freeze();
                return bitmap;
            }
        }
        #region BaseControl Inherited
        #region Properties

        /// <summary>
        /// Gets or sets the refresh timer.
        /// </summary>
        /// <value>The refresh timer.</value>
        protected DispatcherTimer RefreshTimer { get; set; }
        #endregion

        #region constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ObdenixCachedImage"/> class.
        /// </summary>
        public ObdenixCachedImage()
        {
            DefaultStyleKey = typeof(ObdenixCachedImage);
        }
        #endregion

        #region Inherited Methods

        /// <inheritdoc />
        protected override bool CreateResourceIfNeeded()
        {
            // A base64 image needs no stored resource, so false is returned without asking the
            // base class.
            if (ImageSourceType == Obdenix.Controls.ImageSourceTypes.Base64)
            {
                return false;
            }

            return base.CreateResourceIfNeeded();
        }

        /// <summary>
        /// Updates the visual.
        /// </summary>
        protected override void UpdateVisual()
        {
            base.UpdateVisual();
            // Reapplies base64 text set before the template existed; empty text leaves whatever
            // the resource path already showed.
            UpdateBase64Image(Base64Image);
            Animate();
        }

        protected virtual void UpdateBase64Image(string base64)
        {
            if (!string.IsNullOrWhiteSpace(base64))
            {
                _base64Active = true;
                BaseControl.Source = CreateBitmapFromBase64(base64);
            }
        }

        protected override void UpdateSource(string source)
        {
            // The flag is captured and cleared before anything else, because setting Base64Image
            // to null below re-enters OnBase64ImageChanged.
            var wasBase64Active = _base64Active;
            _base64Active = false;

            if (wasBase64Active)
            {
                // Explicit Source was set → clear Base64Image so Source takes priority.
                // (OnBase64ImageChanged receives null and clears BaseControl.Source.)
                Base64Image = null;
            }

            // Runs after Base64Image is cleared so the base-class resource handling sees the new
            // Source with no base64 picture pending.
            base.UpdateSource(source);

            // Re-apply resource only when transitioning from base64 to URL mode.
            if (wasBase64Active && ResourceID != null)
            {
                var rs = RuntimePage.Current.ViewerEngine.ResourceManager.GetResourceByID(ResourceID);
                if (rs != null) UpdateResourceOverrideAsync(rs);
            }
        }

        /// <summary>
        /// Updates the clipping rectangle to the size of the actual control.
        /// </summary>
        private void BaseControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The clip follows the rendered size of the image, so rounded corners stay at the
            // image edges after resizing.
            rectanlge.Rect = new Rect(0, 0, BaseControl.ActualWidth, BaseControl.ActualHeight);
        }

        /// <summary>
        /// Call to initialize the actual control.
        /// </summary>
        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();
            // The template must contain a RectangleGeometry named "Rectangle"; if it does not, the
            // next lines fail with a null reference.
            rectanlge = GetTemplateChild("Rectangle") as System.Windows.Media.RectangleGeometry;
            BaseControl.SizeChanged += BaseControl_SizeChanged;
            BaseControl.Opacity = (double)ImageOpacity / 100;
            // The radius is truncated to a whole number here, while OnCornerRadiusChanged assigns
            // it without truncation.
            rectanlge.RadiusX = (int)CornerRadius.BottomLeft;
            rectanlge.RadiusY = (int)CornerRadius.BottomLeft;
            BaseControl.Stretch = ImageStretch ? Stretch.Fill : Stretch.Uniform;
        }

        /// <summary>
        /// Updates the resource options overridden by each control which derives from <see cref="ObdenixResourceControl{T}"/>.
        /// </summary>
        protected override ResourceCallbackOptions GetResourceCallbackOptions(string resourceID)
        {
            var callbackOptions = base.GetResourceCallbackOptions(resourceID);
            return callbackOptions;
        }

        /// <summary>
        /// Updates the resource async indicated by the given rendering engine.
        /// </summary>
        /// <param name="resource">The resource to update</param>
        protected override async Task UpdateResourceOverrideAsync(Resource resource)
        {
            // A non-empty Base64Image wins over a stored resource, so a resource that finishes
            // loading late cannot replace the base64 picture.
            if (!string.IsNullOrWhiteSpace(Base64Image)) return;

            // The stream goes through XamlAnimatedGif so animated GIF resources play; plain
            // pictures are shown as well.
            AnimationBehavior.SetSourceStream(BaseControl, await resource.GetStreamAsync());
        }

        /// <inheritdoc />
        protected override void SignalOverride()
        {
            Animate();
        }
        #endregion

        /// <inheritdoc />
        protected virtual void Animate()
        {
            if (TemplateApplied)
            {
                if (ScreenActivationAnimationType != ActivationAnimationType.None)
                {
                    var animationType = ScreenActivationAnimationType;
                    // PopIn is downgraded to a fade-in with a warning rather than skipped, so the
                    // image still appears animated.
                    if (animationType == ActivationAnimationType.PopIn)
                    {
                        animationType = ActivationAnimationType.FadeIn;
                        Log.Warning("Image animation type PopIn is currently not supported for this runtime type.");
                    }

                    if (animationType == ActivationAnimationType.FadeIn)
                    {
                        // FillBehavior.Stop lets opacity return to its own value after the fade,
                        // so ImageOpacity still applies once the animation ends.
                        AnimationHelper.FadeIn(BaseControl, ScreenActivationAnimationTime, 0, FillBehavior.Stop, null);
                    }
                    else
                    {
                        Log.Warning("Image animation type not supported.");
                    }
                }

                if (ScreenDeactivationAnimationType != DeactivationAnimationType.None)
                {
                    // Screen duration comes from the runtime element behind the DataContext;
                    // without one it is zero, so the fade-out begins at once.
                    var duration = ((DataContext as Data)?.GetRuntimeElement()?.CurrentScreenDuration ?? TimeSpan.Zero).TotalMilliseconds;
                    // The fade-out is timed to end with the screen: a 10000 ms screen with a 1500
                    // ms fade starts at 8500 ms; a fade longer than the screen is clamped to start
                    // at 0.
                    var begin = Convert.ToInt32(duration) - ScreenDeactivationAnimationTime;
                    if (begin < 0)
                    {
                        begin = 0;
                    }

                    if (ScreenDeactivationAnimationType == DeactivationAnimationType.FadeOut)
                    {
                        AnimationHelper.FadeOut(BaseControl, ScreenDeactivationAnimationTime, begin, FillBehavior.Stop, null);
                    }
                    else
                    {
                        Log.Warning("Image animation type not supported.");
                    }
                }
            }
        }
        #endregion
    }
}
