/*
 * Lets scripts look up screens by zero-based position or by title. The constructor builds one
 * ScreenUserData per screen up front, and all of them share the same view item columns. Each
 * wrapped value is stored in two maps, one keyed by a running numeric index and one keyed by
 * title. Index reads only from these maps, and any assignment throws.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Controls;
using MoonSharp.Interpreter;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Scripting.Mocks;

namespace Obdenix.Designer.Scripting
{
    internal class ScreenListUserData : DynamicUserData<DataModels.ScreenInfoCollection>
    {
        /// <summary>
        /// Keys are doubles because Lua numbers arrive as double, which lets index.Number be used
        /// directly as the key.
        /// </summary>
        protected Dictionary<double, DynValue> ScreenUserDataMapIndex { get; } = new Dictionary<double, DynValue>();
        protected Dictionary<string, DynValue> ScreenUserDataMapTitle { get; } = new Dictionary<string, DynValue>();

        public ScreenListUserData(DataModels.ScreenInfoCollection screens,
            DataModels.ListElementColumnInfoCollection viewItemColumns = null) : base(screens)
        {
            double index = 0;
            // A null collection is treated as empty, leaving both maps without entries.
            foreach (var screen in screens ?? new ScreenInfoCollection())
            {
                var screenUserData = UserData.Create(new ScreenUserData(screen){ViewItemColumns = viewItemColumns});
                ScreenUserDataMapIndex.Add(index++, screenUserData);
                // A screen with an empty title is reachable only by position. When two screens
                // share a title, the first keeps it in the title map, and the later one stays
                // reachable by position only.
                if (!screen.Title.IsNullOrEmpty() && !ScreenUserDataMapTitle.ContainsKey(screen.Title))
                {
                    ScreenUserDataMapTitle.Add(screen.Title, screenUserData);
                }
            }
        }

        public override DynValue Index(Script script, DynValue index, bool isDirectIndexing)
        {
            // MoonSharp reports dot access as direct indexing, so screens.Main throws and scripts
            // must write screens["Main"] or screens[0].
            if (isDirectIndexing)
            {
                throw new ScriptRuntimeException(ResourcesHelper.GetValue("ScreenListUserData_DirectIndexingOfScreensIsNotPossible_"));
            }

            if (index == null || (index.Type != DataType.Number && index.Type != DataType.String))
            {
                throw new ScriptRuntimeException(ResourcesHelper.GetValue("ScreenListUserData_IndexValueIsNotValid_"));
            }

            if (index.Type == DataType.String)
            {
                // Title lookup uses the dictionary's default case-sensitive comparer. An unknown
                // title throws rather than returning nil.
                return ScreenUserDataMapTitle.Count > 0 && ScreenUserDataMapTitle.ContainsKey(index.String) ? (ScreenUserDataMapTitle[index.String] ?? DynValue.Nil) : throw new ScriptRuntimeException(ResourcesHelper.GetValue("ScreenListUserData_ScreenTitleIsNotValid_"));
            }

            // With three screens, positions 0, 1 and 2 are valid, while -1 or 3 raises the
            // out-of-range error.
            return (index.Number < 0 || index.Number >= ScreenUserDataMapIndex.Count)
                ? throw new ScriptRuntimeException( ResourcesHelper.GetValue("ScreenListUserData_IndexValueIsOutOfRange_"))
                : (ScreenUserDataMapIndex[index.Number] ?? DynValue.Nil);
        }

        public override bool SetIndex(Script script, DynValue index, DynValue value, bool isDirectIndexing)
        {
            throw new ScriptRuntimeException(ResourcesHelper.GetValue("ScreenListUserData_NewScreensCannotBeDefined_"));
        }
    }
}
