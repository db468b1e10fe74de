/*
 * Base for chart points; reads X from values[0], and subclasses read the later entries.
 */
namespace Obdenix.Designer.Controls.Runtime;

internal abstract class ChartSeriesDataPoint
{
    public object XValue { get; set; }

    public virtual void SetValues(object[] values)
    {
        this.XValue = values[0];
    }
}
