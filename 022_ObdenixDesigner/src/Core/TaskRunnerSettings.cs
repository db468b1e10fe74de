
namespace Obdenix.Designer.Core
{
    /// <summary>
    /// TaskRunner settings.
    /// </summary>
    internal class TaskRunnerSettings
    {
        #region properties

        public string Label { get; }

        public string SubLabel { get; }

        /// <summary>
        /// Gets delay time in milliseconds before showing progress dialog. 
        /// </summary>
        public int ProgressDialogDelayTimeInMilliseconds { get; }

        /// <summary>
        /// Gets minimum display time in milliseconds after showing progress dialog.
        /// </summary>
        public int ProgressDialogMinimumDisplayTimeInMilliseconds { get; }

        /// <summary>
        /// Gets if the progress should be shown on splash screen instead on progress dialog
        /// </summary>
        public bool ShowOnSplashScreen { get; }

        #endregion

        #region constructors

        public TaskRunnerSettings() : this(null, null, -1, -1)
        {
        }

        public TaskRunnerSettings(string label) : this(label, null, -1, -1)
        {
        }

        public TaskRunnerSettings(string label, bool showOnSplashScreen) : this(label, null, -1, -1, showOnSplashScreen)
        {
        }

        public TaskRunnerSettings(string label, string subLabel) : this(label, subLabel, -1, -1)
        {
        }

        public TaskRunnerSettings(string label, string subLabel, int progressDialogDelayTimeInMilliseconds)
            : this(label, subLabel, progressDialogDelayTimeInMilliseconds, -1)
        {
        }

        public TaskRunnerSettings(string label, int progressDialogDelayTimeInMilliseconds,
            int progressDialogMinimumDisplayTimeInMilliseconds) : this(label, null, progressDialogDelayTimeInMilliseconds, progressDialogMinimumDisplayTimeInMilliseconds)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TaskRunnerSettings"/> class.
        /// </summary>
        /// <param name="label"></param>
        /// <param name="subLabel"></param>
        /// <param name="progressDialogDelayTimeInMilliseconds"></param>
        /// <param name="progressDialogMinimumDisplayTimeInMilliseconds"></param>
        public TaskRunnerSettings(string label, string subLabel, int progressDialogDelayTimeInMilliseconds,
            int progressDialogMinimumDisplayTimeInMilliseconds, bool showOnSplashScreen = false)
        {
            // Null, empty or whitespace labels become "Loading...".
            Label = string.IsNullOrWhiteSpace(label) ? "Loading..." : label;
            SubLabel = subLabel ?? string.Empty;
            // Any negative delay, including the -1 the shorter constructors pass, means show the
            // dialog at once.
            ProgressDialogDelayTimeInMilliseconds =
                progressDialogDelayTimeInMilliseconds < 0 ? 0 : progressDialogDelayTimeInMilliseconds;
            // A negative minimum display time falls back to 700 ms; zero is kept as given.
            ProgressDialogMinimumDisplayTimeInMilliseconds =
                progressDialogMinimumDisplayTimeInMilliseconds < 0 ? 700 : progressDialogMinimumDisplayTimeInMilliseconds;
            ShowOnSplashScreen = showOnSplashScreen;
        }

        #endregion

        #region public static members

        /// <summary>
        /// Gets default task runner settings for showing progess dialog after 4 second delay for a minimum 
        /// time of 0.7 seconds.
        /// </summary>
        public static TaskRunnerSettings ForBusyDialogWithDelay = new TaskRunnerSettings("Please wait...",
            progressDialogDelayTimeInMilliseconds: 4000,
            progressDialogMinimumDisplayTimeInMilliseconds: 700);

        #endregion
    }
}
