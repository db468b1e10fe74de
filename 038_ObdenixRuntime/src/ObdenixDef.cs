using Obdenix.Common;
using Obdenix.Common.Logging;

using System;
using System.Xml.Linq;

namespace Obdenix.Runtime
{
    /// <summary>
    /// Defines the data of a obdenix page.
    /// </summary>
    internal class ObdenixDef
    {
        /// <summary>
        /// Gets or sets hub data.
        /// </summary>
        public ObdenixHubInfo ObdenixHubInfo { get; set; }

        /// <summary>
        /// Collection of data sources.
        /// </summary>
        public Data Data { get; set; } = new Data();

        /// <summary>
        /// Stays null unless the definition contains a Browser element.
        /// </summary>
        public BrowserData Browser { get; set; }

        private ConnectionManager.ConnectionCollection _connectionCollection;

        /// <summary>
        /// Gets or sets a value indicating whether the SSL and HTTPS connections are allowed independent of valid certificates.
        /// </summary>
        public bool AllowAllCertificates { get; set; } = false;

        /// <summary>
        /// Gets or sets a value indicating whether the platform restriction is removed.
        /// </summary>
        public bool AllowCrossPlatformUsage { get; set; } = false;

        public FunctionScriptCollection FunctionScriptCollection { get; set; } = null;

        /// <summary>
        /// A plain wrapper over the backing field; it is not filled by FromXml.
        /// </summary>
        public ConnectionManager.ConnectionCollection ConnectionCollection 
        {
            get
            {
                return this._connectionCollection;
            }
            set
            {
                this._connectionCollection = value;
            }
        }

        /// <summary>
        /// Collection of flows.
        /// </summary>
        public FlowCollection Flows { get; set; } = new FlowCollection();

        public ScreenCollection Screens { get; set; } = new ScreenCollection();

        /// <summary>
        /// Gets or sets properties for the obdenix.
        /// </summary>
        public PropertyCollection Properties { get; set; } = new PropertyCollection();

        /// <summary>
        /// Gets or sets single events are global ones.
        /// </summary>
        public EventCollection Events { get; set; } = new EventCollection();

        /// <summary>
        /// Gets or sets timers which can be used to execute flows.
        /// </summary>
        public TimerCollection Timers { get; set; } = new TimerCollection();


        /// <summary>
        /// Null or whitespace input throws before parsing.
        /// </summary>
        public static ObdenixDef FromXml(string xml)
        {
            return ObdenixDef.FromXml(XElement.Parse(xml.GetOrThrowIfNullOrWhiteSpace("xml")));
        }

        /// <summary>
        /// Element names are compared ordinally, so the case must match exactly; unknown elements
        /// are skipped.
        /// </summary>
        public static ObdenixDef FromXml(XElement element)
        {
            element.ThrowIfNameAndTypeIsNotValid("Obdenix");

            var obdenix = new ObdenixDef();

            foreach (var subelement in element.Elements())
            {
                if (subelement.Name.LocalName.Equals("Resources", StringComparison.Ordinal))
                {
                    // Resources are loaded into static state and are not stored on this
                    // definition.
                    Resources.FromXml(subelement);
                }
                else if (subelement.Name.LocalName.Equals("Data", StringComparison.Ordinal))
                {
                    obdenix.Data = Data.FromXml(subelement);
                }
                else if (subelement.Name.LocalName.Equals("Flows", StringComparison.Ordinal))
                {
                    obdenix.Flows = FlowCollection.FromXml(subelement);
                }
                else if (subelement.Name.LocalName.Equals("Screen", StringComparison.Ordinal))
                {
                    // Single Screen elements are appended, but a later Screens element replaces
                    // the whole collection, including screens added before it.
                    obdenix.Screens.Add(Screen.FromXml(subelement));
                }
                else if (subelement.Name.LocalName.Equals("Screens", StringComparison.Ordinal))
                {
                    obdenix.Screens = ScreenCollection.FromXml(subelement);
                }
                else if (subelement.Name.LocalName.Equals("Properties", StringComparison.Ordinal))
                {
                    obdenix.Properties = PropertyCollection.FromXml(subelement);
                }
                else if (subelement.Name.LocalName.Equals("Events", StringComparison.Ordinal))
                {
                    obdenix.Events = EventCollection.FromXml(subelement);
                }
                else if (subelement.Name.LocalName.Equals("Timers", StringComparison.Ordinal))
                {
                    obdenix.Timers = TimerCollection.FromXml(subelement);
                }
                else if (subelement.Name.LocalName.Equals("Browser", StringComparison.Ordinal))
                {
                    obdenix.Browser = BrowserData.FromXml(subelement);
                }
                else if (subelement.Name.LocalName.Equals("ObdenixHubInfo", StringComparison.Ordinal))
                {
                    obdenix.ObdenixHubInfo = ObdenixHubInfo.FromXml(subelement);
                }
            }

            return obdenix;
        }
    }
}
