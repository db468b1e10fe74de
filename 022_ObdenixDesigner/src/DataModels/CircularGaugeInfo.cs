/*
 * Describes a circular gauge control for the designer. Attributes link it to its localized name,
 * icon, the properties dialog and the CircularGaugeItem visual. CloneOverride makes a clone keep
 * this subclass.
 */
using System.ComponentModel;
using System.Diagnostics;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Views;
using Obdenix.Localization;

namespace Obdenix.Designer.DataModels
{

    [LocalizedDisplayName("_General_CircularGauge")]
    [DebuggerDisplay("CircularGauge")]
    [DisplayIcon("pb_control_circular_gauge")]
    [AssociatedDialog(typeof(ControlPropertiesDialog))]
    [AssociatedVisual(typeof(CircularGaugeItem))]
    class CircularGaugeInfo : GaugeInfo
    {
        protected override object CloneOverride()
        {
            return new CircularGaugeInfo();
        }
    }
}
