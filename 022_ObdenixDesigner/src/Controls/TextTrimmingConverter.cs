/*
 * Produces the shortened display text for a property editor from a multi-binding. An
 * IPropertyEditorValueTextReplacement anywhere among the inputs supplies the text; otherwise the
 * first input's string or ToString is used. The result goes through DesignerBinding.ShortenValue.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Obdenix.Localization;

namespace Obdenix.Designer.Controls
{
	[ValueConversion(typeof(string), typeof(string))]
	public class TextTrimmingConverter : IMultiValueConverter
	{
		public static TextTrimmingConverter Instance = new TextTrimmingConverter();

		#region IValueConverter

		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			// Fewer than two bound values yield empty text.
			if (values.Length < 2)
			{
				return string.Empty;
			}

			object controlType = values[1]; // we need this

			string valueText = string.Empty;
			if (TryGetValueText(values, out string? tempValueText))
			{
        valueText = tempValueText ?? string.Empty;
			}
			else if (values[0] is string)
			{
        valueText = values[0] as string ?? string.Empty;
			}
			else
			{
        valueText = values[0]?.ToString() ?? string.Empty;
			}

			return DesignerBinding.ShortenValue(valueText);
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			// This is called only when the TargetText changes.
			// No need to implement here
			return new object[] { value };
		}

		/// <summary>
		/// The first replacement found in input order wins, and its ValueText may be null, which
		/// becomes empty text.
		/// </summary>
		private bool TryGetValueText(object[] values, out string? valueText)
		{
			valueText = null;
			foreach (object value in values)
			{
				if (value is IPropertyEditorValueTextReplacement replacement)
				{
					valueText = replacement.ValueText;
					return true;
				}
			}

			return false;
		}

		#endregion
	}
}
