/*
 * Starts its flow on a fixed timer whose Delay and Interval are read from XML in seconds and
 * converted to milliseconds. SetupCore arms a System.Threading.Timer, each tick asks the current
 * FlowManager to start FlowID with this trigger and the reason "timer", and CleanupCore disposes
 * the timer.
 */
using System.Threading;
using System.Xml.Linq;

namespace Obdenix.Runtime;

public class PeriodicFlowTrigger : FlowTrigger
{
    private Timer _timer;

    public int Delay { get; set; }

    public int Interval { get; set; }

    public new static PeriodicFlowTrigger FromXml(XElement element) => FromXml<PeriodicFlowTrigger>(new PeriodicFlowTrigger(), element, nameof(PeriodicFlowTrigger));

    protected override void LoadDataFromXml(XElement element)
    {
        base.LoadDataFromXml(element);
        Delay = element.AttributeValueOrDefault(nameof(Delay), 0);
        Interval = element.AttributeValueOrDefault(nameof(Interval), 10);
        // A negative delay becomes 0 and an interval below 1 falls back to 10, so the timer gets a
        // non-negative due time and a positive period.
        if (Delay < 0)
        {
            Delay = 0;
        }
        if (Interval < 1)
        {
            Interval = 10;
        }
    }
    protected override void SetupCore()
    {
        base.SetupCore();
        _timer = new Timer(OnPeriodicTimerCalled, null, Delay * 1000, Interval * 1000);
    }

    protected override void CleanupCore()
    {
        base.CleanupCore();
        if (_timer != null)
        {
            _timer.Dispose();
            // Clearing the field makes a second cleanup call a no-op.
            _timer = null;
        }
    }

    private void OnPeriodicTimerCalled(object state) => FlowManager.Current.StartFlow(FlowID, this, "timer");
}
