/*
 * Base for templated controls that show a shadow frame part named "Shadow" with a title, subtitle,
 * background and shadow depth. Title and Subtitle changes are cached in fields and forwarded to
 * the frame once the template is applied, and UpdateVisual pushes the cached values and registers
 * a Background change callback. A subtitle is forwarded only while the frame's title is non-empty.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Runtime.Controls
{
    public abstract class ShadowTemplateControl : Obdenix.Controls.TemplateControl
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), 
            typeof(ShadowTemplateControl), new PropertyMetadata(string.Empty, OnTitlePropertyChanged));

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        /// <summary>
        /// Last Title change, replayed by UpdateVisual. It stays null until Title first changes,
        /// because the default value raises no callback.
        /// </summary>
        private string title;

        private static void OnTitlePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ShadowTemplateControl)d).OnTitleChanged((string)e.OldValue, (string)e.NewValue);
        }

        protected virtual void OnTitleChanged(string? oldValue, string? newValue)
        {
            title = newValue;
            if (TemplateApplied)
            {
                ShadowFrame.Title = newValue;
                // An empty title clears the frame's subtitle, and a non-empty one brings back the
                // cached subtitle.
                ShadowFrame.Subtitle = newValue.IsNullOrEmpty() ? string.Empty : subtitle;
            }
        }


        public static readonly DependencyProperty SubtitleProperty = DependencyProperty.Register("Subtitle", typeof(string), 
            typeof(ShadowTemplateControl), new PropertyMetadata(string.Empty, OnSubtitlePropertyChanged));

        /// <summary>
        /// Returns the stored value even while the title is empty and the frame hides it.
        /// </summary>
        public string Subtitle
        {
            get => (string)GetValue(SubtitleProperty);
            set => SetValue(SubtitleProperty, value);
        }

        /// <summary>
        /// Last Subtitle change, kept while hidden so a later title can show it.
        /// </summary>
        private string subtitle;

        private static void OnSubtitlePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ShadowTemplateControl)d).OnSubtitleChanged((string)e.OldValue, (string)e.NewValue);
        }

        protected virtual void OnSubtitleChanged(string oldValue, string newValue)
        {
            subtitle = newValue;
            if (TemplateApplied)
            {
                // The check uses the frame's current title, not the Title property.
                ShadowFrame.Subtitle = ShadowFrame.Title.IsNullOrEmpty() ? string.Empty : newValue;
            }
        }

        public static readonly DependencyProperty ShadowDepthProperty = DependencyProperty.Register("ShadowDepth", typeof(int), 
            typeof(ShadowTemplateControl), new PropertyMetadata(0, OnShadowDepthPropertyChanged));

        public int ShadowDepth
        {
            get => (int)GetValue(ShadowDepthProperty);
            set => SetValue(ShadowDepthProperty, value);
        }

        private static void OnShadowDepthPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ShadowTemplateControl)d).OnShadowDepthChanged((int)e.OldValue, (int)e.NewValue);
        }

        protected virtual void OnShadowDepthChanged(int oldValue, int newValue)
        {
            if (TemplateApplied)
            {
                ShadowFrame.ShadowDepth = ShadowDepth;
            }
        }

        private ObdenixShadowFrame? ShadowFrame { get; set; }

        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();
            // Null when the template has no element named "Shadow" of this type.
            ShadowFrame = GetTemplateChild("Shadow") as ObdenixShadowFrame;
        }

        /// <summary>
        /// Pushes the cached title and subtitle, background, width and shadow depth to the frame
        /// after the base visual update.
        /// </summary>
        protected override void UpdateVisual()
        {
            base.UpdateVisual();
            ShadowFrame.Title = title;
            ShadowFrame.Subtitle = subtitle;
            ShadowFrame.Background = Background;
            ShadowFrame.Width = Width;
            ShadowFrame.ShadowDepth = ShadowDepth;

            // From here on, Background changes are mirrored to the frame.
            this.RegisterPropertyChangedCallback(Control.BackgroundProperty, OnBackgroundPropertyChanged);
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
