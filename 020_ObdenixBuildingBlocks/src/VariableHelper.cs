using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Provides some helper methods for the variable handling.
    /// </summary>
    public static class VariableHelper
    {
        /// <summary>
        /// Order of candidate names: i first, wrapping past h to i with a number suffix.
        /// </summary>
        public const string VariableLetterOptions = "ijkmnopqrstuvwxyzabcdefgh";

        #region Methods
        
        /// <summary>
        /// Gets variable by the ID or name and type or create a new one.
        /// </summary>
        public static Variable GetOrCreateVariable(Workspace workspace, string id, string name = null, string type = null, bool userCreated = false)
        {
            var variable = GetVariable(workspace, id, name, type);
            if (variable != null)
            {
                return variable;
            }
            else
            {
                return CreateVariable(workspace, id, name, type, userCreated);
            }
        }

        /// <summary>
        /// Gets a variable from the workspace.
        /// </summary>
        /// <returns>
        /// The variable with the ID or the name and type.
        /// </returns>
        /// <exception cref="BlockException">
        /// If the variable type is not given but the name.
        /// </exception>
        public static Variable GetVariable(Workspace workspace, string id, string name = null, string type = null)
        {
            if (id != null)
            {
                var variable = workspace.GetVariableByID(id);
                if (variable != null)
                {
                    return variable;
                }
            }

            if (name != null)
            {
                if (type == null)
                {
                    throw new BlockException("Tried to look up a variable by name without a type.");
                }

                return workspace.GetVariable(name, type);
            }

            return null;
        }

        /// <summary>
        /// Creates a new variable or throws an exception if not possible.
        /// </summary>
        public static Variable CreateVariable(Workspace workspace, string id, string name = null, string type = null, bool userCreated = false)
        {
            // Generate a unique name
            if (name == null)
            {
                name = VariableHelper.CreateUniqueName(workspace);
            }

            return workspace.CreateVariable(name, type, id, userCreated);
        }

        public static string CreateUniqueName(Workspace workspace)
        {
            // Always starts from the first option letter, 'i'.
            return VariableHelper.GenerateUniqueNameFromLetterOptions(VariableHelper.VariableLetterOptions[0].ToString(), workspace.GetAllVariableNames().ToArray());
        }

        public static string GenerateUniqueNameFromLetterOptions(string startChar, string[] usedNames)
        {
            if (usedNames == null || usedNames.Length == 0)
            {
                return startChar;
            }
            
            string letterOptions = VariableHelper.VariableLetterOptions;
            string initialLetterState = string.Empty;
            // A start character outside the option letters gives -1, so the next candidate after
            // it is 'i'.
            int letterIndex = letterOptions.IndexOf(startChar);
            string potName = startChar;
            
            while (true)
            {
                var isUsed = false;
                foreach (var usedName in usedNames)
                {
                    // Used names compare in lower case, so "I" blocks "i"; a null entry would
                    // throw.
                    if (usedName.ToLowerInvariant() == potName)
                    {
                        isUsed = true;
                        break;
                    }
                }
                
                if (isUsed == false)
                {
                    return potName;
                }

                letterIndex++;
                if (letterIndex == letterOptions.Length)
                {
                    letterIndex = 0;
                    // Each full pass over the 25 letters raises the suffix: i..h, then i1..h1,
                    // then i2. Example: with i..h used, the result is "i1".
                    initialLetterState = initialLetterState.Length > 0 ? (Convert.ToInt32(initialLetterState) + 1).ToString() : "1";
                }

                potName = letterOptions[letterIndex] + initialLetterState;
            }
        }
        
        /// <summary>
        /// Gets the first variable where the specified name with a other variable type is used.
        /// </summary>
        public static Variable GetVariableWhereNameUsedWithOtherType(Workspace workspace, string name, string type)
        {
            if (StringExtensions.IsNotNullOrEmpty(name))
            {
                // Prüfen, ob in anderen Variablen der gleiche Name verwendet wird!
                foreach (var v in workspace.VariableMap.GetAllVariables())
                {
                    // Same name ignoring case but a different type; the workspace's own lookup is
                    // by name and type together.
                    if (v.Name.Equals(name, StringComparison.OrdinalIgnoreCase) && v.Type.Equals(type, StringComparison.OrdinalIgnoreCase) == false)
                    {
                        return v;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Renames a variable.
        /// </summary>
        /// <returns>
        /// True if the variable was renamed, otherwise False.
        /// </returns>
        public static bool RenameVariable(Workspace workspace, Variable variable)
        {
            var name = variable.Name;
            while (true)
            {
                // A custom dialog factory is used when it returns a Window that implements
                // IVariableRenameDialog; otherwise the built-in dialog is shown.
                var dialogWindow = workspace.VariableRenameDialogCreateFunc?.Invoke(name);
                IVariableRenameDialog dialogInterface = dialogWindow as IVariableRenameDialog;
                
                if (dialogWindow == null || dialogInterface == null)
                {
                    // Default window renameDialog
                    dialogWindow = new VariableRenameDialog(workspace, name) { Owner = workspace.GetParentOfBaseType<Window>() };
                    dialogInterface = dialogWindow as IVariableRenameDialog;
                }
                
                // Cancel or an unchanged name ends without renaming; a name clashing with another
                // type reopens the dialog with that name.
                if (!dialogWindow.ShowDialog().GetValueOrDefault() || dialogInterface!.NewName == variable.Name)
                {
                    return false;
                }

                // The name is checked after normalising, so "a b\tc" is validated as "a bc".
                name = ToValidVariableName(dialogInterface.NewName);
                var variableUsed = GetVariableWhereNameUsedWithOtherType(workspace, name, variable.Type);
                if (variableUsed == null)
                {
                    break;
                }

                workspace.ShowErrorMessageBox($"A variable named '{variableUsed.Name}' already exists for another type: '{variableUsed.Type}'.");
            }

            workspace.RenameVariableByID(variable.ID, name);
            return true;
        }

        public static void RemoveVariableByID(Workspace workspace, string id)
        {
            var variable = workspace.GetVariableByID(id);
            if (variable != null)
            {
                RemoveVariable(workspace, variable);
            }
        }
        
        /// <summary>
        /// Removes the variable. If there are blocks that uses that variabe it asks the user.
        /// </summary>
        /// <returns>
        /// True if the variable and its uses are removed, otherwise False.
        /// </returns>
        public static bool RemoveVariable(Workspace workspace, Variable variable)
        {
            var name = variable.Name;
            var uses = workspace.GetVariableUsesByID(variable.ID).ToArray();
            // The user is only asked when more than one block uses the variable; zero or one use
            // is removed silently.
            if (uses.Length > 1)
            {
                if (workspace.ConfirmMessageBox($"Delete {uses.Length} uses of the '{name}' variable?"))
                {
                    VariableHelper.RemoveVariable(workspace, variable, uses);
                    return true;
                }
            }
            else
            {
                VariableHelper.RemoveVariable(workspace, variable, uses);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Removes the variable and the blocks with delete sound and delete effect.
        /// </summary>
        public static void RemoveVariable(Workspace workspace, Variable variable, Block[] uses)
        {
            // With several uses the per-block effect is suppressed and one summary event is raised
            // at the end.
            var startBlock = uses.Length > 1;
            foreach (var use in uses)
            {
                workspace.RemoveBlock(use, false, !startBlock, true);
            }

            workspace.RemoveVariable(variable);
            Blockx.Events.RaiseVariableRemovedEvent(variable);

            if (startBlock)
            {
                Blockx.Events.RaiseMultipleBlocksRemovedEvent(workspace);
            }
        }

        /// <summary>
        /// Removes the variable. If there are blocks that uses that variabe it asks the user.
        /// </summary>
        /// <returns>
        /// True if the variable and its uses are removed, otherwise False.
        /// </returns>
        public static async Task<bool> RemoveVariableAsync(Workspace workspace, Variable variable)
        {
            var name = variable.Name;
            var uses = workspace.GetVariableUsesByID(variable.ID).ToArray();
            if (uses.Length > 1)
            {
                if (workspace.ConfirmMessageBox($"Delete {uses.Length} uses of the '{name}' variable?"))
                {
                    await RemoveVariableAsync(workspace, variable, uses);
                    return true;
                }
            }
            else
            {
                await RemoveVariableAsync(workspace, variable, uses);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Removes the variable, but directly in the workspace surface even if blocks are on the trashcan.
        /// </summary>
        public static async Task RemoveVariableAsync(Workspace workspace, Variable variable, Block[] uses)
        {
            try
            {
                // The trashcan is disabled while blocks are removed so the removed blocks do not
                // land in it.
                Blockx.Trashcan.Disable();

                var startBlock = uses.Length > 1;

                // Async for all blocks that should be removed with an effect
                var tasks = new Task[uses.Length];
                for (int i = 0; i < uses.Length; i++)
                {
                    // All removal effects run concurrently; the variable is removed only after
                    // every one has finished.
                    tasks[i] = workspace.RemoveBlockWithEffectAsync(uses[i], true, !startBlock, true);
                }
                await Task.WhenAll(tasks);

                // Synchronous removal of blocks in the trashcan using the variable
                var surface = workspace.GetWorkspaceSurface();
                if (surface != null)
                {
                    var trashcan = surface.Trashcan;
                    var trashcanView = surface.TrashcanView;

                    if (trashcan != null && trashcanView != null)
                    {
                        try
                        {
                            // Events are muted while trashcan entries are purged, so those
                            // removals are not reported as block events.
                            Blockx.Events.Disable();

                            // Removes the blocks that use the variable from the trashcan view.
                            var (blockIds, syncLengths) = trashcanView.RemoveBlocksThatUsesVariable(variable.ID);

                            // Removes the blocks from the trashcan.
                            if (blockIds != null && blockIds.Count > 0)
                            {
                                trashcan.RemoveBlocks(blockIds, syncLengths);
                            }
                        }
                        finally
                        {
                            Blockx.Events.Enable();
                        }
                    }
                }
                
                workspace.RemoveVariable(variable);
                Blockx.Events.RaiseVariableRemovedEvent(variable);

                if (startBlock)
                {
                    Blockx.Events.RaiseMultipleBlocksRemovedEvent(workspace);
                }
            }
            finally
            {
                // Always in the finally block to prevent a break removing effect that lands to the trashcan blocks
                Blockx.Trashcan.Enable();
            }   
        }
        
        public static Variable GetVariableFromString(string data)
        {
            if (StringExtensions.IsNullOrEmpty(data))
            {
                return null;
            }

            string typeName = null;
            string id = null;

            // Format is "type~id"; text without '~' gives a null id, and further parts are
            // ignored.
            var parts = data.Split('~');
            if (parts.Length > 0)
            {
                typeName = parts[0];
            }

            if (parts.Length > 1)
            {
                id = parts[1];
            }

            return new Variable(typeName, id);
        }


        public static string ToValidVariableName(string name)
        {
            if (String.IsNullOrEmpty(name))
            {
                return name;
            }

            StringBuilder sb = new StringBuilder();
            foreach (char c in name)
            {
                // Keeps ordinary spaces (code 32) but drops tabs, line breaks and other
                // whitespace.
                if (c == 32 || !Char.IsWhiteSpace(c))
                {
                    sb.Append(c);
                }
            }

            return sb.ToString();
        }

        #endregion
    }
}
