using System;
using System.Xml.Linq;

namespace Obdenix.Runtime
{
    /// <summary>
    /// Represents the base of a flow trigger
    /// </summary>
    public abstract class FlowTrigger
    {
        /// <summary>
        /// Gets the flow ID.
        /// </summary>
        /// <value>
        /// The flow ID.
        /// </value>
        public System.Guid FlowID { get; private set; }

        /// <summary>
        /// Creates a new <see cref="FlowTrigger" /> from the XML element.
        /// </summary>
        /// <typeparam name="T">Concrete <see cref="FlowTrigger" /> type.</typeparam>
        /// <param name="instance">The instance.</param>
        /// <param name="element">The <see cref="XElement"/>.</param>
        /// <param name="name">The expected name of the element or null.</param>
        /// <returns>Returns the created instance.</returns>
        public static T FromXml<T>(T instance, XElement element, string name) where T : FlowTrigger
        {
            if (instance == null || element == null)
            {
                return null;
            }

            // "ListFlowTrigger" becomes "List", matching the names in FlowTriggerCollection. A
            // name that is only "FlowTrigger" becomes empty and skips the element check.
            name = (name ?? string.Empty).Trim().Replace("FlowTrigger", string.Empty);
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
                // FlowID stays Guid.Empty until Setup runs, and StartFlow ignores Guid.Empty. It
                // is assigned before SetupCore, so it is kept even when SetupCore throws; those
                // exceptions are swallowed.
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
