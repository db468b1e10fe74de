using System;
using System.Threading.Tasks;
using Obdenix.Common;

namespace Obdenix
{
    /// <summary>
    /// Object extensions which can be used together with any objects.
    /// </summary>
    public static class ObjectExtensions
    {
        /// <summary>
        /// Throws <see cref="ArgumentNullException"/> with the given <paramref name="paramName"/> if <paramref name="value"/> is null.
        /// </summary>
        /// <param name="value">Value to check, if null means an exception will be thrown.</param>
        /// <param name="paramName">Name of the param.</param>
        public static void ThrowIfNull(this object value, string paramName)
        {
            // ThrowIfNull and the other guards return nothing and exist only to throw at the start
            // of a method.
            if (value == null)
            {
                throw new ArgumentNullException(paramName);
            }
        }

        /// <summary>
        /// Throws <see cref="ArgumentNullException"/> with the given <paramref name="paramName"/> if <paramref name="value"/> is null.
        /// </summary>
        /// <param name="value">Value to check, if null means an exception will be thrown.</param>
        /// <param name="paramName">Name of the param.</param>
        /// <param name="format">Format of the exception message.</param>
        /// <param name="args">Optional parameters to use filling the places holders in the format string.</param>
        public static void ThrowIfNull(this object value, string paramName, string format, params object[] args)
        {
            if (value == null)
            {
                // The message is built by ReplaceWith only on the throwing path, so the format
                // costs nothing when the value is present.
                throw new ArgumentNullException(paramName, format.ReplaceWith(args));
            }
        }

        /// <summary>
        /// Throws <see cref="ArgumentNullException"/> with the given <paramref name="paramName"/> if <paramref name="value"/> is null.
        /// </summary>
        /// <param name="value">Value to check, if null means an exception will be thrown.</param>
        /// <param name="paramName">Name of the param.</param>
        /// <param name="message">Message</param>
        public static void ThrowIfNull(this object value, string paramName, string message)
        {
            if (value == null)
            {
                throw new ArgumentNullException(paramName, message);
            }
        }

        /// <summary>
        /// Throws <see cref="ArgumentNullException"/> with the given <paramref name="paramName"/> if <paramref name="value"/> is null
        /// or <see cref="ArgumentException"/> if the value is not of the type.
        /// </summary>
        /// <param name="value">Value to check, if null means an exception will be thrown.</param>
        /// <param name="paramName">Name of the param.</param>
        public static void ThrowIfNotOfType<T>(this object value, string paramName)
        {
            if (value == null)
            {
                throw new ArgumentNullException(paramName);
            }

            // Exact type match: a subclass or an implementing type fails the check.
            if (value.GetType() != typeof(T))
            {
                throw new ArgumentException(Messages.Get("Extension_Invalid_Type"), paramName);
            }
        }

        /// <summary>
        /// Throws <see cref="ArgumentNullException"/> with the given <paramref name="paramName"/> if <paramref name="value"/> is null
        /// or <see cref="ArgumentException"/> if the value is not of one of the types.
        /// </summary>
        /// <param name="value">Value to check, if null means an exception will be thrown.</param>
        /// <param name="paramName">Name of the param.</param>
        public static void ThrowIfNotOfType<T1, T2>(this object value, string paramName)
        {
            if (value == null)
            {
                throw new ArgumentNullException(paramName);
            }

            // The value must be exactly T1 or T2. Derived types are rejected.
            if (value.GetType() != typeof(T1) && value.GetType() != typeof(T2))
            {
                throw new ArgumentException(Messages.Get("Extension_Invalid_Type"), paramName);
            }
        }

        /// <summary>
        /// Throws <see cref="ArgumentNullException"/> with the given <paramref name="paramName"/> if <paramref name="value"/> is null
        /// or <see cref="ArgumentException"/> if it is not of the given type.
        /// </summary>
        /// <typeparam name="T">Type to cast.</typeparam>
        /// <param name="value">Value to check, if null means an exception will be thrown.</param>
        /// <param name="paramName">Name of the param.</param>
        /// <returns>Value casted.</returns>
        public static T GetOrThrowIfNotOfType<T>(this object value, string paramName)
        {
            if (value == null)
            {
                throw new ArgumentNullException(paramName);
            }

            // Exact type match, so the cast below cannot fail.
            if (value.GetType() != typeof(T))
            {
                throw new ArgumentException(Messages.Get("Extension_Invalid_Type"), paramName);
            }

            return (T)value;
        }

        /// <summary>
        /// Throws <see cref="ArgumentNullException"/> with the given <paramref name="paramName"/> if <paramref name="value"/> is null.
        /// </summary>
        /// <param name="value">Value to check, if null means an exception will be thrown.</param>
        /// <param name="paramName">Name of the param.</param>
        /// <returns>Value given.</returns>
        public static T GetOrThrowIfNull<T>(this T value, string paramName) where T : class
        {
            // The class constraint keeps value types out, since they could never be null.
            if (value == null)
            {
                throw new ArgumentNullException(paramName);
            }
            return value;
        }

        /// <summary>
        /// Throws <see cref="ArgumentNullException"/> with the given <paramref name="paramName"/> if <paramref name="value"/> is null.
        /// </summary>
        /// <param name="value">Value to check, if null means an exception will be thrown.</param>
        /// <param name="paramName">Name of the param.</param>
        /// <param name="format">Format of the exception message.</param>
        /// <param name="args">Optional parameters to use filling the places holders in the format string.</param>
        /// <returns>Value given.</returns>
        public static T GetOrThrowIfNull<T>(this T value, string paramName, string format, params object[] args) where T : class
        {
            if (value == null)
            {
                throw new ArgumentNullException(paramName, format.ReplaceWith(args));
            }
            return value;
        }

        /// <summary>
        /// Throws <see cref="ArgumentNullException"/> with the given <paramref name="paramName"/> if <paramref name="value"/> is null.
        /// </summary>
        /// <param name="value">Value to check, if null means an exception will be thrown.</param>
        /// <param name="paramName">Name of the param.</param>
        /// <param name="message">Message.</param>
        /// <returns>Value given.</returns>
        public static T GetOrThrowIfNull<T>(this T value, string paramName, string message) where T : class
        {
            if (value == null)
            {
                throw new ArgumentNullException(paramName, message);
            }
            return value;
        }

        /// <summary>
        /// Throws <see cref="ArgumentOutOfRangeException"/> with the given <paramref name="paramName"/> if the given <paramref name="condition"/>
        /// has a value of true.
        /// </summary>
        /// <typeparam name="T">Type</typeparam>
        /// <param name="value">Value given.</param>
        /// <param name="condition">Condition <see cref="bool"/>.</param>
        /// <param name="paramName">Name of the parameter.</param>
        /// <returns>Value given.</returns>
        public static T GetOrThrowIfOutOfRange<T>(this T value, bool condition, string paramName)
        {
            // The condition is evaluated by the caller. This method only throws or passes the
            // value through.
            if (condition)
            {
                throw new ArgumentOutOfRangeException(paramName);
            }
            return value;
        }

        /// <summary>
        /// Throws <see cref="ArgumentOutOfRangeException"/> with the given <paramref name="paramName"/> if the given <paramref name="condition"/>
        /// has a value of true.
        /// </summary>
        /// <typeparam name="T">Type</typeparam>
        /// <param name="value">Value given.</param>
        /// <param name="condition">Condition <see cref="bool"/>.</param>
        /// <param name="paramName">Name of the parameter.</param>
        /// <param name="message">Message.</param>
        /// <returns>Value given.</returns>
        public static T GetOrThrowIfOutOfRange<T>(this T value, bool condition, string paramName, string message)
        {
            if (condition)
            {
                throw new ArgumentOutOfRangeException(paramName, message);
            }
            return value;
        }

        /// <summary>
        /// Throws <see cref="ArgumentOutOfRangeException"/> with the given <paramref name="paramName"/> if the given <paramref name="condition"/>
        /// has a value of true.
        /// </summary>
        /// <typeparam name="T">Type</typeparam>
        /// <param name="value">Value given.</param>
        /// <param name="condition">Condition <see cref="bool"/>.</param>
        /// <param name="paramName">Name of the parameter.</param>
        /// <param name="format">Format of the exception message.</param>
        /// <param name="args">Optional parameters to use filling the places holders in the format string.</param>
        /// <returns>Value given.</returns>
        public static T GetOrThrowIfOutOfRange<T>(this T value, bool condition, string paramName, string format, params object[] args)
        {
            // The format is expanded even when the condition is false, since the arguments are
            // evaluated before the call.
            return value.GetOrThrowIfOutOfRange(condition, paramName, format.ReplaceWith(args));
        }

        /// <summary>
        /// Throws the given exception type with the given message if the <paramref name="value"/> is null.
        /// </summary>
        /// <typeparam name="T">Type of the value.</typeparam>
        /// <typeparam name="TException">Type of the exception.</typeparam>
        /// <param name="value">Value given.</param>
        /// <param name="message">Message.</param>
        /// <returns>Value given.</returns>
        public static T GetOrThrowIfNull<T, TException>(this T value, string message) where T : class where TException : Exception
        {
            if (value == null)
            {
                // TException needs a public constructor that takes a single string. Otherwise
                // Activator throws MissingMethodException instead.
                throw (Exception)Activator.CreateInstance(typeof(TException), message);
            }
            return value;
        }

        /// <summary>
        /// Throws the given exception type with the given message if the <paramref name="value"/> is null.
        /// </summary>
        /// <typeparam name="T">Type of the value.</typeparam>
        /// <typeparam name="TException">Type of the exception.</typeparam>
        /// <param name="value">Value given.</param>
        /// <param name="format">Format of the exception message.</param>
        /// <param name="args">Optional parameters to use filling the places holders in the format string.</param>
        /// <returns>Value given.</returns>
        public static T GetOrThrowIfNull<T, TException>(this T value, string format, params object[] args) where T : class where TException : Exception
        {
            if (value == null)
            {
                // The same single-string constructor rule applies. The format is expanded only
                // when the value is null.
                throw (Exception)Activator.CreateInstance(typeof(TException), format.ReplaceWith(args));
            }
            return value;
        }

        /// <summary>
        /// Runs the action if the object is not null, otherwise nothing happens.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="value">Value.</param>
        /// <param name="action">Action to run.</param>
        public static void RunIfNotNull<T>(this T value, Action<T> action) where T : class
        {
            // A null action is ignored silently, just like a null value.
            if (value != null && action != null)
            {
                action(value);
            }
        }

        /// <summary>
        /// Runs the function with the return value if the object is not null, otherwise nothing happens.
        /// </summary>
        /// <typeparam name="T">Type of the value.</typeparam>
        /// <typeparam name="TResult">Type of the retur value of the function.</typeparam>
        /// <param name="value">Value.</param>
        /// <param name="action">Action to run.</param>
        /// <returns>Return value of the function.</returns>
        public static TResult RunIfNotNull<T, TResult>(this T value, Func<T, TResult> action) where T : class
        {
            if (value != null && action != null)
            {
                return action(value);
            }
            // A null value or function gives default(TResult), which is indistinguishable from a
            // function that returned it.
            return default(TResult);
        }

        /// <summary>
        /// Checks if the value is a numeric type.
        /// </summary>
        /// <param name="value">Value to check</param>
        /// <returns>True if numeric type, false if not</returns>
        public static bool IsNumericType(this object value)
        {
            // Convert.GetTypeCode on null gives Empty, so null returns false. Char, Boolean and
            // enums that are not boxed as their underlying type are not counted.
            switch (Convert.GetTypeCode(value))
            {
                case TypeCode.Byte:
                case TypeCode.SByte:
                case TypeCode.Int16:
                case TypeCode.Int32:
                case TypeCode.Int64:
                case TypeCode.UInt16:
                case TypeCode.UInt32:
                case TypeCode.UInt64:
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Tries the function in a try/catch clause, ignoring exceptions.
        /// </summary>
        /// <param name="value">Value object.</param>
        /// <param name="action">Function to run.</param>
        /// <returns>True on success.</returns>
        public static bool TryRun(this object value, Action action)
        {
            // value is only the extension receiver and is never used. The call works on null.
            return value.TryRun(action, null, true);
        }

        /// <summary>
        /// Tries the function in a try/catch clause, ignoring exceptions.
        /// </summary>
        /// <param name="value">Value object.</param>
        /// <param name="action">Function to run.</param>
        /// <param name="actionOnCatchedException">Action on catched exception.</param>
        /// <returns>True on success.</returns>
        public static bool TryRun(this object value, Action action, Action actionOnCatchedException)
        {
            // The exception is dropped before the parameterless callback is called.
            return value.TryRun(action, (e) => { actionOnCatchedException?.Invoke(); }, true);
        }

        /// <summary>
        /// Tries the function in a try/catch clause, ignoring exceptions.
        /// </summary>
        /// <param name="value">Value object.</param>
        /// <param name="action">Function to run.</param>
        /// <param name="actionOnCatchedException">Action on catched exception.</param>
        /// <returns>True on success.</returns>
        public static bool TryRun(this object value, Action action, Action<Exception> actionOnCatchedException)
        {
            return value.TryRun(action, actionOnCatchedException, true);
        }

        /// <summary>
        /// Tries the function in a try/catch clause, ignoring exceptions.
        /// </summary>
        /// <param name="value">Value object.</param>
        /// <param name="action">Function to run.</param>
        /// <param name="actionOnCatchedException">Action on catched exception.</param>
        /// <param name="logException">Boolean to determine if the exception should be logged.</param>
        /// <returns>True on success.</returns>
        public static bool TryRun(this object value, Action action, Action<Exception> actionOnCatchedException, bool logException)
        {
            // Every exception is caught, including those IsSafeException treats as critical. The
            // logException flag has no effect here.
            try
            {
                // A null action counts as success.
                if (action != null)
                    action();

                return true;
            }
            catch (Exception ex)
            {
                // If the callback throws, that exception escapes from TryRun.
                actionOnCatchedException?.Invoke(ex);
                return false;
            }
        }

        /// <summary>
        /// Tries the asynchronous function in a try/catch clause, ignoring exceptions.
        /// </summary>
        /// <param name="value">Value object.</param>
        /// <param name="function">Function to run.</param>
        /// <returns>True on success.</returns>
        public static Task<bool> TryRunAsync(this object value, Func<Task> function)
        {
            return value.TryRunAsync(function, null, true);
        }

        /// <summary>
        /// Tries the asynchronous function in a try/catch clause, ignoring exceptions.
        /// </summary>
        /// <param name="value">Value object.</param>
        /// <param name="function">Function to run.</param>
        /// <param name="actionOnCatchedException">Action on catched exception.</param>
        /// <returns>True on success.</returns>
        public static Task<bool> TryRunAsync(this object value, Func<Task> function, Action actionOnCatchedException)
        {
            return value.TryRunAsync(function, (e) => { actionOnCatchedException?.Invoke(); }, true);
        }

        /// <summary>
        /// Tries the asynchronous function in a try/catch clause, ignoring exceptions.
        /// </summary>
        /// <param name="value">Value object.</param>
        /// <param name="function">Function to run.</param>
        /// <param name="actionOnCatchedException">Action on catched exception.</param>
        /// <returns>True on success.</returns>
        public static Task<bool> TryRunAsync(this object value, Func<Task> function, Action<Exception> actionOnCatchedException)
        {
            return value.TryRunAsync(function, actionOnCatchedException, true);
        }

        /// <summary>
        /// Tries the asynchronous function in a try/catch clause, ignoring exceptions.
        /// </summary>
        /// <param name="value">Value object.</param>
        /// <param name="function">Function to run.</param>
        /// <param name="actionOnCatchedException">Action on catched exception.</param>
        /// <param name="logException">Boolean to determine if the exception should be logged.</param>
        /// <returns>True on success.</returns>
        public static async Task<bool> TryRunAsync(this object value, Func<Task> function, Action<Exception> actionOnCatchedException, bool logException)
        {
            try
            {
                // A null function, or one returning a null task, is handled differently. Null
                // counts as success, while a null task throws NullReferenceException and is
                // caught, giving false.
                if (function != null)
                    await function().ConfigureAwait(true);

                return true;
            }
            catch (Exception ex)
            {
                // The discard only references the unused flag.
                _ = logException;
                actionOnCatchedException?.Invoke(ex);
                return false;
            }
        }
    }
}
