/*
 * Walks every script stored in a visualization definition and lets a caller-supplied function
 * rewrite it in place. Six groups are visited in a fixed order, each switchable by a flag: screen
 * activation scripts, event scripts embedded in each screen's XAML view, data element event
 * scripts, global events, timers and user-visible function scripts. A null return from the
 * function leaves that script unchanged; any other return replaces it.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Linq;
using System.Linq.Expressions;
using System.Xml.Linq;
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
    static class ObdenixDefExtensions
    {
        public static void IterateScripts(
            this ObdenixDef visualization,
            Func<string, string> func,
            bool useScreenActivationScripts = true,
            bool useScreenControlScripts = true,
            bool useDataElementScripts = true,
            bool useGlobalEventScripts = true,
            bool useTimerScripts = true,
            bool useFunctionScripts = true)
        {
            if (visualization == null || func == null) { return; }

            if (useScreenActivationScripts)
            {
                foreach (var screen in visualization.Screens)
                {
                    // Empty activation scripts are skipped. The data element, global event and
                    // timer groups below pass every script to func unchecked, so func must accept
                    // null or empty input there.
                    if (screen.ActivationScript.IsNotNullOrEmpty())
                    {
                        var result = func(screen.ActivationScript);
                        if (result != null) { screen.ActivationScript = result; }
                    }
                }
            }

            if (useScreenControlScripts)
            {
                foreach (var screen in visualization.Screens)
                {
                    // XElement.Parse throws on a null or malformed view. That aborts the rest of
                    // the walk and leaves the groups already processed rewritten.
                    var viewXml = XElement.Parse(screen.View);
                    bool isScreenViewChanged = false;

                    var ns = viewXml.GetNamespaceOfPrefix("controls");
                    // The 'controls' prefix must be in scope on the view's root element; a view
                    // without it is skipped.
                    if (ns == null) { continue; }
                    // Descendants does not include the root element itself, so only elements
                    // nested inside it are examined.
                    foreach (var viewXmlElement in viewXml.Descendants())
                    {
                        //controls:ObdenixXaml.EventScripts
                        var eventScriptsAttribute = viewXmlElement.Attribute(ns + "ObdenixXaml.EventScripts");
                        if (eventScriptsAttribute != null && eventScriptsAttribute.Value.IsNotNullOrEmpty())
                        {
                            bool isChanged = false;
                            var scriptCollection = ScriptCollection.Parse(eventScriptsAttribute.Value);
                            if (scriptCollection != null)
                            {
                                foreach (var scriptDefinition in scriptCollection.Where(d => d.Script.IsNotNullOrEmpty()))
                                {
                                    var result = func(scriptDefinition.Script);
                                    if (result != null)
                                    {
                                        // The rewritten text passes through ScriptHelper.MakeCode
                                        // before it is stored back into the definition.
                                        scriptDefinition.Script = ScriptHelper.MakeCode(result);
                                        isChanged = true;
                                        isScreenViewChanged = true;
                                    }
                                }
                            }
                            // The attribute is re-serialized only when at least one script in it
                            // changed, so untouched attributes keep their exact text.
                            if (isChanged && scriptCollection != null)
                            {
                                var result = scriptCollection.ToEventScripts();
                                eventScriptsAttribute.Value = result;
                            }
                        }
                    }

                    // The view is written back only when something changed, because
                    // XElement.ToString reformats the XAML; unchanged screens keep their stored
                    // text.
                    if (isScreenViewChanged)
                    {
                        screen.View = viewXml.ToString();
                    }
                }
            }

            if (useDataElementScripts)
            {
                foreach (var dataElement in visualization.Data.Elements.Where((e) => e.Events != null))
                {
                    foreach (var eventElement in dataElement.Events)
                    {
                        var result = func(eventElement.Script);
                        if (result != null) { eventElement.Script = result; }
                    }
                }
            }

            if (useGlobalEventScripts)
            {
                foreach (var eventElement in visualization.Events)
                {
                    var result = func(eventElement.Script);
                    if (result != null) { eventElement.Script = result; }
                }
            }

            if (useTimerScripts)
            {
                foreach (var timer in visualization.Timers)
                {
                    var result = func(timer.Script);
                    if (result != null) { timer.Script = result; }
                }
            }

            if (useFunctionScripts)
            {
                foreach (var function in visualization.FunctionScriptCollection)
                {
                    // Only functions marked IsUserVisible are passed to func; the others keep
                    // their scripts.
                    if (function.IsUserVisible)
                    {
                        var result = func(function.Script);
                        if (result != null) { function.Script = result; }
                    }
                }
            }
        }

    }
}
