namespace Obdenix.Designer.Scripting.Descriptors
{
    using DataModels;
    using MoonSharp.Interpreter;
    using MoonSharp.Interpreter.Interop;

    /// <summary>
    /// This class provides the LUA descriptor for a <see cref="ObdenixHUBListElementInfo"/>
    /// </summary>
    internal class ObdenixHUBListElementDescriptor : ListElementBaseDescriptor<ObdenixHUBListElementInfo, ObdenixHUBListElementUserData>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ObdenixHUBListElementDescriptor"/> class.
        /// </summary>
        /// <param name="name">The object name.</param>
        public ObdenixHUBListElementDescriptor(string name)
            : base(name)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ObdenixHUBListElementDescriptor"/> class.
        /// </summary>
        /// <param name="name">The object name.</param>
        /// <param name="isReadOnly">Indicates whether the <see cref="ObdenixHUBListElementDescriptor"/> is used in readonly mode. If yes no changes are valid.</param>
        public ObdenixHUBListElementDescriptor(string name, bool isReadOnly)
            : base(name, isReadOnly)
        {
        }
    }

    /// <summary>
    /// This class provides the userdata for a <see cref="ObdenixHUBListElementDescriptor"/>.
    /// </summary>
    internal class ObdenixHUBListElementUserData : ListElementBaseUserData<ObdenixHUBListElementInfo>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ObdenixHUBListElementUserData"/> class.
        /// </summary>
        /// <param name="value">The actual object information.</param>
        public ObdenixHUBListElementUserData(ObdenixHUBListElementInfo value)
            : base(value)
        {
        }

        /// <summary>
        /// Appends the specified at the end of the list.
        /// </summary>
        /// <param name="data">The entry value.</param>
        /// <exception cref="System.ArgumentException">Thrown if data is not a table.</exception>
        [MoonSharpVisible(true)]
        public void Append(object data)
        {
            // Only the argument type is checked; an empty table passes.
            if (!(data is Table table))
            {
                throw new System.ArgumentException("Argument must be of type table.");
            }
        }

        /// <summary>
        /// Inserts the specified in the list at the specified zero based index.
        /// </summary>
        /// <param name="index">The index value; zero based positioning.</param>
        /// <param name="data">The entry value.</param>
        /// <exception cref="System.ArgumentException">Thrown if data is not a table.</exception>
        [MoonSharpVisible(true)]
        public void Insert(ushort index, object data)
        {
            if (!(data is Table table))
            {
                throw new System.ArgumentException("Argument must be of type table.");
            }
        }

        /// <summary>
        /// Removes a list item with a given zero based index from the list of this data object.
        /// </summary>
        /// <param name="index">The index value to remove; zero based positioning.</param>
        [MoonSharpVisible(true)]
        public void Remove(ushort index)
        {
        }

        /// <summary>
        /// Sets the value in the specified column with the given list index.
        /// </summary>
        /// <param name="index">The index value; zero based positioning.</param>
        /// <param name="data">The entry value.</param>
        /// <exception cref="System.ArgumentException">Thrown if data is not a table.</exception>
        [MoonSharpVisible(true)]
        public void Set(ushort index, object data)
        {
            // Unlike Append and Insert, a null argument passes here; only a non-table value is
            // rejected.
            if (data != null && !(data is Table))
            {
                throw new System.ArgumentException("Argument must be of type table.");
            }
        }
    }
}
