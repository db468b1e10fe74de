// Stand-in for Syncfusion.Data (Syncfusion.Data.WPF), the data layer under the Syncfusion grid: the
// record view over a grid's ItemsSource. Only what the callers use; no licence logic.
using System.Collections;
using System.ComponentModel;

namespace Syncfusion.Data
{
    public class RecordEntry
    {
        public RecordEntry(object data) => Data = data;
        public object Data { get; }
    }

    /// <summary>The records of a grid's source, one entry per item, with a current item.</summary>
    public class CollectionViewAdv
    {
        public CollectionViewAdv(IEnumerable source)
        {
            SourceCollection = source;
            Refresh();
        }

        public IEnumerable SourceCollection { get; }
        public List<RecordEntry> Records { get; } = [];
        public object CurrentItem { get; set; }
        public object CurrentEditItem { get; set; }
        public bool IsAddingNew { get; set; }

        public void Refresh()
        {
            Records.Clear();
            var items = SourceCollection is IListSource listSource ? listSource.GetList() : SourceCollection;
            if (items == null) return;
            foreach (var item in items) Records.Add(new RecordEntry(item));
        }

        public void CommitEdit()
        {
            CurrentEditItem = null;
            IsAddingNew = false;
        }

        /// <summary>Reads the values of the records' columns or properties.</summary>
        public IPropertyAccessProvider GetPropertyAccessProvider() => new PropertyAccessProvider();
    }

    /// <summary>Reads a named value of a record.</summary>
    public interface IPropertyAccessProvider
    {
        object GetValue(object record, string propertyName);
    }

    /// <summary>A DataRowView's column, a dictionary's entry or else the record's public property of that name; null when there is none.</summary>
    internal class PropertyAccessProvider : IPropertyAccessProvider
    {
        public object GetValue(object record, string propertyName)
        {
            switch (record)
            {
                case null:
                    return null;
                case System.Data.DataRowView rowView:
                    return rowView.Row.Table.Columns.Contains(propertyName) ? rowView[propertyName] : null;
                case IDictionary dictionary:
                    return dictionary.Contains(propertyName) ? dictionary[propertyName] : null;
                default:
                    return record.GetType().GetProperty(propertyName)?.GetValue(record);
            }
        }
    }
}

namespace Syncfusion.Data.Extensions
{
    public static class EnumerableExtensions
    {
        public static System.Collections.ObjectModel.ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> source) => new(source);
    }
}
