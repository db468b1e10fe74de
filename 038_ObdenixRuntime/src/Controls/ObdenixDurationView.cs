/*
 * Shows a TimeSpan in a templated text label. The template's element named "ValueLabel" is looked
 * up once the template is initialized, and its text is written only when the screen view signals
 * activation.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Controls;

namespace Obdenix.Runtime.Controls
{
    public class ObdenixDurationView : TemplateControl, IScreenViewActivationSupport
    {
        #region Dependency properties

        public static readonly DependencyProperty DurationProperty = DependencyProperty.Register(nameof(Duration), typeof(TimeSpan), typeof(ObdenixDurationView), new PropertyMetadata(TimeSpan.Zero));

        public TimeSpan Duration
        {
            get => (TimeSpan)GetValue(DurationProperty);
            set => SetValue(DurationProperty, value);
        }

        #endregion

        #region Elements from the control template

        protected TextBlock ValueLabel { get; set; }

        #endregion

        #region Lifecycle

        public ObdenixDurationView()
        {
            DefaultStyleKey = typeof(ObdenixDurationView);
        }

        #endregion

        #region Initialize template

        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();

            ValueLabel = GetTemplateChild("ValueLabel") as TextBlock;
        }

        #endregion

        #region IScreenViewActivationSupport

        /// <summary>
        /// The text is written only on this signal, so a later change to Duration stays unseen
        /// until the next Signal. TimeSpan.ToString gives the constant format, e.g. 90 minutes
        /// becomes "01:30:00". A template without a TextBlock named ValueLabel leaves ValueLabel
        /// null, and the step is skipped.
        /// </summary>
        void IScreenViewActivationSupport.Signal()
        {
            if (ValueLabel is object)
            {
                ValueLabel.Text = Duration.ToString();
            }
        }

        void IScreenViewActivationSupport.SignalEnd()
        {
        }

        #endregion
    }
}
