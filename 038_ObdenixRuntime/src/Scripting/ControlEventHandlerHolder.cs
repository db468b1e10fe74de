/*
 * Runs a script function as the handler of a WPF control event, and removes that script from the
 * interpreter manager once the control is unloaded. When the first parameter is a progress
 * control, its indicator is shown while the call runs. The handler then waits on the script's
 * shared-variable semaphores and takes an interpreter's semaphore; if that semaphore is still busy
 * after 100 ms, it uses a newly added interpreter instead. The function runs on a pool thread. Any
 * failure is tagged with the script id and passed to the viewer engine's error handler, and the
 * finally block releases the semaphores and hides the indicator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Obdenix.Common.Logging;
using Obdenix.Runtime.Controls;

namespace Obdenix.Runtime.Scripting
{
	internal class ControlEventHandlerHolder
	{
		private readonly string _scriptId;
		private readonly FrameworkElement _control;
		/// <summary>
		/// Set while a call is running and cleared in finally. Only tapped, cell-tapped and dropped
		/// events check it, so a second event of that kind arriving in the meantime is dropped
		/// rather than queued.
		/// </summary>
		private bool _executingAction;

		public ControlEventHandlerHolder(string scriptId, object control)
		{
			_control = control as FrameworkElement;
			_scriptId = scriptId;
			// Unloaded is the only lifetime hook here: when it fires, the handler detaches itself
			// and the script is removed from the manager.
			_control.Unloaded += Control_Unloaded;
		}

		private void Control_Unloaded(object sender, RoutedEventArgs e)
		{
			_control.Unloaded -= Control_Unloaded;
			InterpreterManager.Instance.RemoveScript(_scriptId);
		}

		/// <summary>
		/// Because the method is async void, callers get no task to await, so errors must be
		/// handled inside it. DelegateHelper builds parameters as the event's own arguments
		/// followed by the first one again, so index 0 is the sender and index 1 the event args.
		/// </summary>
		public async void ControlEventHandlerAsync(object[] parameters)
		{
			if(parameters?.Length > 1)
			{
				if(parameters[1] is TappedRoutedEventArgs || parameters[1] is CellTappedRoutedEventArgs || parameters[1] is ElementDroppedRoutedEventArgs)
				{
					// Only execute one of those events at a time
					if(_executingAction)
					{
						return;
					}
				}
			}

			IScriptCallProgressControl scriptCallProgressControl = null;
			List<SemaphoreSlim> variableSemaphores = null;
			Interpreter interpreter = null;

			try
			{
				scriptCallProgressControl = parameters[0] as IScriptCallProgressControl;
				if(scriptCallProgressControl != null)
				{
					// Executing is a UI property, so it is set through the application dispatcher
					// rather than on whatever thread raised the event.
					await Application.Current.Dispatcher.InvokeAsync(() =>
					{
						scriptCallProgressControl.Executing = Visibility.Visible;
					});
				}

				_executingAction = true;

				variableSemaphores = InterpreterManager.Instance.GetScriptSemaphores(_scriptId);
				if(variableSemaphores != null)
				{
					await InterpreterManager.Instance.WaitScriptSemaphoresAsync(variableSemaphores).ConfigureAwait(false);
				}

				interpreter = await InterpreterManager.Instance.GetAvailableInterpreterAsync().ConfigureAwait(false);
				// If the pooled interpreter's semaphore is not free within 100 ms, a new
				// interpreter is created on the thread pool and its semaphore is awaited with no
				// timeout.
				if(!await interpreter.Semaphore.WaitAsync(100).ConfigureAwait(false))
				{
					interpreter = await Task.Run(InterpreterManager.Instance.AddInterpreterAsync).ConfigureAwait(false);
					await interpreter.Semaphore.WaitAsync().ConfigureAwait(false);
				}

				await Task.Run(() =>
				{
					// The function is looked up by script id on the chosen interpreter and called
					// with the whole parameters array.
					interpreter.GetFunction(_scriptId).Function.Call(parameters);
				}).ConfigureAwait(scriptCallProgressControl != null);
			}
			catch(Exception ex)
			{
				if(ex is MoonSharp.Interpreter.ScriptRuntimeException)
				{
					// Add additional infos about script lines as in this scenario we cannot give an exception that is
					//  handled by you handler in RuntimePage.OnDispatcherUnhandledException
					var scriptHolder = InterpreterManager.Instance.GetScriptHolder(_scriptId);
					ex.Data?.Add("AdditionallyAddedScriptlinesCount", scriptHolder?.AdditionallyAddedScriptlinesCount);
				}
				// Exception.Data.Add throws on a key that is already present, so these keys must
				// not already be set on the exception.
				ex.Data?.Add("ScriptId", _scriptId);
				if(parameters.Length > 0 && parameters[0] is ObdenixControl ctrl)
				{
					// Enrich the exception with the control's name if available
					await Application.Current.Dispatcher.InvokeAsync(() =>
					{
						// The message reads, for example, "Click event of Button control
						// [Name=okButton]", or begins with "script" when the second parameter is
						// not a routed event with a name.
						string msg = "script";
						if (parameters.Length > 1
							&& parameters[1] is RoutedEventArgs re
							&& !string.IsNullOrEmpty(re.RoutedEvent.Name))
						{
							msg = $"{re.RoutedEvent.Name} event";
							ex.Data?.Add($"ControlDisplayName", _control?.GetObdenixDisplayName(re.RoutedEvent.Name));
						}
						msg += $" of {ctrl.GetType().Name} control";
						if (ctrl.Name.IsNotNullOrEmpty())
						{
							msg += $" [Name={ctrl.Name}]";
						}
						RuntimePage.Current.ViewerEngine.HandleScriptError(ex, msg);
					});
				}
				else
				{
					// Without an ObdenixControl as sender, the error is reported with an empty
					// context message.
					RuntimePage.Current.ViewerEngine.HandleScriptError(ex, "");
				}
			}
			finally
			{
				try
				{
					// Each semaphore is released inside its own try, so one failed release does
					// not stop the others from being released.
					if(variableSemaphores != null)
					{
						foreach (var sem in variableSemaphores)
						{
							try
							{
								sem.Release();
							}
							catch(Exception ex)
							{
								Log.Error("Failed to release semaphore:\n" + ex.ToString());
							}
						}
					}
				}
				catch(Exception ex)
				{
					Log.Error("Error releasing shared variable semaphores:\n" + ex.ToString());
				}

				try
				{
					// The null check covers failures that happen before any interpreter was
					// obtained.
					interpreter?.Semaphore.Release();
				}
				catch(Exception ex)
				{
					Log.Error("Error releasing interpreter semaphores:\n" + ex.ToString());
				}

				// Cleared even after an error, so later tapped or dropped events are accepted
				// again.
				_executingAction = false;
				if(scriptCallProgressControl != null)
				{
					await Application.Current.Dispatcher.InvokeAsync(() =>
					{
						scriptCallProgressControl.Executing = Visibility.Hidden;
					});
				}
			}
		}
	}
}
