using System.Windows;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer
{
	internal static class StyleExtensions
	{
		/// <summary>
		/// Converts the Style to a StyleInfo object.
		/// </summary>
		/// <param name="value"></param>
		/// <param name="name"></param>
		/// <returns></returns>
		public static StyleInfo ToStyleInfo(this Style value, string name)
		{
			// The name is checked before the style, so a null or empty name fails even when the
			// style is null.
			var result = new StyleInfo { Name = name.GetOrThrowIfNullOrEmpty(nameof(name)) };
			if (value != null)
			{
				foreach (Setter item in (value ?? new Style()).Setters)
				{
					// A setter with a null Value throws here. Values are flattened to their
					// ToString text, so complex values such as brushes keep only that text.
					result.Setters.Add(new StyleSetterInfo { Property = item.Property.Name, Value = item.Value.ToString() });
				}
			}
			return result;
		}
	}
}
