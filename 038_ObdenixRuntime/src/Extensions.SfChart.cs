/*
 * Makes an SfChart recalculate its area by calling its UpdateArea method through reflection,
 * inside TryRun, with true as the argument. A null chart is ignored.
 */
using Obdenix.Runtime.Controls;
using Syncfusion.UI.Xaml.Charts;
using System.Reflection;
using System.Windows.Controls;

namespace Obdenix.Runtime
{
    static class SfChartExtensions
    {
        public static void UpdateArea(this Syncfusion.UI.Xaml.Charts.SfChart value)
        {
            UpdateArea(value, false);
        }

        public static void UpdateArea(this Syncfusion.UI.Xaml.Charts.SfChart value, bool forceUpdate)
        {
            var sfChart = value;
            if (sfChart == null) return;

            sfChart.TryRun(() =>
            {
                // GetDeclaredMethod looks only at methods declared on SfChart itself, and the
                // null-conditional call does nothing when no such method is found.
                typeof(SfChart).GetTypeInfo().GetDeclaredMethod("UpdateArea")?.Invoke(value, new object[] { true });
                return;
            });
        }
    }
}
