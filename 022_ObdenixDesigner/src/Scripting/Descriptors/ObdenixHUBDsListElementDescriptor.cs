namespace Obdenix.Designer.Scripting.Descriptors
{
    using DataModels;

    /// <summary>
    /// This class provides the LUA descriptor for a <see cref="ObdenixHUBDsListElementInfo"/>
    /// </summary>
    internal class ObdenixHUBDsListElementDescriptor : ListElementBaseDescriptor<ObdenixHUBDsListElementInfo, ObdenixHUBDsListElementUserData>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ObdenixHUBDsListElementDescriptor"/> class.
        /// </summary>
        /// <param name="name">The object name.</param>
        public ObdenixHUBDsListElementDescriptor(string name)
            : this(name, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ObdenixHUBDsListElementDescriptor"/> class.
        /// </summary>
        /// <param name="name">The object name.</param>
        /// <param name="isReadOnly">Indicates whether the <see cref="ObdenixHUBDsListElementDescriptor"/> is used in readonly mode. If yes no changes are valid.</param>
        public ObdenixHUBDsListElementDescriptor(string name, bool isReadOnly)
            : base(name, isReadOnly)
        {
        }
    }
}
