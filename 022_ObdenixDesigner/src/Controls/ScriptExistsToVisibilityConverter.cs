/*
 * Shows an indicator when an event script collection, for either data or control events, holds at
 * least one script with text, and collapses it otherwise.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls
{
	[ValueConversion(typeof(bool), typeof(Visibility))]
	public class ScriptExistsToVisibilityConverter :  IValueConverter
	{
		public static ScriptExistsToVisibilityConverter Instance = new ScriptExistsToVisibilityConverter();
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Each cast yields null unless the value is that collection type. A value of neither
			// type, including null, falls through to Collapsed.
			var eventScriptDataInfoCollection = value as EventScriptInfoCollection<DataEventScriptInfo>;
			var eventScriptControlInfoCollection = value as EventScriptInfoCollection<ControlEventScriptInfo>;

			// Entries whose Script is null or empty do not count, so a collection holding only
			// blank scripts stays collapsed.
			if (eventScriptDataInfoCollection != null && eventScriptDataInfoCollection.Count > 0 && eventScriptDataInfoCollection.Any(e => !e.Script.IsNullOrEmpty()))
			{
				return Visibility.Visible;
			}

			if (eventScriptControlInfoCollection != null && eventScriptControlInfoCollection.Count > 0 &&  eventScriptControlInfoCollection.Any(e => !e.Script.IsNullOrEmpty()))
			{
				return Visibility.Visible;
			}

			return Visibility.Collapsed;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
