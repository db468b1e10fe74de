/*
 * Gives scripts name-based, read-only access to a screen's control groups. GroupListUserData wraps
 * a ControlGroupInfoCollection and resolves a string index by a case-insensitive match on group
 * names, returning a newly created GroupUserData wrapped through UserData.Create. Number indexes,
 * blank names, unknown names and every assignment raise ScriptRuntimeException. GroupUserData is
 * built with no arguments and a null base value, and it exposes a Visible property and a set of
 * group actions to scripts through MoonSharpVisible.
 */
using System;
using System.Linq;
using MoonSharp.Interpreter;

namespace Obdenix.Designer.Scripting
{
    internal class GroupListUserData : DynamicUserData<DataModels.ControlGroupInfoCollection>
    {
        public GroupListUserData(DataModels.ControlGroupInfoCollection groups) : base(groups)
        {
        }

        public override DynValue Index(Script script, DynValue index, bool isDirectIndexing)
        {
            // Rejects nil and every index type other than number or string, such as a table or
            // boolean, before the type-specific branches below.
            if (index == null || (index.Type != DataType.Number && index.Type != DataType.String))
            {
                throw new ScriptRuntimeException("Group index is not valid.");
            }

            if (index.Type == DataType.Number)
            {
                // A positional index such as groups[1] is always rejected, so groups can only be
                // reached by name.
                throw new ScriptRuntimeException("Group number index is not possible.");
            }
            if (index.Type == DataType.String)
            {
                var groupName = index.String;
                if (groupName.IsNullOrWhiteSpace())
                {
                    throw new ScriptRuntimeException("Group name is not a valid name.");
                }

                // The first group whose Name matches wins. The match ignores case, so "Main" and
                // "MAIN" resolve to the same group, and a group with a null Name never matches.
                var group = Value.GetAll()
                    .FirstOrDefault(g => g.Name?.Equals(groupName, StringComparison.InvariantCultureIgnoreCase) == true);

                // A new GroupUserData is created on every successful lookup. An unknown name
                // throws instead of returning nil.
                return group != null ? UserData.Create(new GroupUserData()) : throw new ScriptRuntimeException("Group name does not exist.");
            }
            throw new ScriptRuntimeException("Unable to identify group.");
        }

        /// <summary>
        /// Scripts cannot add or replace groups, so any assignment such as groups.X = v throws.
        /// </summary>
        public override bool SetIndex(Script script, DynValue index, DynValue value, bool isDirectIndexing)
        {
            throw new ScriptRuntimeException("New groups cannot be defined.");
        }
    }

    internal class GroupUserData : DynamicUserData<object>
    {
        [MoonSharp.Interpreter.Interop.MoonSharpVisible(true)]
        public bool Visible
        {
            get => true;
            set { }
        }

        /// <summary>
        /// Passes null as the wrapped value, so the base holds no model object for this type.
        /// </summary>
        public GroupUserData() : base(null)
        {
        }

        [MoonSharp.Interpreter.Interop.MoonSharpVisible(true)]
        public void Show()
        {

        }

        [MoonSharp.Interpreter.Interop.MoonSharpVisible(true)]
        public void Hide()
        {

        }

        [MoonSharp.Interpreter.Interop.MoonSharpVisible(true)]
        public void Print()
        {

        }

        [MoonSharp.Interpreter.Interop.MoonSharpVisible(true)]
        public void SendAsMail()
        {

        }

        [MoonSharp.Interpreter.Interop.MoonSharpVisible(true)]
        public string To64Image()
        {
            return string.Empty;
        }

        [MoonSharp.Interpreter.Interop.MoonSharpVisible(true)]
        public void SendAsMailInBody()
        {

        }

        [MoonSharp.Interpreter.Interop.MoonSharpVisible(true)]
        public void StoreInHub(string folder, string name, string username="")
        {

        }

        [MoonSharp.Interpreter.Interop.MoonSharpVisible(true)]
        public void SaveScreenshotToOneDrive(string connection, string folder, string filename)
        {

        }
        [MoonSharp.Interpreter.Interop.MoonSharpVisible(true)]
        public void SaveScreenshotToSharePoint(string connection, string folder, string filename)
        {

        }
    }
}
