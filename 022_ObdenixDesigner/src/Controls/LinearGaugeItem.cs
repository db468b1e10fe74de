/*
 * Designer item that hosts a LinearGauge for a LinearGaugeInfo model, adding layout, orientation
 * and a background-dependent bottom margin to the shared gauge handling.
 */
using Obdenix.Designer.DataModels;
using System;
using System.ComponentModel;
using System.Windows;

namespace Obdenix.Designer.Controls
{
    [DisplayName("Linear Gauge")]
    internal class LinearGaugeItem : GaugeItem<LinearGauge, LinearGaugeInfo>
    {
        public override bool UseDefaultActionOnDrag
        {
            get { return false; }
        }

        static LinearGaugeItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LinearGaugeItem), new FrameworkPropertyMetadata(typeof(LinearGaugeItem)));
        }

        public LinearGaugeItem()
            : this(new LinearGaugeInfo())
        {
        }

        public LinearGaugeItem(LinearGaugeInfo model)
            : base(model)
        {

        }

        protected override void UpdateVisual()
        {
            base.UpdateVisual();

            BaseControl.Layout = Model.Layout;
            BaseControl.Orientation = Model.Orientation;
            // ShowValue is applied here for both true and false, so false collapses the value
            // text.
            BaseControl.ShowValue = Model.ShowValue ? Visibility.Visible : Visibility.Collapsed;
        }

        protected override void UpdateVisualOnModelChanged(string propertyName)
        {
            base.UpdateVisualOnModelChanged(propertyName);

            if(propertyName == nameof(Model.Layout))
            {
                BaseControl.Layout = Model.Layout;
                // Measure is invalidated because switching layout or orientation changes which
                // grid is visible, and with it the desired size.
                InvalidateMeasure();
            }
            
            if(propertyName == nameof(Model.Orientation))
            {
                BaseControl.Orientation = Model.Orientation;
                InvalidateMeasure();
            }
        }

        protected override void UpdateBackground()
        {
            base.UpdateBackground();

            if (IsInitialized)
            {
                // A background gets a 20-pixel bottom margin unless it is null, empty or starts
                // with "#00" in any case (for example "#00FFFFFF", zero alpha). The check runs
                // only once IsInitialized is true.
                if (!string.IsNullOrEmpty(Model.Background) && !Model.Background.StartsWith("#00", StringComparison.InvariantCultureIgnoreCase))
                {
                    BaseControl.Margin = new Thickness(0, 0, 0, 20);
                }
                else
                {
                    BaseControl.Margin = new Thickness(0, 0, 0, 0);
                }
            }
        }

        public static ControlInfo CreateModel()
        {
            // Returns a fresh default model typed as ControlInfo.
            return new LinearGaugeInfo();
        }
    }
}
