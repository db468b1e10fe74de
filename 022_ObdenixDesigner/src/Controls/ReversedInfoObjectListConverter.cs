/*
 * Presents an InfoObject collection in reverse order as a second observable collection that
 * follows the source. Convert builds the reversed copy and subscribes to the source's change
 * event. Each change clears and refills that copy, and the shared _reversedList field tells
 * CreateReversedList which list to fill.
 */
using Obdenix.Designer.DataModels;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace Obdenix.Designer.Controls
{
	[ValueConversion(typeof(ObservableCollection<InfoObject>), typeof(ObservableCollection<InfoObject>))]
	public class ReversedInfoObjectListConverter : MarkupExtension, IValueConverter
	{
		/// <summary>
		/// Returning itself lets the converter be written inline as a markup extension in a
		/// binding.
		/// </summary>
		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			return this;
		}

		private ObservableCollection<InfoObject> _reversedList;
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Each change event points this field back at the list made for its own source. A
			// value that is not this collection type throws on the cast below.
			var reversedList = new ObservableCollection<InfoObject>();
			_reversedList = reversedList;

			var data = (ObservableCollection<InfoObject>) value ;

			CreateReversedList(data);

			data.CollectionChanged += (s, e) => { _reversedList = reversedList; OnDataCollectionChanged(s, e); };

			return _reversedList;
		}

		private void OnDataCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Rebuilds the whole list rather than applying only the change. For example, source
			// a,b,c with d added becomes d,c,b,a.
			_reversedList.Clear();
			CreateReversedList((ObservableCollection<InfoObject>)sender);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		private void CreateReversedList(ObservableCollection<InfoObject> data)
		{
			for (int i = data.Count - 1; i >= 0; i--)
			{
				_reversedList.Add(data[i]);
			}
		}
	}
}
