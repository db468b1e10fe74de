namespace Obdenix.Designer.Scripting.Descriptors
{
    using System;
    using System.Collections.Generic;
    using MoonSharp.Interpreter;
    using MoonSharp.Interpreter.Interop;
    using DataModels;

    /// <summary>
    /// This class provides the LUA descriptor for a <see cref="MicrosoftSharepointListElementInfo"/>
    /// </summary>
    internal class MicrosoftSharepointListElementDescriptor : ListElementBaseDescriptor<MicrosoftSharepointListElementInfo, MicrosoftSharepointListElementUserData>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MicrosoftSharepointListElementDescriptor"/> class.
        /// </summary>
        /// <param name="name">The object name.</param>
        public MicrosoftSharepointListElementDescriptor(string name)
            : this(name, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MicrosoftSharepointListElementDescriptor"/> class.
        /// </summary>
        /// <param name="name">The object name.</param>
        /// <param name="isReadOnly">Indicates whether the <see cref="MicrosoftSharepointListElementDescriptor"/> is used in readonly mode. If yes no changes are valid.</param>
        public MicrosoftSharepointListElementDescriptor(string name, bool isReadOnly)
            : base(name, isReadOnly)
        {
        }
    }

    /// <summary>
    /// This class provides the userdata for a <see cref="MicrosoftSharepointListElementDescriptor"/>.
    /// </summary>
    internal class MicrosoftSharepointListElementUserData : ReloadableListElementUserData<MicrosoftSharepointListElementInfo>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MicrosoftSharepointListElementUserData"/> class.
        /// </summary>
        /// <param name="value">The actual object information.</param>
        public MicrosoftSharepointListElementUserData(MicrosoftSharepointListElementInfo value)
            : base(value)
        {
        }

        /// <summary>
        /// Updates the item specified by the unqiue identifier with the provided data.
        /// </summary>
        /// <param name="itemID">The unique item identifier.</param>
        /// <param name="data">The data organized as table.</param>
        /// <exception cref="System.ArgumentException">Thrown if provided data is not a table.</exception>
        /// <exception cref="ScriptRuntimeException">Thrown if invalid args are provided.</exception>
        /// <exception cref="System.InvalidOperationException">Thrown if Keys is 0.</exception>
        [MoonSharpVisible(true)]
        public void SetEntry(string itemID, object data)
        {
            // All three ID checks report argument 1 regardless of which value is missing; the site
            // and list IDs come from the element, not the script.
            if (string.IsNullOrWhiteSpace(this.Value.SelectedSiteID))
            {
                throw ScriptRuntimeException.BadArgument(1, "SetEntry", "siteID must be specified.");
            }

            if (string.IsNullOrWhiteSpace(this.Value.SelectedListID))
            {
                throw ScriptRuntimeException.BadArgument(1, "SetEntry", "listID must be specified.");
            }

            if (string.IsNullOrWhiteSpace(itemID))
            {
                throw ScriptRuntimeException.BadArgument(1, "SetEntry", "itemID must be specified.");
            }

            // A non-table argument raises ArgumentException, not a script BadArgument error.
            if (!(data is Table table))
            {
                throw new ArgumentException(ResourcesHelper.GetValue("_General_TheArgumentMustBeOfTypeTable_"));
            }

            // An empty table is rejected; CollectData also throws if any value is not primitive.
            if (CollectData(table).Keys.Count == 0)
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Inserts the provided data as new item row.
        /// </summary>
        /// <param name="data">The data organized as table.</param>
        /// <exception cref="System.ArgumentException">Thrown if provided data is not a table.</exception>
        /// <exception cref="ScriptRuntimeException">Thrown if invalid args are provided.</exception>
        /// <exception cref="System.InvalidOperationException">Thrown if Keys is 0.</exception>
        [MoonSharpVisible(true)]
        public void AppendEntry(object data)
        {
            // Same order as SetEntry: element IDs first, then the data table.
            if (string.IsNullOrWhiteSpace(this.Value.SelectedSiteID))
            {
                throw ScriptRuntimeException.BadArgument(1, "AppendEntry", "siteID must be specified.");
            }

            if (string.IsNullOrWhiteSpace(this.Value.SelectedListID))
            {
                throw ScriptRuntimeException.BadArgument(1, "AppendEntry", "listID must be specified.");
            }

            if (!(data is Table table))
            {
                throw new ArgumentException(ResourcesHelper.GetValue("_General_TheArgumentMustBeOfTypeTable_"));
            }

            if (CollectData(table).Keys.Count == 0)
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Adds a SharePoint list with the provided message as discription.
        /// </summary>
        /// <param name="message">The message.</param>
        [MoonSharpVisible(true)]
        public void AddList(string message)
        {
            // Only the message is checked; the call otherwise has no effect in the shown code.
            if (string.IsNullOrWhiteSpace(message))
            {
                throw ScriptRuntimeException.BadArgument(1, "AddList", "message must be specified.");
            }
        }

        /// <summary>
        /// Removes the list item specified by the unqiue identifier.
        /// </summary>
        /// <param name="itemID">The unique item identifier.</param>
        /// <exception cref="ScriptRuntimeException">Thrown if invalid args are provided.</exception>
        [MoonSharpVisible(true)]
        public void RemoveEntry(string itemID)
        {
            if (string.IsNullOrWhiteSpace(this.Value.SelectedSiteID))
            {
                throw ScriptRuntimeException.BadArgument(1, "RemoveEntry", "siteID must be specified.");
            }

            if (string.IsNullOrWhiteSpace(this.Value.SelectedListID))
            {
                throw ScriptRuntimeException.BadArgument(1, "RemoveEntry", "listID must be specified.");
            }

            if (string.IsNullOrWhiteSpace(itemID))
            {
                throw ScriptRuntimeException.BadArgument(1, "RemoveEntry", "itemID must be specified.");
            }
        }

        /// <summary>
        /// Converts a Lua table to a string-keyed dictionary. A non-primitive value throws, and a
        /// duplicate key string throws from Dictionary.Add.
        /// </summary>
        private static Dictionary<string, object> CollectData(Table table)
        {
            if (table == null)
            {
                throw new ArgumentNullException(nameof(table));
            }

            var data = new Dictionary<string, object>();

            foreach (var pair in table.Pairs)
            {
                if (pair.Value.TryConvertToPrimitiveValue(out var value))
                {
                    // Non-string keys, such as array indexes, yield a null key String and make Add
                    // throw.
                    data.Add(pair.Key.String, value);
                }
                else
                {
                    throw new InvalidOperationException();
                }
            }

            return data;
        }
    }
}
