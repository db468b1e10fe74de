/*
 * Turns a JSON array of table grid columns into an observable list that a dialog edits, built
 * either from a raw string or from a TableGridInfo's Columns text.
 */
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.ViewModels
{
    internal class EditTableGridColumnsDialogViewModel : ViewModelBase
    {
        #region Properties

        #region BindingString

        public string BindingString { get; protected set; }
        #endregion

        #region Columns

        public ObservableCollection<TableGridColumn> Columns { get; protected set; }
        #endregion

        #endregion

        #region Constructors

        /// <summary>
        /// A null, empty or whitespace-only string gives an empty collection instead of a JSON
        /// parse.
        /// </summary>
        public EditTableGridColumnsDialogViewModel(string bindingString)
        {
            ObservableCollection<TableGridColumn> columns = new ObservableCollection<TableGridColumn>();
            if (!string.IsNullOrWhiteSpace(bindingString))
            {
                columns = JsonConvert.DeserializeObject<ObservableCollection<TableGridColumn>>(bindingString);
            }

            Columns = columns;
        }

        /// <summary>
        /// Same parsing as the string constructor, taken from model.Columns; model itself must not
        /// be null, since its property is read directly.
        /// </summary>
        public EditTableGridColumnsDialogViewModel(TableGridInfo model)
        {
            ObservableCollection<TableGridColumn> columns = new ObservableCollection<TableGridColumn>();
            if (!string.IsNullOrWhiteSpace(model.Columns))
            {
                columns = JsonConvert.DeserializeObject<ObservableCollection<TableGridColumn>>(model.Columns);
            }

            Columns = columns;
        }
        #endregion

        #region Methods

        public void AddColumn(TableGridColumn column)
        {
            if (column == null)
                return;

            Columns.Add(column);
        }

        /// <summary>
        /// ObservableCollection.Remove drops only the first matching item and leaves the list
        /// unchanged when the column is not present.
        /// </summary>
        public void DeleteColumn(TableGridColumn column)
        {
            if (column == null)
                return;

            Columns.Remove(column);
        }
        #endregion
    }
}
