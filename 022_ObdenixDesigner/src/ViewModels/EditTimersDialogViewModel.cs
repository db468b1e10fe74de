/*
 * Exposes a timer script collection to a dialog with add and delete helpers that skip null timers;
 * the collection is stored as given rather than cloned.
 */
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.ViewModels
{
    internal class EditTimersDialogViewModel : ViewModelBase
    {
        #region Constructors

        /// <summary>
        /// Chains with null, so Timers starts null when this constructor is used.
        /// </summary>
        public EditTimersDialogViewModel()
            : this(null)
        {
        }

        /// <summary>
        /// Initialized a new instance of the EditTimersDialogViewModel class.
        /// </summary>
        public EditTimersDialogViewModel(TimerScriptInfoCollection timers)
        {
            Timers = timers;
        }
        #endregion

        #region Properties

        public TimerScriptInfoCollection Timers { get; protected set; }
        #endregion

        #region Methods

        public void AddTimer(TimerScriptInfo timer)
        {
            if (timer == null)
                return;

            Timers.Add(timer);
        }

        public void DeleteTimer(TimerScriptInfo timer)
        {
            if (timer == null)
                return;

            Timers.Remove(timer);
        }
        #endregion
    }
}
