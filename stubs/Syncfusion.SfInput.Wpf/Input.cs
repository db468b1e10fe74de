// Stand-in for Syncfusion.SfInput.Wpf (Syncfusion input controls; paid licence, not served): the
// suggesting text box with the members the code uses. Suggestions are the source items that the
// filter (or a case-insensitive "contains" on SearchItemPath) accepts. No rendering of its own. No
// licence logic.
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.Windows.Controls.Input")]

namespace Syncfusion.Windows.Controls.Input
{
    public enum AutoCompleteMode { None, Suggest, Append, SuggestAppend }
    public enum OccurrenceMode { None, FirstOccurrence, MultipleOccurrence }

    [Flags]
    public enum SuggestionMode { None = 0, StartsWith = 1, Begins = 2, Contains = 4, Fuzzy = 8, Custom = 16 }

    public delegate bool AutoCompleteFilterPredicate<T>(string search, T item);

    public class SuggestionBox : ListBox
    {
    }

    public class SfTextBoxExt : TextBox, IDisposable
    {
        public static readonly DependencyProperty AutoCompleteSourceProperty = DependencyProperty.Register(nameof(AutoCompleteSource), typeof(IEnumerable), typeof(SfTextBoxExt));
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(nameof(SelectedItem), typeof(object), typeof(SfTextBoxExt),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((SfTextBoxExt)d).SelectedItemChanged?.Invoke(d, e)));
        public static readonly DependencyProperty WatermarkTextProperty = DependencyProperty.Register(nameof(WatermarkText), typeof(string), typeof(SfTextBoxExt));
        public static readonly DependencyProperty IsSuggestionOpenProperty = DependencyProperty.Register(nameof(IsSuggestionOpen), typeof(bool), typeof(SfTextBoxExt),
            new PropertyMetadata(false, (d, e) => { if ((bool)e.NewValue) ((SfTextBoxExt)d).SuggestionPopupOpened?.Invoke(d, e); }));

        public IEnumerable AutoCompleteSource { get => (IEnumerable)GetValue(AutoCompleteSourceProperty); set => SetValue(AutoCompleteSourceProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public string WatermarkText { get => (string)GetValue(WatermarkTextProperty); set => SetValue(WatermarkTextProperty, value); }
        public bool IsSuggestionOpen { get => (bool)GetValue(IsSuggestionOpenProperty); set => SetValue(IsSuggestionOpenProperty, value); }
        public AutoCompleteMode AutoCompleteMode { get; set; }
        public SuggestionMode SuggestionMode { get; set; }
        public OccurrenceMode TextHighlightMode { get; set; }
        public bool AutoHighlightMatchedItem { get; set; }
        public bool ShowClearButton { get; set; }
        public bool ShowDropDownButton { get; set; }
        public bool ShowSuggestionsOnFocus { get; set; }
        public string SearchItemPath { get; set; }
        public AutoCompleteFilterPredicate<object> Filter { get; set; }
        public ObservableCollection<object> Suggestions { get; } = [];

        public event PropertyChangedCallback SuggestionPopupOpened;

        /// <summary>Raised when <see cref="SelectedItem"/> changes.</summary>
        public event PropertyChangedCallback SelectedItemChanged;

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            Suggestions.Clear();
            if (AutoCompleteSource == null || string.IsNullOrEmpty(Text)) return;
            foreach (var item in AutoCompleteSource)
                if (Filter?.Invoke(Text, item) ?? (ItemText(item)?.IndexOf(Text, StringComparison.CurrentCultureIgnoreCase) >= 0))
                    Suggestions.Add(item);
        }

        private string ItemText(object item) =>
            string.IsNullOrEmpty(SearchItemPath) ? item?.ToString() : item?.GetType().GetProperty(SearchItemPath)?.GetValue(item)?.ToString();

        public void Dispose()
        {
        }
    }
}
