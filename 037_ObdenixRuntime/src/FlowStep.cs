using System;
using System.Xml.Linq;

namespace Obdenix.Runtime
{
    /// <summary>
    /// Represents a flow step
    /// </summary>
    public abstract class FlowStep
    {
        /// <summary>
        /// Gets the flow ID.
        /// </summary>
        /// <value>
        /// The flow ID.
        /// </value>
        public System.Guid FlowID { get; private set; }

        /// <summary>
        /// Creates a new <see cref="FlowStep" /> from the XML element.
        /// </summary>
        /// <typeparam name="T">Concrete <see cref="FlowStep" /> type.</typeparam>
        /// <param name="instance">The instance.</param>
        /// <param name="element">The <see cref="XElement" />.</param>
        /// <param name="name">The expected name of the element or null.</param>
        /// <returns>Returns the created instance.</returns>
        public static T FromXml<T>(T instance, XElement element, string name) where T : FlowStep
        {
            if (instance == null || element == null)
            {
                return null;
            }

            // Strips the type suffix so the expected element name matches the XML:
            // "LoadListFlowStep" becomes "LoadList". A name that is only "FlowStep" becomes empty
            // and skips the element check.
            name = (name ?? string.Empty).Trim().Replace("FlowStep", string.Empty);
            if (!name.IsNullOrEmpty())
            {
                element.ThrowIfNameAndTypeIsNotValid(name);
            }

            instance.LoadDataFromXml(element);

            return instance;
        }

        /// <summary>
        /// Does nothing here. Overrides call it first and then read their own attributes.
        /// </summary>
        protected virtual void LoadDataFromXml(XElement element)
        {
        }

        /// <summary>
        /// Setups this instance.
        /// </summary>
        public void Setup(System.Guid flowID)
        {
            try
            {
                // Assigned before SetupCore, so FlowID is set even when SetupCore throws. Any
                // exception from SetupCore is swallowed.
                FlowID = flowID;

                SetupCore();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Setups the core.
        /// </summary>
        protected virtual void SetupCore()
        {
        }

        /// <summary>
        /// Cleanups this instance.
        /// </summary>
        public void Cleanup()
        {
            try
            {
                // Exceptions from CleanupCore are swallowed, so Cleanup does not throw from it.
                CleanupCore();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Cleanups the core.
        /// </summary>
        protected virtual void CleanupCore()
        {
        }
    }
}
