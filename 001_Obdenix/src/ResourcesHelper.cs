using System;
using System.Collections;
using System.Globalization;
using System.Resources;
using Obdenix.Localization;

namespace Obdenix
{
	/// <summary>
	/// Provides functions to get values from resources.
	/// </summary>
	public static class ResourcesHelper
	{
		/// <summary>
		/// Gets the message of the specified resource key.
		/// </summary>
		/// <param name="resourceKey">Name of the resource.</param>
		/// <returns>If resource is found, value of it is returned, otherwise null.</returns>
		public static string GetValue(string resourceKey)
		{
			// Ermittelt den Wert des angegebenen Ressourcenschlüssels
			string resourceValue = Resources.ResourceManager.GetString(resourceKey, Localization.LocalizationManager.CurrentCulture);
			// An empty translation is treated like a missing one, so a key whose current-culture
			// value is empty also falls back to English.
			if (string.IsNullOrEmpty(resourceValue))
			{
				// Ermittelt den englischen Wert des angegebenen Ressourcenschlüssel
				CultureInfo cultureInfo = CultureInfo.GetCultureInfo("en-us");
				// May still be null when the key is unknown in English too; that null is returned
				// to the caller as is.
				resourceValue = Resources.ResourceManager.GetString(resourceKey, cultureInfo);
			}

			return resourceValue;
		}

		/// <summary>
		/// Gets the resource value of the specified resource key and formats it with the specified string format args
		/// </summary>
		/// <param name="resourceKey">The resource key.</param>
		/// <param name="arg">The format arg.</param>
		/// <returns>If resource is found, formatted value of it is returned, otherwise null.</returns>
		public static string GetValue(string resourceKey, object arg)
		{
			// Null or empty text is returned without formatting, so string.Format is never given a
			// null format string.
			string resourceValue = GetValue(resourceKey);
			if (string.IsNullOrEmpty(resourceValue))
			{
				return resourceValue;
			}
			// Uses the thread's current culture for numbers and dates, not
			// LocalizationManager.CurrentCulture. Throws FormatException if the text has a
			// placeholder above {0}.
			resourceValue = string.Format(resourceValue, arg);
			return resourceValue;
		}

		/// <summary>
		/// Gets the resource value of the specified resource key and formats it with the specified string format args
		/// </summary>
		/// <param name="resourceKey">The resource key.</param>
		/// <param name="arg1">The format arg1.</param>
		/// <param name="arg2">The format arg2.</param>
		/// <returns>If resource is found, formatted value of it is returned, otherwise null.</returns>
		public static string GetValue(string resourceKey, object arg1, object arg2)
		{
			string resourceValue = GetValue(resourceKey);
			if (string.IsNullOrEmpty(resourceValue))
			{
				return resourceValue;
			}
			resourceValue = string.Format(resourceValue, arg1, arg2);
			return resourceValue;
		}

		/// <summary>
		/// Gets the resource value of the specified resource key and formats it with the specified string format args
		/// </summary>
		/// <param name="resourceKey">The resource key.</param>
		/// <param name="arg1">The format arg1.</param>
		/// <param name="arg2">The format arg2.</param>
		/// <param name="arg3">The format arg3.</param>
		/// <returns>If resource is found, formatted value of it is returned, otherwise null.</returns>
		public static string GetValue(string resourceKey, object arg1, object arg2, object arg3)
		{
			string resourceValue = GetValue(resourceKey);
			if (string.IsNullOrEmpty(resourceValue))
			{
				return resourceValue;
			}
			resourceValue = string.Format(resourceValue, arg1, arg2, arg3);
			return resourceValue;
		}

		/// <summary>
		/// Gets the resource value of the specified resource key and formats it with the specified string format args
		/// </summary>
		/// <param name="resourceKey">The resource key.</param>
		/// <param name="arg1">The format arg1.</param>
		/// <param name="arg2">The format arg2.</param>
		/// <param name="arg3">The format arg3.</param>
		/// <param name="arg4">The format arg4.</param>
		/// <returns>If resource is found, formatted value of it is returned, otherwise null.</returns>
		public static string GetValue(string resourceKey, object arg1, object arg2, object arg3, object arg4)
		{
			string resourceValue = GetValue(resourceKey);
			if (string.IsNullOrEmpty(resourceValue))
			{
				return resourceValue;
			}
			resourceValue = string.Format(resourceValue, arg1, arg2, arg3, arg4);
			return resourceValue;
		}

		/// <summary>
		/// Gets the resource value of the specified resource key and formats it with the specified string format args
		/// </summary>
		/// <param name="resourceKey">The resource key.</param>
		/// <param name="arg1">The format arg1.</param>
		/// <param name="arg2">The format arg2.</param>
		/// <param name="arg3">The format arg3.</param>
		/// <param name="arg4">The format arg4.</param>
		/// <param name="arg5">The format arg5.</param>
		/// <returns>If resource is found, formatted value of it is returned, otherwise null.</returns>
		public static string GetValue(string resourceKey, object arg1, object arg2, object arg3, object arg4, object arg5)
		{
			string resourceValue = GetValue(resourceKey);
			if (string.IsNullOrEmpty(resourceValue))
			{
				return resourceValue;
			}
			resourceValue = string.Format(resourceValue, arg1, arg2, arg3, arg4, arg5);
			return resourceValue;
		}

		/// <summary>
		/// Gets the resource value of the specified resource key and formats it with the specified string format args
		/// </summary>
		/// <param name="resourceKey">The resource key.</param>
		/// <param name="formatArgs">The format args.</param>
		/// <returns>If resource is found, formatted value of it is returned, otherwise null.</returns>
		public static string GetValue(string resourceKey, object[] formatArgs)
		{
			string resourceValue = GetValue(resourceKey);
			if (string.IsNullOrEmpty(resourceValue))
			{
				return resourceValue;
			}
			// A null formatArgs array makes string.Format throw ArgumentNullException.
			resourceValue = string.Format(resourceValue, formatArgs);
			return resourceValue;
		}

		/// <summary>
		/// Gets the english resource for given resource key or value.
		/// </summary>
		/// <param name="value">The key or value.</param>
		/// <param name="englishValue">The english value.</param>
		/// <returns><c>true</c> when value was found, <c>false</c> otherwise.</returns>
		public static bool TryGetEnglishTranslation(string value, out string englishValue)
		{
			// In English the input is taken as already English and returned unchanged, whether it
			// is a key or a text. Only an exact en-US culture matches; "en" goes through the
			// lookup below.
			if (LocalizationManager.CurrentCulture.Equals(CultureInfo.GetCultureInfo("en-us")))
			{
				englishValue = value;
				return true;
			}

			// The set is loaded if needed, and a culture without texts of its own falls back to its
			// parent cultures.
			ResourceSet resourceSet = Resources.ResourceManager.GetResourceSet(LocalizationManager.CurrentCulture, true, true);
			// Empty input yields an empty string, never null, and false.
			if (string.IsNullOrEmpty(value))
			{
				englishValue = string.Empty;
				return false;
			}
			// No loaded set for this culture, so the input is handed back unchanged.
			if (resourceSet == null)
			{
				englishValue = value;
				return false;
			}
			// Linear scan over every entry. If two keys share the same translated text, the first
			// one enumerated decides the English result.
			foreach (DictionaryEntry itemPair in resourceSet)
			{
				string itemValue = itemPair.Value as string;
				if (itemValue != null)
				{
					string itemKey = itemPair.Key as string;
					// Case-sensitive comparison under the thread's current culture.
					if (itemKey != null && itemValue.Equals(value, StringComparison.CurrentCulture))
					{
						var englishCultureInfo = CultureInfo.GetCultureInfo("en-us");
						englishValue = Resources.ResourceManager.GetString(itemKey, englishCultureInfo);
						return true;
					}
				}
			}
			// Not found: the input comes back unchanged, so callers can use englishValue whatever
			// the result.
			englishValue = value;
			return false;
		}
	}
}
