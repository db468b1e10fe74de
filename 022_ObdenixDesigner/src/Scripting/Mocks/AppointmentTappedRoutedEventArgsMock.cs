/*
 * Mock event arguments for a tapped scheduler appointment. They expose an index, subject, start
 * time, end time and data row to Lua scripts through MoonSharpVisible.
 */
using MoonSharp.Interpreter.Interop;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Scripting;
using Obdenix.Designer.Scripting.Mocks;

namespace Obdenix.Designer.Scripting.Mocks
{
    internal class AppointmentTappedRoutedEventArgsMock : RoutedEventArgsMock
    {
        [MockDisplay("Loc _General_Index")]
        [MoonSharpVisible(true)]
        public int RowIndex { get; }

        [MockDisplay("Loc SchedulerInfo_Subject")]
        [MoonSharpVisible(true)]
        public string? Subject { get; set; }

        [MockDisplay("Loc SchedulerInfo_StartTime")]
        [MoonSharpVisible(true)]
        public string? StartTime { get; set; }

        [MockDisplay("Loc SchedulerInfo_EndTime")]
        [MoonSharpVisible(true)]
        public string? EndTime { get; set; }
        /// <summary>
        /// Gets the data row.
        /// </summary>
        [MockDisplay("Loc DataRowLoadedRoutedEventArgsMock_DataRow")]
        [MoonSharpVisible(true)]
        public ObjectElementUserData DataRow { get; }

        /// <summary>
        /// Forwards a fresh, empty ObjectElementInfo, so DataRow is assigned on both constructor
        /// paths and is never null after construction.
        /// </summary>
        public AppointmentTappedRoutedEventArgsMock()
            : this(new ObjectElementInfo())
        {
        }

        public AppointmentTappedRoutedEventArgsMock(ObjectElementInfo item)
        {
            // The wrapper is built around the given item rather than a copy made here.
            DataRow = new ObjectElementUserData(item, false);
        }
    }
}
