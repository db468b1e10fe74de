/*
 * Base for content controls whose template wraps them in a shadow frame part named "Shadow" that
 * shows a title, a subtitle, the background and a shadow depth. Title and Subtitle are kept in
 * dependency properties and also copied into private fields, so UpdateVisual can push them to the
 * frame once it exists. A subtitle is only shown while the title is non-empty. Padding values are
 * held in four fields and applied to the frame as one Thickness, both at template initialisation
 * and on each later set. A Background change callback is registered in UpdateVisual and removed on
 * Unloaded.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Runtime.Controls
{
    public abstract class ShadowTemplateContentControl : Obdenix.Controls.TemplateContentControl
    {

        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(ShadowTemplateContentControl), 
            new PropertyMetadata(string.Empty, OnTitlePropertyChanged));

        /// <summary>
        /// Copy of the last Title change that UpdateVisual pushes to the frame. It stays null until
        /// Title first changes, because a property's default value does not raise the change
        /// callback.
        /// </summary>
        private string _title;

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        private static void OnTitlePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ShadowTemplateContentControl)d).OnTitleChanged((string)e.OldValue, (string)e.NewValue);
        }

        protected virtual void OnTitleChanged(string? oldValue, string? newValue)
        {
            _title = newValue;
            if (TemplateApplied)
            {
                ShadowFrame.Title = newValue;
                // Clearing the title also clears the frame's subtitle. Setting a non-empty title
                // brings back the last stored subtitle. For example, Subtitle "x" is hidden while
                // Title is "" and shown again once Title is "A".
                ShadowFrame.Subtitle = newValue.IsNullOrEmpty() ? string.Empty : _subtitle;
            }
        }


        public static readonly DependencyProperty SubtitleProperty = DependencyProperty.Register("Subtitle", typeof(string), typeof(ShadowTemplateContentControl), 
            new PropertyMetadata(string.Empty, OnSubtitlePropertyChanged));

        /// <summary>
        /// Last Subtitle change, kept even while it is hidden, so a later non-empty title can show
        /// it again.
        /// </summary>
        private string _subtitle;

        public string Subtitle
        {
            // Reads as empty whenever Title is empty or not a string, matching what the frame
            // displays, even though the stored subtitle is kept.
            get => GetValue(TitleProperty) is not string title || title.Length == 0 ? string.Empty : (string)GetValue(SubtitleProperty);
            set => SetValue(SubtitleProperty, value);
        }

        private static void OnSubtitlePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ShadowTemplateContentControl)d).OnSubtitleChanged((string)e.OldValue, (string)e.NewValue);
        }

        protected virtual void OnSubtitleChanged(string oldValue, string newValue)
        {
            _subtitle = newValue;
            if (TemplateApplied)
            {
                // Checks the frame's current title, not the Title property, to decide whether the
                // subtitle may show.
                ShadowFrame.Subtitle = ShadowFrame.Title.IsNullOrEmpty() ? string.Empty : newValue;
            }
        }

        public static readonly DependencyProperty ShadowDepthProperty = DependencyProperty.Register("ShadowDepth", typeof(int), typeof(ShadowTemplateContentControl), 
            new PropertyMetadata(0, OnShadowDepthPropertyChanged));

        public int ShadowDepth
        {
            get => (int)GetValue(ShadowDepthProperty);
            set => SetValue(ShadowDepthProperty, value);
        }

        private static void OnShadowDepthPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ShadowTemplateContentControl)d).OnShadowDepthChanged((int)e.OldValue, (int)e.NewValue);
        }

        /// <summary>
        /// Reads the property rather than newValue. Inside the callback both hold the same number.
        /// </summary>
        protected virtual void OnShadowDepthChanged(int oldValue, int newValue)
        {
            if (TemplateApplied)
            {
                ShadowFrame.ShadowDepth = ShadowDepth;
            }
        }

        private ObdenixShadowFrame? ShadowFrame { get; set; }

        /// <summary>
        /// Left and Top position the control through Margin and reset its right and bottom margins
        /// to 0. For example, Margin (5,5,5,5) with Left = 10 becomes (10,5,0,0).
        /// </summary>
        public double Left
        {
            get => Margin.Left;
            set => Margin = new Thickness(value, Margin.Top, 0, 0);
        }

        public double Top
        {
            get => Margin.Top;
            set => Margin = new Thickness(Margin.Left, value, 0, 0);
        }

        /// <summary>
        /// Padding values are kept here so that values set before the template exists still reach
        /// the frame in InitializeTemplate.
        /// </summary>
        private double _baseControlTop;
        private double _baseControlBottom;
        private double _baseControlRight;
        private double _baseControlLeft;

        public double PaddingTop
        {
            // Reads the frame directly, unlike the setter, which also works before the frame
            // exists.
            get => ShadowFrame.Padding.Top;
            set
            {
                _baseControlTop = value;
                if (ShadowFrame != null)
                {
                    // The whole Thickness is rebuilt from all four stored sides, so setting one
                    // side keeps the other three.
                    ShadowFrame.Padding = new Thickness(
                        left: _baseControlLeft,
                        top: _baseControlTop,
                        right: _baseControlRight,
                        bottom: _baseControlBottom);
                }
            }
        }

        public double PaddingRight
        {
            get => ShadowFrame.Padding.Right;
            set
            {
                _baseControlRight = value;
                if (ShadowFrame != null)
                {
                    ShadowFrame.Padding = new Thickness(
                        left: _baseControlLeft,
                        top: _baseControlTop,
                        right: _baseControlRight,
                        bottom: _baseControlBottom);
                }
            }
        }

        public double PaddingBottom
        {
            get => ShadowFrame.Padding.Bottom;
            set
            {
                _baseControlBottom = value;
                if (ShadowFrame != null)
                {
                    ShadowFrame.Padding = new Thickness(
                        left: _baseControlLeft,
                        top: _baseControlTop,
                        right: _baseControlRight,
                        bottom: _baseControlBottom);
                }
            }
        }

        public double PaddingLeft
        {
            get => ShadowFrame.Padding.Left;
            set
            {
                _baseControlLeft = value;
                if (ShadowFrame != null)
                {
                    ShadowFrame.Padding = new Thickness(
                        left: _baseControlLeft,
                        top: _baseControlTop,
                        right: _baseControlRight,
                        bottom: _baseControlBottom);
                }
            }
        }

        public ShadowTemplateContentControl()
        {
            // Unloaded is where the Background callback registered in UpdateVisual is removed
            // again.
            Unloaded += OnUnloaded;
        }

        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();
            ShadowFrame = GetTemplateChild("Shadow") as ObdenixShadowFrame;

            // Applies any padding set before the template was applied.
            if (ShadowFrame != null)
            {
                ShadowFrame.Padding = new Thickness(
                    left: _baseControlLeft,
                    top: _baseControlTop,
                    right: _baseControlRight,
                    bottom: _baseControlBottom);
            }
        }

        protected override void UpdateVisual()
        {
            base.UpdateVisual();
            // Pushes the cached title and subtitle as they are here. The title-dependent hiding
            // applies only in the change handlers.
            ShadowFrame.Title = _title;
            ShadowFrame.Subtitle = _subtitle;
            ShadowFrame.Background = Background;
            ShadowFrame.Width = Width;
            ShadowFrame.ShadowDepth = ShadowDepth;

            // Background changes after this point are mirrored to the frame by
            // OnBackgroundPropertyChanged.
            this.RegisterPropertyChangedCallback(Control.BackgroundProperty, OnBackgroundPropertyChanged);
        }

        protected virtual void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Removes the Background callback registered in UpdateVisual.
            this.UnregisterPropertyChangedCallback(Control.BackgroundProperty, OnBackgroundPropertyChanged);
        }

        private void OnBackgroundPropertyChanged(object sender, EventArgs e)
        {
            if (TemplateApplied)
            {
                ShadowFrame.Background = Background;
            }
        }
    }
}
