/*
 * Configures the linear variant of the gauge with a wide, short default size, bar colors, width
 * and corner radius from the theme's LinearGauge settings, and the value header on top.
 */
namespace Obdenix.Designer.DataModels;

using System.Diagnostics;

using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Scripting.Mocks;
using Obdenix.Designer.UI.DesignerTemplates;
using Obdenix.Designer.Views;

using Obdenix.Localization;

[DebuggerDisplay("LinearGauge")]
[LocalizedDisplayName("_General_LinearGauge")]
[DisplayIcon("pb_control_linear_gauge")]
[PbControlEditor(typeof(SfLinearGaugeInfoEditor), typeof(MultipleSfLinearGaugeInfoEditor))]
[AssociatedMock(typeof(SfLinearGaugeMock))]
[AssociatedVisual(typeof(SfLinearGaugeItem))]
#pragma warning disable CS0436 // Disable compiler warning, when this dialog is also used by another control.
[AssociatedDialog(typeof(ControlPropertiesDialog))]
#pragma warning restore CS0436 // Enable compiler warning
internal class SfLinearGaugeInfo : SfGaugeInfo
{
    public SfLinearGaugeInfo()
    {
        Height = 90;
        Width = 450;

        // Runs after the SfGaugeInfo constructor, so these values replace its defaults; the
        // theme's width still goes through the base setter's range check.
        BarWidth = PackageThemeService.LinearGauge.BarWidth;
        Background = PackageThemeService.LinearGauge.BackgroundColor;
        EmptyBarBrush = PackageThemeService.LinearGauge.EmptyBarColor;
        FilledBarBrush = PackageThemeService.LinearGauge.FilledBarColor;
        // Copied again because the base constructor copied its own empty-bar default, not the
        // theme color.
        BarBorderBrush = EmptyBarBrush;
        BarBorderCornerRadius = PackageThemeService.LinearGauge.Radius;
        ShowValue = true;
        HeaderAlignment = SfGaugeHeaderAlignment.Top;

        // Called again because the base call came before the theme values were set.
        SetUnchanged();
    }

    /// <summary>
    /// Returns a new default instance of this type; the property values are copied by
    /// CloneProperties, not here.
    /// </summary>
    protected override object CloneOverride() => new SfLinearGaugeInfo();
}
