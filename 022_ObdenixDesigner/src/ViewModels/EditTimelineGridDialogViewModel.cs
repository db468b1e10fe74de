/*
 * Edits a list of timeline-grid value-to-color mappings that round-trips through a JSON binding
 * string: read in by the constructor, changed by add and delete, and written back by
 * GetBindingString.
 */
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.ViewModels
{
    internal class EditTimelineGridDialogViewModel : ViewModelBase
    {
        #region Properties

        #region BindingString

        public string BindingString { get; protected set; }
        #endregion

        #region Columns

        public ObservableCollection<TimelineGridValueToColorMapping> ValueToColors { get; protected set; }
        #endregion

        #endregion

        #region Constructors

        /// <summary>
        /// A blank string gives an empty list rather than a JSON parse.
        /// </summary>
        public EditTimelineGridDialogViewModel(string bindingString)
        {
            ObservableCollection<TimelineGridValueToColorMapping> columns = new ObservableCollection<TimelineGridValueToColorMapping>();
            if (!string.IsNullOrWhiteSpace(bindingString))
            {
                columns = JsonConvert.DeserializeObject<ObservableCollection<TimelineGridValueToColorMapping>>(bindingString);
            }

            ValueToColors = columns;
        }

        #endregion

        #region Methods

        public void AddColumn(TimelineGridValueToColorMapping column)
        {
            if (column == null)
                return;

            ValueToColors.Add(column);
        }

        /// <summary>
        /// Removes the first matching mapping; a mapping not present leaves the list as it was.
        /// </summary>
        public void DeleteColumn(TimelineGridValueToColorMapping column)
        {
            if (column == null)
                return;

            ValueToColors.Remove(column);
        }

        /// <summary>
        /// An empty list serializes to an empty string instead of "[]", and that empty string maps
        /// back to an empty list in the constructor, so the round trip holds.
        /// </summary>
        public string GetBindingString()
        {
            if (ValueToColors != null && ValueToColors.Count > 0)
            {
                return JsonConvert.SerializeObject(ValueToColors);
            }

            return string.Empty;
        }
        #endregion
    }
}
