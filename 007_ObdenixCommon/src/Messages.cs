/*
 * Looks up message strings from the assembly's embedded resources using the invariant culture,
 * with a formatting overload built on the plain lookup.
 */
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace Obdenix.Common
{
	internal static class Messages
	{
		private static ResourceManager ResourceManager { get; } = new ResourceManager("Obdenix.Common.Strings", Assembly.GetExecutingAssembly());

		/// <summary>
		/// If the lookup throws, the key itself is returned, or "?" when the key is null.
		/// </summary>
		public static string Get(string key)
		{
			try
			{
				return ResourceManager.GetString(key, CultureInfo.InvariantCulture);
			}
			catch
			{
				return key ?? "?";
			}
		}

		public static string Get(string key, params object[] args)
		{
			return string.Format(CultureInfo.InvariantCulture, Get(key), args);
		}
	}
}
