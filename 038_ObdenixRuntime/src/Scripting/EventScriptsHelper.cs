/*
 * Reads the event-script text attached to a control and parses it into named scripts. Each script
 * whose name equals a non-special-name event of the control's type gets a handler delegate from
 * RuntimeScriptHelper, which is then subscribed to that event. Errors are caught and logged at
 * three levels: per event, per control's script text, and overall. Nothing is rethrown, so one bad
 * script neither blocks the control's other scripts nor propagates to the caller.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using Obdenix.Common;
using Obdenix.Common.Logging;
using Obdenix.Runtime.Controls;

namespace Obdenix.Runtime.Scripting
{
	internal static class EventScriptsHelper
	{
		public static void AttachEventScripts(ScreenViewContext context, UIElement control, string templateName, string containerName, string alternativeName)
		{
			try
			{
				var scripts = ObdenixXaml.GetEventScripts(control);
				if (!scripts.IsNullOrWhiteSpace())
				{
					try
					{
						var scriptDefinitions = ScriptCollection.Parse(scripts);
						var validEvents = control.GetType().GetRuntimeEvents().ToArray();
						foreach (var scriptDefinition in scriptDefinitions)
						{
							// Names are compared with case-sensitive ordinal equality, and a
							// definition with a null name is compared as the empty string.
							var eventInfo = validEvents.FirstOrDefault(ei => !ei.IsSpecialName && ei.Name.Equals(scriptDefinition.Name ?? String.Empty));
							if (eventInfo != default(EventInfo))
							{
								try
								{
									// The control id falls back to alternativeName when the
									// control is not a FrameworkElement or has an empty Name.
									string dummyControlId = alternativeName;
									if (control is FrameworkElement fe && !fe.Name.IsNullOrEmpty())
									{
										dummyControlId = fe.Name;
									}

									var d = RuntimeScriptHelper.AddScriptForScreenControlTemplateEvent(context.GetScreenTitle(), control.GetType().Name, dummyControlId, templateName, containerName, eventInfo.Name, scriptDefinition.Script, eventInfo.EventHandlerType, control);
									if (d == null)
									{
										// This should never happen, but we'd rather have an exception than running into a NPE
										throw new InvalidOperationException("Couldn't generate the event handler delegate.");
									}
									// Invoking the event's add accessor by reflection subscribes
									// the delegate, the same as using += on the event.
									eventInfo.AddMethod.Invoke(control, new object[] { d });
								}
								catch (Exception ex)
								{
									Log.Error(ex, "Unable to create delegate handler for event '{0}' of control of type '{1}'.", eventInfo.Name, control.GetType().Name);
								}
							}
						}
					}
					catch (Exception ex)
					{
						Log.Error(ex, "Unable to process event script definitions for control of type '{0}'.", control.GetType().Name);
					}
				}
			}
			catch (Exception ex)
			{
				// The context may be null here, in which case "?" is logged for both the index and
				// the id.
				Log.Error(ex, "Unable to process event script definitions for current screen view (index={0}, PBID={1}).", context?.Index.ToString() ?? "?", context?.ObdenixID ?? "?");
			}
		}
	}
}
