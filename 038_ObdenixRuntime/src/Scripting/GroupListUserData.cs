/*
 * Lets scripts look up a named group on one active screen and get back a GroupUserData holding
 * that group's children within the layout Grid. Only string indexing is accepted, and defining new
 * groups is refused.
 */
using System.Linq;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Runtime.Scripting
{

    public class GroupListUserData : DynamicUserData<Grid>
    {
        /// <summary>
        /// Filled from the active screens on the first name lookup and kept for later lookups on
        /// this instance.
        /// </summary>
        private Screen[] _screens;

        protected int ScreenIndex { get; }

        public GroupListUserData(Grid layoutRoot, int screenIndex)
            : base(layoutRoot)
        {
            ScreenIndex = screenIndex;
        }

        public override DynValue Index(Script script, DynValue index, bool isDirectIndexing)
        {
            if (index == null || (index.Type != DataType.Number && index.Type != DataType.String))
            {
                throw new ScriptRuntimeException("Group index is not valid.");
            }
            // Numbers pass the type check above only to be refused here with their own message.
            if (index.Type == DataType.Number)
            {
                throw new ScriptRuntimeException("Group number index is not possible.");
            }
            if (index.Type == DataType.String)
            {
                string name = index.String;
                if (name.IsNullOrWhiteSpace())
                {
                    throw new ScriptRuntimeException("Group name is not a valid name.");
                }
                if (_screens == null)
                {
                    _screens = RuntimePage.Current.ViewerEngine.Obdenix.Screens.GetActiveScreens();
                }
                // ScreenIndex must be a valid position in the active screens array, or the array
                // access throws.
                GroupCollection groups = _screens[ScreenIndex].Groups;
                Group group = groups[name];
                if (group != null)
                {
                    // Collecting the children runs through DispatcherHelper.Run because the Grid
                    // is a WPF element, and ToList enumerates them inside that call rather than
                    // later.
                    return UserData.Create(new GroupUserData(DispatcherHelper.Run(() =>
                    {
                        return Value.GetGroupedChildren(group.ID, group.Subgroups).ToList();
                    })));
                }
                throw new ScriptRuntimeException("Group name does not exist.");
            }
            throw new ScriptRuntimeException("Unable to identify group.");
        }

        public override bool SetIndex(Script script, DynValue index, DynValue value, bool isDirectIndexing)
        {
            throw new ScriptRuntimeException("New groups cannot be defined.");
        }

    }
}
