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
    }
}

namespace Syncfusion.Data.Extensions
{
    public static class EnumerableExtensions
    {
        public static System.Collections.ObjectModel.ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> source) => new(source);
    }
}
