using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Represents a map of variables where variables are map by their type.
    /// </summary>
    /// <remarks>
    /// Note: This class does not perform any validity checks on the variables that are managed, as this is identical to the actual Blockly implementation.
    /// </remarks>
    public class VariableMap : IEnumerable<KeyValuePair<string, VariableCollection>>
    {
        private Workspace _workspace;
        /// <summary>
        /// Keyed by variable type; the empty string is the untyped bucket. Buckets are never
        /// removed when they become empty, so Count also includes empty types.
        /// </summary>
        private Dictionary<string, VariableCollection> _variableMap;

        /// <summary>
        /// Returns a collection of variables for the passed in variable type. Null is returned if no data
        /// type with the given name exists.
        /// </summary>
        /// <param name="type">The data type to get the variables for.</param>
        /// <returns>The variables of the passed in data type.</returns>
        public VariableCollection this[string type]
        {
            get
            {
                // A null type is treated as the empty type.
                if (!_variableMap.TryGetValue(type ?? string.Empty, out VariableCollection collection))
                {
                    return null;
                }

                return collection;
            }
        }

        /// <summary>
        /// Returns the number of variable types that are used by this <see cref="VariableMap"/>.
        /// </summary>
        public int Count => _variableMap.Count;

        /// <summary>
        /// Returns the total number of variables this <see cref="VariableMap"/> contains.
        /// </summary>
        public int TotalCount => GetAllVariables().Count();

        /// <summary>
        /// Initializes a new instance of the <see cref="VariableMap"/> class.
        /// </summary>
        /// <param name="workspace">The <see cref="Workspace"/> that gets attached to this <see cref="VariableMap"/>.</param>
        public VariableMap(Workspace workspace)
        {
            _workspace = workspace.GetOrThrowIfNull(nameof(workspace));
            _variableMap = new Dictionary<string, VariableCollection>();
        }

        /// <summary>
        /// Adds the passed in variable to this map. Does not check for duplicates.
        /// </summary>
        /// <param name="variable">The variable to add.</param>
        public void AddVariable(Variable variable)
        {
            // Null is ignored. There is no check on duplicate IDs or names. The first variable of
            // a new type creates that type's bucket.
            if (variable != null)
            {
                var collection = this[variable.Type];
                if (collection != null)
                {
                    collection.Add(variable);
                }
                else
                {
                    _variableMap.Add(variable.Type, new VariableCollection { variable });
                }
            }
        }

        /// <summary>
        /// Removes the passed in variable.
        /// </summary>
        /// <param name="variable">The variable to remove.</param>
        public void RemoveVariable(Variable variable)
        {
            if (variable != null)
            {
                // The variable is looked up only in the bucket of its current Type. If Type
                // changed after it was added, nothing is removed.
                var collection = this[variable.Type];
                if (collection != null)
                {
                    var existing = collection.FirstOrDefault(v => v.ID == variable.ID);
                    // The removed event is raised only when a variable was actually removed, and
                    // it carries the stored instance. The bucket stays in the map even when it
                    // becomes empty.
                    if (existing != null)
                    {
                        collection.Remove(existing);
                        Blockx.Events.RaiseVariableRemovedEvent(existing);
                    }
                }
            }
        }

        /// <summary>
        /// Clears this variable map.
        /// </summary>
        public void Clear()
        {
            // Clearing raises no removed events.
            _variableMap.Clear();
        }

        /// <summary>
        /// Renames the variable with the passed in <paramref name="id"/> to the <paramref name="newName"/>, updating all uses of the variable.
        /// </summary>
        /// <param name="id">The ID of the variable to rename.</param>
        /// <param name="newName">The new name of the variable identified by the passed in ID.</param>
        /// <exception cref="BlockException">If <paramref name="id"/> is a black or empty string or if not variable with the passed in ID exists.</exception>
        public void RenameVariableByID(string id, string newName)
        {
            // Throws when no variable has this ID.
            var variable = GetVariableByID(id);
            if (variable != null)
            {
                RenameVariable(variable, newName);
                return;
            }

            throw new BlockException("Tried to rename a variable that didn't exist. ID: " + id);
        }

        /// <summary>
        /// Renames the passed in variable, updating all uses of it.
        /// Identifier conflicts are resolved by merging the variables.
        /// </summary>
        /// <param name="variable">The variable to rename.</param>
        /// <param name="newName">The new name of the variable. Must not be null or empty.</param>
        public void RenameVariable(Variable variable, string newName)
        {
            if (variable != null)
            {
                // The block list is taken once and shared by the rename and by any merge.
                var blocks = _workspace.AllBlocks();

                string type = variable.Type;
                // Conflicts are checked within the same type and ignore case. A conflict with the
                // variable's own ID means only the casing of its own name changes, for example
                // "count" to "Count", which is handled as a plain rename.
                var conflictVariable = GetVariable(newName, type);
                if (conflictVariable == null || conflictVariable.ID == variable.ID)
                {
                    RenameVariableAndUses(variable, newName, blocks);
                }
                else
                {
                    RenameVariableAndUsesWithConflict(variable, newName, conflictVariable, blocks);
                }
            }
        }

        /// <summary>
        /// Renames the passed in <see cref="Variable"/> and raises the <see cref="Blockx.Events"/>.VariableRename event.
        /// </summary>
        /// <param name="variable">The <see cref="Variable"/> to rename.</param>
        /// <param name="newName">The new name of the <see cref="Variable"/>.</param>
        /// <param name="blocks">The blocks that are concerned with this operation.</param>
        public void RenameVariableAndUses(Variable variable, string newName, IEnumerable<Block> blocks)
        {
            string originalName = variable.Name;

            // The name is set before the blocks are updated, so each block reads the new name from
            // the variable.
            variable.Name = newName;
            foreach (var block in blocks)
            {
                block.UpdateVariableName(variable);
            }

            var surface = _workspace.GetWorkspaceSurface();
            if (surface != null)
            {
                // Events are off while the trashcan view updates, so the only rename event comes
                // from below. The finally block turns them back on even if the update throws.
                try
                {
                    Blockx.Events.Disable();
                    surface.TrashcanView.UpdateVariableName(variable);
                }
                finally
                {
                    Blockx.Events.Enable();
                }
            }

            // The event carries the original name so that listeners can match the old uses.
            Blockx.Events.RaiseVariableRenamedEvent(variable, originalName);
        }

        /// <summary>
        /// Renames the passed in variable with the possible conflicts.
        /// </summary>
        /// <param name="variable">The <see cref="Variable"/> to rename.</param>
        /// <param name="newName">The new name of the <see cref="Variable"/>. Not used if it conflicts with <paramref name="conflictVariable"/>.</param>
        /// <param name="conflictVariable">The <see cref="Variable"/> that is conflicting with <paramref name="variable"/>.</param>
        /// <param name="blocks">The blocks that are concerned with this operation.</param>
        public void RenameVariableAndUsesWithConflict(Variable variable, string newName, Variable conflictVariable, IEnumerable<Block> blocks)
        {
            string conflictVariableName = conflictVariable.Name;
            // The names can differ here only in case, because GetVariable ignores case. The
            // surviving variable takes the requested casing. Example: renaming "a" to "B" while
            // "b" exists makes "b" become "B".
            if (newName != conflictVariableName)
            {
                // changing the variable that is responsible for the conflict
                RenameVariableAndUses(conflictVariable, newName, blocks);
            }

            // changing blocks that already use the type
            foreach (var block in blocks)
            {
                // Blocks are moved to the surviving ID before the old variable is removed, so no
                // block is left pointing at the removed ID.
                block.RenameVariableByID(variable.ID, conflictVariable.ID);
            }

            RemoveVariable(variable);
        }

        /// <summary>
        /// Gets the variable with the passed in name and type.
        /// </summary>
        /// <param name="name">The name of the variable to get. Must not be null or empty.</param>
        /// <param name="type">The type of the variable to get. If null or empty is passed the empty type will be used.</param>
        /// <returns>The variable with the passed in name and type or null.</returns>
        public Variable GetVariable(string name, string type = null)
        {
            // A null type means the empty type. The name match ignores case, and the first match
            // in insertion order is returned. A null name never matches.
            VariableCollection collection = this[(type ?? string.Empty)];
            if (collection != null)
            {
                foreach (var variable in collection)
                {
                    if (variable.Name?.Equals(name, StringComparison.OrdinalIgnoreCase) ?? false)
                    {
                        return variable;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the variable with the passed in <paramref name="id"/>.
        /// </summary>
        /// <param name="id">The ID of the variable to return.</param>
        /// <returns>The variable with the passed in ID or null.</returns>
        public Variable GetVariableByID(string id)
        {
            // Linear search across every type. The first match wins if an ID appears twice.
            foreach (var p in _variableMap)
            {
                VariableCollection collection = this[p.Key ?? string.Empty];
                if (collection != null)
                {
                    foreach (var variable in collection)
                    {
                        if (variable.ID == id)
                        {
                            return variable;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets an <see cref="IEnumerable{T}"/> collection of the variable types. Note that always at least one type is returned, the empty type, even if this map is empty (similar to Blockly).
        /// </summary>
        /// <returns>An <see cref="IEnumerable{T}"/> collection of variable type names.</returns>
        public IEnumerable<string> GetVariableTypes()
        {
            // The empty type is always included exactly once. It is added last when no bucket
            // exists for it. The other keys come in dictionary order.
            bool hasEmpty = false;
            foreach (string key in _variableMap.Keys)
            {
                if (key == string.Empty)
                {
                    hasEmpty = true;
                }

                yield return key;
            }

            if (!hasEmpty)
            {
                yield return string.Empty;
            }
        }

        /// <summary>
        /// Return all variables of a type.
        /// </summary>
        /// <param name="type">The type of the variables to return.</param>
        /// <returns>An <see cref="IEnumerable{T}"/> of all variables of a type.</returns>
        public VariableCollection GetVariablesOfType(string type)
        {
            // A null type throws ArgumentNullException from the dictionary. An unknown type
            // returns a new collection that is detached from the map, so adding to it changes
            // nothing here.
            if (_variableMap.TryGetValue(type, out VariableCollection variables))
            {
                return variables;
            }

            return new VariableCollection();
        }

        /// <summary>
        /// Return all variables of a type as an <see cref="IEnumerable{T}"/> of <see cref="string"/>.
        /// </summary>
        /// <param name="type">The type of the variables to get.</param>
        /// <param name="sort">If true then the variables are sorted by their names.</param>
        /// <returns>A collection of all variable names of the requested type.</returns>
        public IEnumerable<string> GetVariableNamesOfType(string type, bool sort = false)
        {
            // Sorting uses the default culture-sensitive string order, not VariableComparer. The
            // result is lazy and reflects later changes to the collection.
            if (_variableMap.TryGetValue(type, out VariableCollection variables))
            {
                var names = variables.Select(v => v.Name);
                if (sort)
                {
                    names = names.OrderBy(n => n);
                }

                return names;
            }

            return Enumerable.Empty<string>();
        }

        /// <summary>
        /// Returns all variables of all types.
        /// </summary>
        /// <returns>All variables of all types.</returns>
        public IEnumerable<Variable> GetAllVariables()
        {
            // Lazy; every call to TotalCount walks all buckets again.
            return _variableMap.SelectMany(kvp => kvp.Value);
        }

        /// <summary>
        /// Gets all variable names of all types.
        /// </summary>
        /// <returns>All variable names of all types.</returns>
        public IEnumerable<string> GetAllVariableNames()
        {
            return _variableMap.SelectMany(kvp => kvp.Value.Select(v => v.Name));
        }

        /// <summary>
        /// Gets the uses of a variables with the passed in ID.
        /// </summary>
        /// <param name="id">The ID of the variable to get the uses for.</param>
        /// <returns>The uses.</returns>
        public IEnumerable<Block> GetVariableUsesByID(string id)
        {
            // Lazy; the workspace blocks are read when this is enumerated. A block that holds the
            // ID several times is yielded once per occurrence.
            foreach (var block in _workspace.AllBlocks())
            {
                var variables = block.GetVariables();
                if (variables != null)
                {
                    foreach (var variable in variables)
                    {
                        if (variable.ID == id)
                        {
                            yield return block;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates a new variable and returns it.
        /// The caller is repsonsible for ensuring that name and ID are unique.
        /// When an ID is given but not used the variable is added to the scope, meaning that
        /// it is merely a dummy.
        /// </summary>
        /// <param name="name">The name of the variable to return.</param>
        /// <param name="type">The type of the variable to return or null if any type is used.</param>
        /// <param name="id">The specific ID for the new variable (optional).</param>
        /// <param name="userCreated">A <see cref="bool"/> value that indicates if the variable was created by the user.</param>
        /// <returns>The new variable.</returns>
        public Variable CreateVariable(string name, string type = null, string id = null, bool userCreated = false)
        {
            // A null type means the empty type, which matches the key used by AddVariable.
            type = type ?? string.Empty;
            var variable = GetVariable(name, type);
            // A name that already exists in this type, matched without regard to case, returns the
            // existing variable. No event is raised. An explicit ID must then equal the existing
            // variable's ID.
            if (variable != null)
            {
                if (id != null && variable.ID != id)
                {
                    throw new BlockException($"Variable '{name}' is already in use and its ID is '{variable.ID}' which conflicts with the passed in id, '{id}'.");
                }

                return variable;
            }

            // A given ID must be unused across all types. A null ID gets a generated GUID in the
            // Variable constructor.
            if (id != null && GetVariableByID(id) != null)
            {
                throw new BlockException("Variable id '" + id + "' is already in use.");
            }

            variable = new Variable(id, name, type);
            if (_variableMap.TryGetValue(type, out VariableCollection collection))
            {
                collection.Add(variable);
            }
            else
            {
                _variableMap.Add(type, new VariableCollection { variable });
            }

            // Raised only when a new variable was actually created.
            Blockx.Events.RaiseVariableCreatedEvent(variable);

            return variable;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _variableMap.GetEnumerator();
        }

        /// <summary>
        /// Enumerates the type buckets, not single variables. Adding a new type during enumeration
        /// throws InvalidOperationException.
        /// </summary>
        public IEnumerator<KeyValuePair<string, VariableCollection>> GetEnumerator()
        {
            return _variableMap.GetEnumerator();
        }
    }
}
