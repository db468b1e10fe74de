/*
 * Holds the control event scripts that an events dialog edits: the collection returned by Clone on
 * the given one, or a new empty collection when null is given, which is what the parameterless
 * constructor produces.
 */
namespace Obdenix.Designer.ViewModels
{
    using Obdenix.Designer.Core;
    using Obdenix.Designer.DataModels;

    /// <summary>
    /// A view model implementing the <see cref="EditEventsDialog"/> interface.
    /// </summary>
    internal class EditEventsDialogViewModel : ViewModelBase
    {
        #region Properties
        public EventScriptInfoCollection<ControlEventScriptInfo> Events { get; protected set; }
        #endregion

        #region Constructor

        /// <summary>
        /// Create a instance of the event view model.
        /// </summary>
        public EditEventsDialogViewModel() : this(null)
        {
        }

        public EditEventsDialogViewModel(EventScriptInfoCollection<ControlEventScriptInfo> events)
        {
            Events = events?.Clone() as EventScriptInfoCollection<ControlEventScriptInfo> ?? new EventScriptInfoCollection<ControlEventScriptInfo>();
        }
        #endregion

        #region Methods

        public void UpdateEvent(int index, ControlEventScriptInfo evt)
        {
            // A null event leaves the entry unchanged; the index is passed straight to the
            // collection's indexer.
            if (evt != null)
            {
                Events[index] = evt;
            }
        }
        #endregion
    }
}
