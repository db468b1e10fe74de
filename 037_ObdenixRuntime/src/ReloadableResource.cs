/*
 * Adds optional periodic reloading to a connection resource. Setup starts a timer when
 * ReloadInterval is positive, and Cleanup stops it. The interval is read from the XML attribute.
 */
using System.Threading;
using System.Xml.Linq;
using Obdenix.Common;

namespace Obdenix.Runtime
{
    public abstract class ReloadableResource : ConnectionResource
    {
        private Timer _timer;

        public ReloadableResource()
        {

        }

        public ReloadableResource(string source) : base(source)
        {

        }

        public ReloadableResource(string id, string source) : base(id, source)
        {

        }

        /// <summary>
        /// Interval in seconds; 0 turns reloading off.
        /// </summary>
        public uint ReloadInterval { get; set; }

        protected override void SetupOverride()
        {
            if (ReloadInterval > 0)
            {
                // The first tick comes one full interval after Setup, then it repeats at the same
                // interval.
                _timer = new Timer(OnTimerCalled, null, System.TimeSpan.FromSeconds(ReloadInterval), System.TimeSpan.FromSeconds(ReloadInterval));
            }

            // The base setup starts the initial load immediately, so the timer only covers later
            // reloads.
            base.SetupOverride();
        }

        protected override void CleanupOverride()
        {
            if (_timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }

            base.CleanupOverride();
        }

        private void OnTimerCalled(object state)
        {
            // Not awaited. LoadAsync waits at most 40 ms for the load lock, so a tick that
            // overlaps a running load may end without loading.
            LoadAsync();
        }

        public override void LoadDataFromXml(XElement element)
        {
            base.LoadDataFromXml(element);
            ReloadInterval = element.AttributeValueOrDefault("ReloadInterval", 0u);
        }
    }
}
