using System;

namespace Obdenix.ExtensionKit.Hosting
{
	/// <summary>
	/// These guards throw ArgumentNullException only for null; other values pass through unchanged.
	/// </summary>
	internal static class ObjectExtensions
	{
		/// <summary>
		/// Checks whether a value is <c>null</c> and throws an exception, if <paramref name="value"/>
		/// is <c>null</c>.
		/// </summary>
		/// <param name="value">
		/// The value to check.
		/// </param>
		/// <param name="paramName">
		/// The name of the parameter to check.
		/// </param>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="value"/> is <c>null</c>.
		/// </exception>
		public static void ThrowIfNull(this object value, string paramName)
		{
			if (value == null)
				throw new ArgumentNullException(paramName);
		}

		/// <summary>
		/// Checks whether a value is <c>null</c> and throws an exception, if <paramref name="value"/>
		/// is <c>null</c>.
		/// </summary>
		/// <param name="value">
		/// The value to check.
		/// </param>
		/// <param name="paramName">
		/// The name of the parameter to check.
		/// </param>
		/// <param name="format">
		/// A composite format string of the exception message. If empty or <c>null</c> the exception
		/// contains no message.
		/// </param>
		/// <param name="args">
		/// An object array that contains one or more objects to replace the placeholders for
		/// replacement fields in the exception message.
		/// </param>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="value"/> is <c>null</c>.
		/// </exception>
		public static void ThrowIfNull(this object value, string paramName, string format, params object[] args)
		{
			// The message is formatted only when it is thrown, so format arguments that are costly
			// to build are still built on every call.
			if (value == null)
				throw new ArgumentNullException(paramName, format.ReplaceWith(args));
		}

		/// <summary>
		/// Throws an exception if the specified value is <c>null</c>.
		/// </summary>
		/// <param name="value">
		/// The value to check for <c>null</c>.
		/// </param>
		/// <param name="paramName">The name of the parameter.</param>
		/// <param name="message">The exception message string.</param>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="value"/> is <c>null</c>.
		/// </exception>
		public static void ThrowIfNull(this object value, string paramName, string message)
		{
			if (value == null)
				throw new ArgumentNullException(paramName, message);
		}

		/// <summary>
		/// Gets a value if it is not <c>null</c>, otherwise an exception is thrown.
		/// </summary>
		/// <typeparam name="T">The type of the value to check.</typeparam>
		/// <param name="value">
		/// The value to check for <c>null</c>.
		/// </param>
		/// <param name="paramName">
		/// The name of the parameter to check.
		/// </param>
		/// <returns>
		/// The specified value, if it isn't <c>null</c>.
		/// </returns>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="value"/> is <c>null</c>.
		/// </exception>
		public static T GetOrThrowIfNull<T>(this T value, string paramName)
			where T : class
		{
			if (value == null)
				throw new ArgumentNullException(paramName);
			else
				return value;
		}

		/// <summary>
		/// Gets a value if it is not <c>null</c>, otherwise an exception is thrown.
		/// </summary>
		/// <typeparam name="T">The type of the value to check.</typeparam>
		/// <param name="value">
		/// The value to check for <c>null</c>.
		/// </param>
		/// <param name="paramName">
		/// The name of the parameter to check.
		/// </param>
		/// <param name="format">
		/// A composite format string of the exception message. If empty or <c>null</c> the exception
		/// contains no message.
		/// </param>
		/// <param name="args">
		/// An object array that contains one or more objects to replace the placeholders for
		/// replacement fields in the exception message.
		/// </param>
		/// <returns>
		/// The specified value, if it isn't <c>null</c>.
		/// </returns>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="value"/> is <c>null</c>.
		/// </exception>
		public static T GetOrThrowIfNull<T>(this T value, string paramName, string format, params object[] args)
			where T : class
		{
			// A blank format string reaches ArgumentNullException as is, with no formatting.
			if (value == null)
				throw new ArgumentNullException(paramName, format.ReplaceWith(args));
			else
				return value;
		}

		/// <summary>
		/// Gets a value if it is not <c>null</c>, otherwise an exception is thrown.
		/// </summary>
		/// <typeparam name="T">The type of the value to check.</typeparam>
		/// <param name="value">
		/// The value to check for <c>null</c>.
		/// </param>
		/// <param name="paramName">The name of the parameter.</param>
		/// <param name="message">The exception message string.</param>
		/// <returns>
		/// The specified value, if it isn't <c>null</c>.
		/// </returns>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="value"/> is <c>null</c>.
		/// </exception>
		public static T GetOrThrowIfNull<T>(this T value, string paramName, string message)
			where T : class
		{
			if (value == null)
				throw new ArgumentNullException(paramName, message);
			else
				return value;
		}
	}
}
