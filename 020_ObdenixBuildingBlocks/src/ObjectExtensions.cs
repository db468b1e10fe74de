using System;
using System.Reflection;
using System.Threading.Tasks;

namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Guards, null-conditional runners and exception-catching wrappers for any object.
    /// </summary>
    public static class ObjectExtensions
    {
        /// <summary>
        /// Indicates whether a specified object is <c>null</c>.
        /// and throws an <see cref="ArgumentNullException"/> that uses specified text as the message if so.
        /// </summary>
        /// <param name="value">Value type parameter.</param>
        /// <param name="paramName">The name of the parameter.</param>
        public static void ThrowIfNull(this object value, string paramName)
        {
            if (value == null)
                throw new ArgumentNullException(paramName);
        }

        /// <summary>
        /// Indicates if a specified object is <c>null</c>. and throws an <see cref="ArgumentNullException"/> that uses specified text as the message if so.
        /// </summary>
        /// <param name="value">Value type parameter.</param>
        /// <param name="paramName">The name of the parameter.</param>
        /// <param name="format">The exception message text.</param>
        /// <param name="args">The replacements for the exception message.</param>
        public static void ThrowIfNull(this object value, string paramName, string format, params object[] args)
        {
            // The message is built only after the null check fails, so the formatting cost is not
            // paid on the normal path.
            if (value == null)
                throw new ArgumentNullException(paramName, format.ReplaceWith(args));
        }

        /// <summary>
        /// Indicates if a specified object is <c>null</c>. and throws an <see cref="ArgumentNullException"/> that uses specified text as the message if so.
        /// </summary>
        /// <param name="value">Value type parameter.</param>
        /// <param name="paramName">The name of the parameter.</param>
        /// <param name="message">The exception message text.</param>
        public static void ThrowIfNull(this object value, string paramName, string message)
        {
            if (value == null)
                throw new ArgumentNullException(paramName, message);
        }

        /// <summary>
        /// Returns the specified object when it is of type T, otherwise throws an exception.
        /// </summary>
        /// <typeparam name="T">The type of the value.</typeparam>
        /// <param name="value">Value type parameter.</param>
        /// <param name="paramName">The name of the parameter.</param>
        /// <returns>Returns the value when the specified object is of type T, otherwise throws an exception.</returns>
        public static T GetOrThrowIfNotOfType<T>(this object value, string paramName)
        {
            if (value == null)
                throw new ArgumentNullException(paramName);

            // This is an exact type match: a subclass of T, or a class implementing an interface
            // T, is rejected.
            if (value.GetType() != typeof(T))
                throw new ArgumentException("Type is not valid.", paramName);

            return (T) value;
        }

        /// <summary>
        /// Returns the specified object when it is not <c>null</c>, otherwise throws an <see cref="ArgumentNullException"/>.
        /// </summary>
        /// <typeparam name="T">The type of the value.</typeparam>
        /// <param name="value">Value type parameter.</param>
        /// <param name="paramName">The name of the parameter.</param>
        /// <returns>Returns the value when the specified object is not <c>null</c>, otherwise throws an <see cref="ArgumentNullException"/>.</returns>
        public static T GetOrThrowIfNull<T>(this T value, string paramName) where T : class
        {
            if (value == null)
                throw new ArgumentNullException(paramName);

            return value;
        }

        /// <summary>
        /// Returns the specified object when it is not <c>null</c>, otherwise throws an <see cref="ArgumentNullException"/>.
        /// </summary>
        /// <typeparam name="T">The type of the value.</typeparam>
        /// <param name="value">Value type parameter.</param>
        /// <param name="paramName">The name of the parameter.</param>
        /// <param name="format">The exception message text.</param>
        /// <param name="args">The replacements for the exception message.</param>
        /// <returns>Returns the value when the specified object is not <c>null</c>, otherwise throws an <see cref="ArgumentNullException"/>.</returns>
        public static T GetOrThrowIfNull<T>(this T value, string paramName, string format, params object[] args) where T : class
        {
            if (value == null)
                throw new ArgumentNullException(paramName, format.ReplaceWith(args));

            return value;
        }

        /// <summary>
        /// Returns the specified object when it is not <c>null</c>, otherwise throws an <see cref="ArgumentNullException"/>.
        /// </summary>
        /// <typeparam name="T">The type of the value.</typeparam>
        /// <param name="value">Value type parameter.</param>
        /// <param name="paramName">The name of the parameter.</param>
        /// <param name="message">The exception message text.</param>
        /// <returns>Returns the value when the specified object is not <c>null</c>, otherwise throws an <see cref="ArgumentNullException"/>.</returns>
        public static T GetOrThrowIfNull<T>(this T value, string paramName, string message) where T : class
        {
            if (value == null)
                throw new ArgumentNullException(paramName, message);

            return value;
        }

        /// <summary>
        /// Returns the specified value if condition is not met, otherwise throws an <see cref="ArgumentOutOfRangeException"/>.
        /// </summary>
        /// <typeparam name="T">The type of the value.</typeparam>
        /// <param name="value">Value type parameter.</param>
        /// <param name="condition">The condition to determine the out of range operation.</param>
        /// <param name="paramName">The name of the parameter.</param>
        /// <returns>Returns the value when the condition is not met, otherwise throws an <see cref="ArgumentOutOfRangeException"/>.</returns>
        public static T GetOrThrowIfOutOfRange<T>(this T value, bool condition, string paramName)
        {
            // The condition is evaluated by the caller before this call, so the value is not
            // inspected here.
            if (condition)
                throw new ArgumentOutOfRangeException(paramName);

            return value;
        }

        /// <summary>
        /// Returns the specified value if condition is not met, otherwise throws an <see cref="ArgumentOutOfRangeException"/>.
        /// </summary>
        /// <typeparam name="T">The type of the value.</typeparam>
        /// <param name="value">Value type parameter.</param>
        /// <param name="condition">The condition to determine the out of range operation.</param>
        /// <param name="paramName">The name of the parameter.</param>
        /// <param name="message">The exception message text.</param>
        /// <returns>Returns the value when the condition is not met, otherwise throws an <see cref="ArgumentOutOfRangeException"/>.</returns>
        public static T GetOrThrowIfOutOfRange<T>(this T value, bool condition, string paramName, string message)
        {
            if (condition)
                throw new ArgumentOutOfRangeException(paramName, message);

            return value;
        }

        /// <summary>
        /// Returns the specified value if condition is not met, otherwise throws an <see cref="ArgumentOutOfRangeException"/>.
        /// </summary>
        /// <typeparam name="T">The type of the value.</typeparam>
        /// <param name="value">Value type parameter.</param>
        /// <param name="condition">The condition to determine the out of range operation.</param>
        /// <param name="paramName">The name of the parameter.</param>
        /// <param name="format">The exception message text.</param>
        /// <param name="args">The replacements for the exception message.</param>
        /// <returns>Returns the value when the condition is not met, otherwise throws an <see cref="ArgumentOutOfRangeException"/>.</returns>
        public static T GetOrThrowIfOutOfRange<T>(this T value, bool condition, string paramName, string format, params object[] args)
        {
            // Unlike the null guards, the message here is formatted on every call, even when
            // nothing is thrown.
            return value.GetOrThrowIfOutOfRange(condition, paramName, format.ReplaceWith(args));
        }

        /// <summary>
        /// Returns the specified object when it is not <c>null</c>, otherwise throws a <see cref="Exception"/>.
        /// </summary>
        /// <typeparam name="T">The type of the value.</typeparam>
        /// <typeparam name="TException">The type of the exception.</typeparam>
        /// <param name="value">Value type parameter.</param>
        /// <param name="message">The exception message text.</param>
        /// <returns>Returns the value when the specified object is not <c>null</c>, otherwise throws a <see cref="Exception"/>.</returns>
        public static T GetOrThrowIfNull<T, TException>(this T value, string message) where T : class where TException : Exception
        {
            // TException must have a public constructor that takes one string; otherwise Activator
            // throws MissingMethodException instead of the intended exception.
            if (value == null)
                throw (Exception)Activator.CreateInstance(typeof(TException), message);

            return value;
        }

        /// <summary>
        /// Returns the specified object when it is not <c>null</c>, otherwise throws a <see cref="Exception"/>.
        /// </summary>
        /// <typeparam name="T">The type of the value.</typeparam>
        /// <typeparam name="TException">The type of the exception.</typeparam>
        /// <param name="value">Value type parameter.</param>
        /// <param name="format">The exception message text.</param>
        /// <param name="args">The replacements for the exception message.</param>
        /// <returns>Returns the value when the specified object is not <c>null</c>, otherwise throws a <see cref="Exception"/>.</returns>
        public static T GetOrThrowIfNull<T, TException>(this T value, string format, params object[] args) where T : class where TException : Exception
        {
            // The message is formatted only when the value is null.
            if (value == null)
                throw (Exception)Activator.CreateInstance(typeof(TException), format.ReplaceWith(args));

            return value;
        }

        /// <summary>
        /// Indicates whether the specified object is a numeric type.
        /// </summary>
        /// <param name="value">The object to examine.</param>
        /// <returns>True if the type of obj is sbyte, byte, short, ushort, int, uint, long, ulong, float, double, or decimal; otherwise, false.</returns>
        public static bool IsNumericType(this object value)
        {
            // A null value has TypeCode Empty and gives false. Char, Boolean and any enum-free
            // non-primitive also give false, while an enum reports the TypeCode of its underlying
            // type and so gives true.
            TypeCode typeCode = Convert.GetTypeCode(value);
            switch (typeCode)
            {
                case TypeCode.Byte:
                case TypeCode.SByte:
                case TypeCode.UInt16:
                case TypeCode.UInt32:
                case TypeCode.UInt64:
                case TypeCode.Int16:
                case TypeCode.Int32:
                case TypeCode.Int64:
                case TypeCode.Decimal:
                case TypeCode.Double:
                case TypeCode.Single:                    
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Runs an action of an object, if the object is not <c>null</c>.
        /// </summary>
        /// <typeparam name="T">The type of the value.</typeparam>
        /// <param name="value">The value to run the action on.</param>
        /// <param name="action">The action to run.</param>
        public static void Run<T>(this T value, Action<T> action) where T : class
        {
            // A null value or a null action is skipped without any signal; RunIfNotNull reports
            // which happened.
            if (value != null && action != null)
                action(value);
        }

        /// <summary>
        /// Runs an action of an object, if the object is not <c>null</c>.
        /// </summary>
        /// <typeparam name="T">The type of the value.</typeparam>
        /// <param name="value">The value to run the action on.</param>
        /// <param name="action">The action to run.</param>
        /// <returns>True, if the value was not <c>null</c>, otherwise false.</returns>
        public static bool RunIfNotNull<T>(this T value, Action<T> action) where T : class
        {
            // The result depends only on value, so a null action still returns true.
            if (value != null)
            {
                action?.Invoke(value);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs a function of an object, if the object is not <c>null</c>.
        /// </summary>
        /// <typeparam name="T">The type of the value.</typeparam>
        /// <typeparam name="TResult">The type of the function result.</typeparam>
        /// <param name="value">The value to run the function on.</param>
        /// <param name="action">The function to run.</param>
        /// <returns>The result of the function or default value if value was <c>null</c>.</returns>
        public static TResult RunIfNotNull<T, TResult>(this T value, Func<T, TResult> action) where T : class
        {
            // A null value or a null function both give default(TResult), so null and 0 can mean
            // either "not run" or a real result.
            if (value != null && action != null)
                return action(value);

            return default;
        }

        /// <summary>
        /// Runs an action and catches possible exceptions and log them.
        /// <para>The action will not be executed if the value of the object is <c>null</c>.</para>
        /// </summary>
        /// <param name="value">The value of which an action should be executed.</param>
        /// <param name="action">The action to run.</param>
        /// <returns>True if executed action had no exception, otherwise false.</returns>
        public static bool TryRun(this object value, Action action)
        {
            // Despite the summary, value is never checked here, so the action runs even when value
            // is null; only the TryRunIfNotNull overloads skip on null. Errors are logged.
            return value.TryRun(action, default(Action<Exception>));
        }

        /// <summary>
        /// Runs an action and catches possible exceptions and log them.
        /// </summary>
        /// <param name="value">The value of which an action should be executed.</param>
        /// <param name="action">The action to run.</param>
        /// <param name="actionOnCatchedException">The action that will be called if an exception was catched.</param>
        /// <returns>True if executed action had no exception, otherwise false.</returns>
        public static bool TryRun(this object value, Action action, Action actionOnCatchedException)
        {
            // The handler drops the exception and calls the parameterless callback; logging stays
            // on.
            return value.TryRun(
                action, 
                (e) =>
                {
                    actionOnCatchedException?.Invoke();
                }, 
                true);
        }

        /// <summary>
        /// Runs an action and catches possible exceptions and log them.
        /// </summary>
        /// <param name="value">The value of which an action should be executed.</param>
        /// <param name="action">The action to run.</param>
        /// <param name="actionOnCatchedException">The action that will be called if an exception was catched.</param>
        /// <returns>True if executed action had no exception, otherwise false.</returns>
        public static bool TryRun(this object value, Action action, Action<Exception> actionOnCatchedException)
        {
            return value.TryRun(action, actionOnCatchedException, true);
        }

        /// <summary>
        /// Runs an action and catches possible exceptions.
        /// </summary>
        /// <param name="value">The value of which an action should be executed.</param>
        /// <param name="action">The action to run.</param>
        /// <param name="actionOnCatchedException">The action that will be called if an exception was catched.</param>
        /// <param name="logException">If <c>true</c> an exception will also be logged at <see cref="LogHelper"/> if catched.</param>
        /// <returns>True if executed action had no exception, otherwise false.</returns>
        public static bool TryRun(this object value, Action action, Action<Exception> actionOnCatchedException, bool logException)
        {
            // A null action counts as success and returns true.
            try
            {
                action?.Invoke();
                return true;
            }
            catch (Exception exc)
            {
                // The error is logged before the callback runs, so it is recorded even if the
                // callback throws; an exception from the callback itself is not caught.
                if (logException)
                    LogHelper.Error(exc);

                actionOnCatchedException?.Invoke(exc);

                return false;
            }
        }

        /// <summary>
        /// The async variant of TryRun; errors are logged and no callback is called.
        /// </summary>
        public static Task<bool> TryRunAsync(this object value, Func<Task> function)
        {
            return value.TryRunAsync(function, default(Action<Exception>));
        }


        /// <summary>
        /// The handler drops the exception and calls the parameterless callback; logging stays on.
        /// </summary>
        public static Task<bool> TryRunAsync(this object value, Func<Task> function, Action actionOnCatchedException)
        {
            return value.TryRunAsync(
                function,
                (e) =>
                {
                    actionOnCatchedException?.Invoke();
                },
                true);
        }

        /// <summary>
        /// Logging stays on.
        /// </summary>
        public static Task<bool> TryRunAsync(this object value, Func<Task> function, Action<Exception> actionOnCatchedException)
        {
            return value.TryRunAsync(function, actionOnCatchedException, true);
        }

        /// <summary>
        /// Exceptions thrown while starting the function or while awaiting it are both caught here.
        /// </summary>
        public static async Task<bool> TryRunAsync(this object value, Func<Task> function, Action<Exception> actionOnCatchedException, bool logException)
        {
            try
            {
                // A null function makes the await target null, which throws
                // NullReferenceException; it is caught below, so this returns false, unlike the
                // synchronous TryRun.
                await (function?.Invoke());
                return true;
            }
            catch (Exception exc)
            {
                if (logException)
                    LogHelper.Error(exc);

                // The callback runs after the await, on the caller's synchronization context when
                // there is one.
                actionOnCatchedException?.Invoke(exc);
                return false;
            }
        }     
        
        /// <summary>
        /// Runs an action and catches possible exceptions and log them, if the value of that value is not <c>null</c>.
        /// <para>The action will not run if the object value is <c>null</c>.</para>
        /// <para>Also the action will not invoked if the objects value is <c>null</c>.</para>
        /// </summary>
        /// <param name="value">The value of which an action should be executed.</param>
        /// <param name="action">The action to run.</param>
        /// <returns>True if value was not <c>null</c> and executed action had no exception, otherwise false.</returns>
        public static bool TryRunIfNotNull(this object value, Action action)
        {
            // A null value gives false without running the action, so false does not always mean
            // an exception occurred.
            return value == null ? false : value.TryRun(action);
        }

        /// <summary>
        /// Runs an action and catches possible exceptions and log them, if the value of that value is not <c>null</c>.
        /// <para>The action will not run if the object value is <c>null</c>.</para>
        /// <para>Also the action will not invoked if the objects value is <c>null</c>.</para>
        /// </summary>
        /// <param name="value">The value of which an action should be executed.</param>
        /// <param name="action">The action to run.</param>
        /// <param name="actionOnCatchedException">The action that will be called if an exception was catched.</param>
        /// <returns>True if value was not <c>null</c> and executed action had no exception, otherwise false.</returns>
        public static bool TryRunIfNotNull(this object value, Action action, Action<Exception> actionOnCatchedException)
        {
            // A null value gives false without running the action.
            return value == null ? false : value.TryRun(action, actionOnCatchedException);
        }

        /// <summary>
        /// Runs an action and catches possible exceptions, if the value of that value is not <c>null</c>.
        /// <para>The action will not run if the object value is <c>null</c>.</para>
        /// </summary>
        /// <param name="value">The value of which an action should be executed.</param>
        /// <param name="action">The action to run.</param>
        /// <param name="actionOnCatchedException">The action that will be called if an exception was catched.</param>
        /// <param name="logException">If <c>true</c> an exception will also be logged at <see cref="LogHelper"/> if catched.</param>
        /// <returns>True if value was not <c>null</c> and executed action had no exception, otherwise false.</returns>
        public static bool TryRunIfNotNull(this object value, Action action, Action<Exception> actionOnCatchedException, bool logException)
        {
            // A null value gives false without running the action.
            return value == null ? false : value.TryRun(action, actionOnCatchedException, logException);
        }

        /// <summary>
        /// Determines whether an attribute with the specified type is defined to a specified type of object.
        /// </summary>
        /// <typeparam name="T">The type of the searched attribute.</typeparam>
        /// <param name="value">The object to search if an attribute of type T is defined.</param>
        /// <returns>True if an attribute of type T is defined, otherwise false.</returns>
        public static bool IsAttributeDefined<T>(this object value) where T : Attribute
        {
            // The search uses the runtime type of the value, not its static type.
            return value.IsAttributeDefined(out T _);
        }

        /// <summary>
        /// Determines whether an attribute with the specified type is defined to a specified type of object.
        /// </summary>
        /// <typeparam name="T">The type of the searched attribute.</typeparam>
        /// <param name="value">The object to search if an attribute of type T is defined.</param>
        /// <param name="attribute">The attribute instance if sucessfully found, otherwise the value will be null.</param>
        /// <returns>True if an attribute of type T is defined, otherwise false.</returns>
        public static bool IsAttributeDefined<T>(this object value, out T attribute) where T : Attribute
        {
            // A null value gives false. GetCustomAttribute throws AmbiguousMatchException if
            // several T attributes are on the type, and it searches base classes too.
            attribute = value == null ? null : value.GetType().GetCustomAttribute<T>();
            return attribute != null;
        }
    }
}
