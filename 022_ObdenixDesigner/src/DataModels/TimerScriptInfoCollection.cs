using Obdenix.Common;

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// Stores all timer definitions.
    /// </summary>
    public class TimerScriptInfoCollection : InfoObjectCollection<TimerScriptInfo>
    {
        /// <summary>
        /// Creates a new instance of the <see cref="TimerScriptInfoCollection"/> class.
        /// </summary>
        public TimerScriptInfoCollection()
        {
        }

        /// <summary>
        /// Gets the <see cref="TimerScriptInfo"/> with the specified name.
        /// </summary>
        /// <param name="name">The name of the timer to find.</param>
        /// <returns>The timer.</returns>
        public TimerScriptInfo this[string name] => this.GetByStringSelector(name, (t) => t.Name);

        /// <summary>
        /// Clones the overrided inherited properties.
        /// </summary>
        protected override object CloneOverride()
        {
            var clone = new TimerScriptInfoCollection();
            foreach (var item in this)
            {
                // Each timer is deep-cloned so edits to the copy leave the source timers alone.
                clone.Add((TimerScriptInfo)item.Clone());
            }
            return clone;
        }

        /// <summary>
        /// Creates and writes the Xml element of the current timer collection.
        /// </summary>
        /// <param name="writer">The <see cref="System.Xml.XmlTextWriter"/> to write to.</param>
        public void ToXml(System.Xml.XmlTextWriter writer)
        {
            // Save timers - if there are timers
            if (this.Count > 0)
            {
                // No Timers element is written for an empty collection, so readers must treat a
                // missing element as no timers.
                writer.WriteStartElement("Timers");

                foreach (TimerScriptInfo timer in this)
                {
                    timer.ToXml(writer);
                }

                writer.WriteEndElement(); // Timers
            }
        }
    }
}
