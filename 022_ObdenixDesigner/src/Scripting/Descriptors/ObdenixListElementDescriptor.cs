namespace Obdenix.Designer.Scripting.Descriptors
{
    using DataModels;
    using MoonSharp.Interpreter;
    using MoonSharp.Interpreter.Interop;

    /// <summary>
    /// This class provides the LUA descriptor for a <see cref="ObdenixListElementInfo"/>
    /// </summary>
    internal class ObdenixListElementDescriptor : ListElementBaseDescriptor<ObdenixListElementInfo, ObdenixListElementUserData>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ObdenixListElementDescriptor"/> class.
        /// </summary>
        /// <param name="name">The object name.</param>
        public ObdenixListElementDescriptor(string name)
            : base(name)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ObdenixListElementDescriptor"/> class.
        /// </summary>
        /// <param name="name">The object name.</param>
        /// <param name="isReadOnly">Indicates whether the <see cref="ObdenixListElementDescriptor"/> is used in readonly mode. If yes no changes are valid.</param>
        public ObdenixListElementDescriptor(string name, bool isReadOnly)
            : base(name, isReadOnly)
        {
        }
    }

    /// <summary>
    /// This class provides the userdata for a <see cref="ObdenixListElementDescriptor"/>.
    /// </summary>
    internal class ObdenixListElementUserData : ListElementBaseUserData<ObdenixListElementInfo>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ObdenixListElementUserData"/> class.
        /// </summary>
        /// <param name="value">The actual object information.</param>
        public ObdenixListElementUserData(ObdenixListElementInfo value)
            : base(value)
        {
        }

        /// <summary>
        /// Inserts the specified in the list at the specified zero based index.
        /// </summary>
        /// <param name="index">The index value; zero based positioning.</param>
        /// <param name="data">The entry value.</param>
        /// <exception cref="System.ArgumentException">Thrown if columns are not matching with data.</exception>
        /// <exception cref="System.ArgumentNullException">Thrown if Column NULL.</exception>
        [MoonSharpVisible(true)]
        public void Insert(ushort index, object data)
        {
            // The table's keys must match the list columns; the index is not range checked here.
            if (!(data is Table table))
            {
                throw new System.ArgumentException("Argument must be of type table.");
            }

            ValidateTableKeysAgainstColumns(table, this.Value.Columns, this.Value.Name);
        }
    }
}
