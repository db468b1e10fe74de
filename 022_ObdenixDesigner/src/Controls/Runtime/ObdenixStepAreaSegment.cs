using System.Windows;

using Obdenix.Designer.Helpers;

using Syncfusion.UI.Xaml.Charts;

namespace Obdenix.Designer.Controls.Runtime
{
    /// <summary>
    /// Represents a customized implementation of the <see cref="StepAreaSegment"/> class for use in the SfChart.
    /// This class is specifically used in <see cref="ObdenixSfStepAreaChart"/>.
    /// </summary>
    public class ObdenixStepAreaSegment : StepAreaSegment, IObdenixGradientHandling
    {
        /// <summary>
        /// Identifies the <see cref="IsGradient"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsGradientProperty =
            DependencyProperty.Register(
                nameof(IsGradient), 
                typeof(bool),
                typeof(ObdenixStepAreaSegment), 
                new PropertyMetadata(false, OnIsGradientPropertyChanged));

        /// <summary>
        /// Determines if the fill is a gradient.
        /// </summary>
        public bool IsGradient
        {
            get => (bool)GetValue(IsGradientProperty);
            set => SetValue(IsGradientProperty, value);
        }

        /// <summary>
        /// When the value of <see cref="IsGradient"/> changes an update is triggered so the gradient can be applied.
        /// </summary>
        /// <param name="d">The current dependency object.</param>
        /// <param name="e">An object which describes the information how to update the property.</param>
        private static void OnIsGradientPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ObdenixStepAreaSegment)d).OnIsGradientChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        /// <summary>
        /// Triggers the update of the fill for <see cref="IsGradient"/>.
        /// </summary>
        /// <param name="oldValue">The old value of the property.</param>
        /// <param name="newValue">The new value of the property.</param>
        protected virtual void OnIsGradientChanged(bool oldValue, bool newValue)
        {
            // Only raises the notification; the gradient is applied on the next Update.
            OnPropertyChanged(nameof(IsGradient));
        }

        /// <summary>
        /// The gradient will be created before the visual elements are updated.
        /// </summary>
        /// <param name="transformer">A <see cref="IChartTransformer"/> to convert the <see cref="ObdenixStepAreaSegment.YData"/> and <see cref="ObdenixStepAreaSegment.XData"/> to pixel point.</param>
        public override void Update(IChartTransformer? transformer)
        {
            // The gradient is built from the current Interior before the base update, so the base
            // draws with the gradient brush.
            if (IsGradient)
            {
                // Each update derives the new brush from whatever Interior is set at that moment;
                // false is always the argument passed here.
                Interior = SfChartHelper.CreateLinearGradientBrushFrom(Interior, false);
            }

            // Runs in both cases, so the geometry always refreshes from the transformer.
            base.Update(transformer);
        }
    }
}
