/*
 * Extension helpers on Page that compute a merged size and run synchronous or asynchronous
 * delegates, routing any exception to an optional handler instead of letting it propagate. None of
 * the methods read the page itself; it only anchors the extension call.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Linq;
using System.Linq.Expressions;
using System.Net.NetworkInformation;
using System.Security.Cryptography;

using Obdenix;
using Obdenix.Common;
using Obdenix.ExtensionKit;
using Obdenix.Runtime;
using Obdenix.Runtime.Controls;

using MoonSharp.Interpreter;

using Syncfusion.XlsIO;



namespace Obdenix.Runtime
{
    static class PageExtensions
    {

        /// <summary>
        /// Takes the smaller width and the smaller height separately, so 800x600 and 1024x480 give
        /// 800x480. If either argument is Size.Empty, the result is Size.Empty.
        /// </summary>
        public static Size MergeToSmallestSize(this Page value, Size size1, Size size2)
        {
            if (size2 != Size.Empty && size1 != Size.Empty)
            {
                return new Size(Math.Min(size2.Width, size1.Width), Math.Min(size2.Height, size1.Height));
            }
            else
            {
                return Size.Empty;
            }
        }

        public static void Execute(this Page value, Action action)
        {
            Execute(value, action, (Action<Exception>)null);
        }

        /// <summary>
        /// When exceptionHandler is null, every exception from the action is swallowed; a null
        /// action does nothing.
        /// </summary>
        public static void Execute(this Page value, Action action, Action<Exception> exceptionHandler)
        {
            try
            {
                action?.Invoke();
            }
            catch (Exception ex)
            {
                exceptionHandler?.Invoke(ex);
            }
        }

        public static Task ExecuteAsync(this Page value, Func<Task> action)
        {
            return ExecuteAsync(value, action, null);
        }

        /// <summary>
        /// A null action makes the await operate on a null task and throw NullReferenceException,
        /// which is caught here and passed to the handler like any other failure.
        /// </summary>
        public static async Task ExecuteAsync(this Page value, Func<Task> action, Action<Exception> exceptionHandler)
        {
            try
            {
                await action?.Invoke();
            }
            catch (Exception ex)
            {
                exceptionHandler?.Invoke(ex);
            }
        }

        public static Task<T> ExecuteAsync<T>(this Page value, Func<Task<T>> action)
        {
            return ExecuteAsync<T>(value, action, null);
        }

        /// <summary>
        /// On failure the task still completes successfully with default(T). A null or zero result
        /// can therefore mean either a real result or a caught exception, and only the handler can
        /// tell them apart.
        /// </summary>
        public static async Task<T> ExecuteAsync<T>(this Page value, Func<Task<T>> action, Action<Exception> exceptionHandler)
        {
            try
            {
                return await action?.Invoke();
            }
            catch (Exception ex)
            {
                exceptionHandler?.Invoke(ex);
                return default(T);
            }
        }

    }
}
