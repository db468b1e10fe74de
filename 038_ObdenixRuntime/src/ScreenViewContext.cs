/*
 * Carries freely settable per-screen values: identifier, position, run count, title, duration,
 * script sources, viewer engine, transition and reload settings. It also derives a display title.
 */
using System;
using System.Collections.Generic;

namespace Obdenix.Runtime
{
	/// <summary>
	/// Context of a ScreenView. (Passed to onLoaded event handlers.)
	/// </summary>
	internal class ScreenViewContext
	{
		#region Constructors

		public ScreenViewContext()
		{

		}

		#endregion

		#region Properties

		public string ObdenixID { get; set; }

		public int Index { get; set; }

		public int RunCount { get; set; }

		public string Title { get; set; }

		public TimeSpan Duration { get; set; }

		public IEnumerable<Tuple<string, string>> ScriptSources { get; set; }

        public ViewerEngine ViewerEngine { get; set; }

        public FrameworkElementTransitions Transition { get; set; }

		public Common.DataReload.ScreenReloadState ScreenReloadState { get; set; }

		public string ScheduleDataJson { get; set; }
        #endregion

        #region Methods

        public string GetScreenTitle()
        {
            // Falls back to a one-based default when the title is empty or whitespace, so index 0
            // gives Screen1 and index 4 gives Screen5.
            return Title.IsNotNullOrWhiteSpace() ? Title : $"Screen{Index + 1}";
        }

        #endregion
    }
}
