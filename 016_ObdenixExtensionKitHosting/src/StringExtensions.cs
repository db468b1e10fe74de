using System;
using System.Globalization;

namespace Obdenix.ExtensionKit.Hosting
{
	/// <summary>
	/// Empty and blank strings throw ArgumentNullException here, not ArgumentException, so callers
	/// catching the latter will miss them.
	/// </summary>
	internal static class StringExtensions
	{
		/// <summary>
		/// Checks whether a string value is <c>null</c> or empty and throws an exception, if 
		/// <paramref name="value"/> is <c>null</c> or empty.
		/// </summary>
		/// <param name="value">
		/// The string value to check.
		/// </param>
		/// <param name="paramName">
		/// The name of the parameter to check.
		/// </param>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="value"/> is <c>null</c> or an empty.
		/// </exception>
		public static void ThrowIfNullOrEmpty(this string value, string paramName)
		{
			if (string.IsNullOrEmpty(value))
				throw new ArgumentNullException(paramName);
		}

		/// <summary>
		/// Checks whether a string value is <c>null</c>, empty or consists only of white-space
		/// characters and throws an exception, if <paramref name="value"/> is <c>null</c>, empty
		/// or consists of only white-space characters.
		/// </summary>
		/// <param name="value">
		/// The string value to check.
		/// </param>
		/// <param name="paramName">
		/// The name of the parameter to check.
		/// </param>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="value"/> is <c>null</c>, empty or only consists of white-space characters.
		/// </exception>
		public static void ThrowIfNullOrWhiteSpace(this string value, string paramName)
		{
			if (string.IsNullOrWhiteSpace(value))
				throw new ArgumentNullException(paramName);
		}

		/// <summary>
		/// Checks whether a string value is <c>null</c>, empty or consists only of white-space
		/// characters and throws an exception, if <paramref name="value"/> is <c>null</c>, empty
		/// or consists of only white-space characters.
		/// </summary>
		/// <param name="value">
		/// The string value to check.
		/// </param>
		/// <param name="paramName">
		/// The name of the parameter to check.
		/// </param>
		/// <param name="message">
		/// The exception message.
		/// </param>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="value"/> is <c>null</c>, empty or consists of only white-space characters.
		/// </exception>
		public static void ThrowIfNullOrWhiteSpace(this string value, string paramName, string message)
		{
			if (string.IsNullOrWhiteSpace(value))
				throw new ArgumentNullException(paramName, message);
		}

		/// <summary>
		/// Checks whether a string value is <c>null</c>, empty or consists only of white-space
		/// characters and throws an exception, if <paramref name="value"/> is <c>null</c>, empty
		/// or consists of only white-space characters.
		/// </summary>
		/// <param name="value">
		/// The string value to check.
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
		/// <paramref name="value"/> is <c>null</c>, empty or consists of only white-space characters.
		/// </exception>
		public static void ThrowIfNullOrWhiteSpace(this string value, string paramName, string format, params object[] args)
		{
			if (string.IsNullOrWhiteSpace(value))
				throw new ArgumentNullException(paramName, format.ReplaceWith(args));
		}

		/// <summary>
		/// Gets a string value if it is not <c>null</c>, otherwise an exception is thrown.
		/// </summary>
		/// <param name="value">
		/// The string value to check for <c>null</c>.
		/// </param>
		/// <param name="name">
		/// The name of the parameter to check.
		/// </param>
		/// <returns>
		/// The specified string value, if it isn't <c>null</c>.
		/// </returns>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="value"/> is <c>null</c>.
		/// </exception>
		public static string GetOrThrowIfNullOrEmpty(this string value, string name)
		{
			// Only null and "" are rejected; a string of spaces passes.
			if (value.IsNullOrEmpty())
				throw new ArgumentNullException(name);
			else
				return value;
		}

		/// <summary>
		/// Gets a string value if it is not <c>null</c>, otherwise an exception is thrown.
		/// </summary>
		/// <param name="value">
		/// The string value to check for <c>null</c>.
		/// </param>
		/// <param name="name">
		/// The name of the parameter to check.
		/// </param>
		/// <returns>
		/// The specified string value, if it isn't <c>null</c>.
		/// </returns>
		/// <param name="message">
		/// The exception message.
		/// </param>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="value"/> is <c>null</c>.
		/// </exception>
		public static string GetOrThrowIfNullOrEmpty(this string value, string name, string message)
		{
			if (value.IsNullOrEmpty())
				throw new ArgumentNullException(name, message);
			else
				return value;
		}

		/// <summary>
		/// Gets a string value if it is not <c>null</c>, otherwise an exception is thrown.
		/// </summary>
		/// <param name="value">
		/// The string value to check for <c>null</c>.
		/// </param>
		/// <param name="name">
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
		/// The specified string value, if it isn't <c>null</c>.
		/// </returns>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="value"/> is <c>null</c>.
		/// </exception>
		public static string GetOrThrowIfNullOrEmpty(this string value, string name, string format, params object[] args)
		{
			if (value.IsNullOrEmpty())
				throw new ArgumentNullException(name, format.ReplaceWith(args));
			else
				return value;
		}

		/// <summary>
		/// Gets a string value if it is not <c>null</c> or empty or consists of only white-space
		/// characters, otherwise an exception is thrown.
		/// </summary>
		/// <param name="value">
		/// The string value to check for <c>null</c> or empty or consists of only white-space
		/// characters.
		/// </param>
		/// <param name="paramName">
		/// The name of the parameter to check.
		/// </param>
		/// <returns>
		/// The specified string value, if it isn't <c>null</c> or empty or consists of only 
		/// white-space characters.
		/// </returns>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="value"/> is <c>null</c>, empty or consists of only white-space characters.
		/// </exception>
		public static string GetOrThrowIfNullOrWhiteSpace(this string value, string paramName)
		{
			// Unlike GetOrThrowIfNullOrEmpty, strings made only of white space are rejected too.
			if (value.IsNullOrWhiteSpace())
				throw new ArgumentNullException(paramName);
			else
				return value;
		}

		/// <summary>
		/// Gets a string value if it is not <c>null</c> or empty or consists of only white-space
		/// characters, otherwise an exception is thrown.
		/// </summary>
		/// <param name="value">
		/// The string value to check for <c>null</c> or empty or consists of only white-space
		/// characters.
		/// </param>
		/// <param name="paramName">
		/// The name of the parameter to check.
		/// </param>
		/// <param name="message">
		/// The exception message.
		/// </param>
		/// <returns>
		/// The specified string value, if it isn't <c>null</c> or empty or consists of only 
		/// white-space characters.
		/// </returns>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="value"/> is <c>null</c>, empty or consists of only white-space characters.
		/// </exception>
		public static string GetOrThrowIfNullOrWhiteSpace(this string value, string paramName, string message)
		{
			if (value.IsNullOrWhiteSpace())
				throw new ArgumentNullException(paramName, message);
			else
				return value;
		}

		/// <summary>
		/// Checks whether the specified string is <c>null</c> or empty ("").
		/// </summary>
		/// <param name="value">The string to check.</param>
		/// <returns>
		/// <c>true</c> if the specified value is <c>null</c> or empty ("") otherwise <c>false</c>.
		/// </returns>
		public static bool IsNullOrEmpty(this string value)
		{
			return string.IsNullOrEmpty(value);
		}

		/// <summary>
		/// Checks whether the specified string is <c>null</c>, empty ("") or contains only 
		/// white-space characters.
		/// </summary>
		/// <param name="value">The string to check.</param>
		/// <returns>
		/// <c>true</c> if the specified value is <c>null</c> or empty ("") or on empty 
		/// ("") or contains only white-space characters otherwise <c>false</c>.
		/// </returns>
		public static bool IsNullOrWhiteSpace(this string value)
		{
			return string.IsNullOrWhiteSpace(value);
		}

		/// <summary>
		/// Checks whether the specified string is not <c>null</c> or empty ("").
		/// </summary>
		/// <param name="value">The string to check.</param>
		/// <returns>
		/// <c>true</c> if the specified value is not <c>null</c> or empty ("") otherwise <c>false</c>.
		/// </returns>
		public static bool IsNotNullOrEmpty(this string value)
		{
			return !string.IsNullOrEmpty(value);
		}

		/// <summary>
		/// Checks whether the specified string is not <c>null</c> or empty ("") or contains no 
		/// white-space characters.
		/// </summary>
		/// <param name="value">The string to check.</param>
		/// <returns>
		/// <c>true</c> if the specified value is not <c>null</c> or empty ("") or contains no 
		/// white-space characters otherwise <c>false</c>.
		/// </returns>
		public static bool IsNotNullOrWhiteSpace(this string value)
		{
			return !string.IsNullOrWhiteSpace(value);
		}

		/// <summary>
		/// Replaces the format items in a specified string with the string representation of
		/// corresponding objects in a specified array.
		/// </summary>
		/// <param name="value">A composite format string.</param>
		/// <param name="args">
		/// An object array that contains zero or more objects to format.
		/// </param>
		/// <returns>
		/// A copy of <paramref name="value"/> in which the format items have been replaced by the
		/// string representation of the corresponding objects in <paramref name="args" />.
		/// </returns>
		public static string ReplaceWith(this string value, params object[] args)
		{
			// Formatting uses the invariant culture, so numbers and dates in messages look the
			// same on every machine.
			if (!value.IsNullOrWhiteSpace())
				return string.Format(CultureInfo.InvariantCulture, value, args);
			else
				return value;
		}
	}
}
