namespace Obdenix.Designer.Scripting.Descriptors
{
    using MoonSharp.Interpreter;
    using MoonSharp.Interpreter.Interop;
    using DataModels;

    /// <summary>
    /// This class provides the LUA descriptor for a <see cref="MicrosoftToDoListElementInfo"/>
    /// </summary>
    internal class MicrosoftToDoListElementDescriptor : ListElementBaseDescriptor<MicrosoftToDoListElementInfo, MicrosoftToDoListElementUserData>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MicrosoftToDoListElementDescriptor"/> class.
        /// </summary>
        /// <param name="name">The object name.</param>
        public MicrosoftToDoListElementDescriptor(string name)
            : this(name, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MicrosoftToDoListElementDescriptor"/> class.
        /// </summary>
        /// <param name="name">The object name.</param>
        /// <param name="isReadOnly">Indicates whether the <see cref="MicrosoftToDoListElementDescriptor"/> is used in readonly mode. If yes no changes are valid.</param>
        public MicrosoftToDoListElementDescriptor(string name, bool isReadOnly)
            : base(name, isReadOnly)
        {
        }
    }

    /// <summary>
    /// This class provides the userdata for a <see cref="MicrosoftToDoListElementDescriptor"/>.
    /// </summary>
    internal class MicrosoftToDoListElementUserData : ReloadableListElementUserData<MicrosoftToDoListElementInfo>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MicrosoftToDoListElementUserData"/> class.
        /// </summary>
        /// <param name="value">The actual object information.</param>
        public MicrosoftToDoListElementUserData(MicrosoftToDoListElementInfo value)
            : base(value)
        {
        }

        /// <summary>
        /// Creates the task with the provided details.
        /// </summary>
        /// <param name="title">The task title.</param>
        /// <param name="content">The task content.</param>
        /// <param name="importance">The task importance.</param>
        /// <param name="dueDate">The task due date as UNIX timestamp.</param>
        /// <exception cref="ScriptRuntimeException">Thrown if invalid args are provided.</exception>
        [MoonSharpVisible(true)]
        public void CreateTask(string title, string content, string importance, string dueDate)
        {
            // Every failure reports argument 1 even though title, content, importance and due date
            // are arguments 1 to 4.
            if (string.IsNullOrWhiteSpace(title))
            {
                throw ScriptRuntimeException.BadArgument(1, "CreateTask", "title must be specified.");
            }

            if (string.IsNullOrWhiteSpace(content))
            {
                throw ScriptRuntimeException.BadArgument(1, "CreateTask", "content must be specified.");
            }

            if (string.IsNullOrWhiteSpace(importance))
            {
                throw ScriptRuntimeException.BadArgument(1, "CreateTask", "importance must be specified.");
            }

            // The due date must parse as a whole long, e.g. "1700000000"; decimals or signs with
            // spaces fail.
            if (string.IsNullOrWhiteSpace(dueDate) || !long.TryParse(dueDate, out var unixTimestamp))
            {
                throw ScriptRuntimeException.BadArgument(1, "CreateTask", "dueDate must be a valid Unix timestamp.");
            }
        }

        /// <summary>
        /// Marks to the task specified by identifier as completed if status is true, otherwise as not completed.
        /// </summary>
        /// <param name="taskID">The task identifier.</param>
        /// <param name="status">Indicates whether the task is completed.</param>
        /// <exception cref="ScriptRuntimeException">Thrown if invalid args are provided.</exception>
        [MoonSharpVisible(true)]
        public void SetTask(string taskID, bool status)
        {
            // Only the ID is checked; status is not validated.
            if (string.IsNullOrWhiteSpace(taskID))
            {
                throw ScriptRuntimeException.BadArgument(1, "SetTask", "taskID must be specified.");
            }
        }

        /// <summary>
        /// Deletes the task specified by identifier.
        /// </summary>
        /// <param name="taskID">The task identifier.</param>
        /// <exception cref="ScriptRuntimeException">Thrown if invalid args are provided.</exception>
        [MoonSharpVisible(true)]
        public void DeleteTask(string taskID)
        {
            if (string.IsNullOrWhiteSpace(taskID))
            {
                throw ScriptRuntimeException.BadArgument(1, "DeleteTask", "taskID must be specified.");
            }
        }
    }
}
