using System;
using System.Collections.Generic;
using System.Linq;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer;

/// <summary>
/// Walks the scripts of a package. Each script comes as (screen, owner, script, template host):
/// the screen is set for activation scripts and control events; the owner is the control or data
/// element the script belongs to (null for package scripts); the template host is the list view,
/// tile view, tile or live tile box whose template holds the control (null elsewhere).
/// </summary>
internal static class PackageInfoExtensions
{
    /// <summary>
    /// Gets every script of the package, or, with <paramref name="controlInfo"/>, the event scripts
    /// of that control and of the controls in its templates.
    /// </summary>
    public static List<Tuple<ScreenInfo, InfoObject, ScriptInfo, InfoObject>> GetScripts(this PackageInfo package, ControlInfo controlInfo = null)
    {
        if (controlInfo == null)
        {
            return package.GetScripts<ScriptInfo>();
        }

        var screen = package.Screens?.FirstOrDefault(s => s.Controls != null && s.Controls.Contains(controlInfo));
        return GetControlScripts(screen, controlInfo, null).ToList();
    }

    /// <summary>
    /// Gets the package's scripts of type <typeparamref name="T"/>: data element events, global
    /// events, timers, functions, the script files among the resources, then per screen its
    /// activation script and its controls' events. Scripts with no text are left out, script
    /// files aside (their text is in the file). With <paramref name="scriptNames"/>, only the
    /// scripts of those names.
    /// </summary>
    public static List<Tuple<ScreenInfo, InfoObject, ScriptInfo, InfoObject>> GetScripts<T>(this PackageInfo package, IList<string> scriptNames = null)
        where T : ScriptInfo
    {
        var scripts = new List<Tuple<ScreenInfo, InfoObject, ScriptInfo, InfoObject>>();

        foreach (var element in package.Data?.Elements ?? Enumerable.Empty<DataElementInfo>())
        {
            foreach (var script in element.Events ?? Enumerable.Empty<DataEventScriptInfo>())
            {
                scripts.Add(Tuple.Create<ScreenInfo, InfoObject, ScriptInfo, InfoObject>(null, element, script, null));
            }
        }

        foreach (var script in package.Events ?? Enumerable.Empty<GlobalEventScriptInfo>())
        {
            scripts.Add(Tuple.Create<ScreenInfo, InfoObject, ScriptInfo, InfoObject>(null, null, script, null));
        }

        foreach (var script in package.Timers ?? Enumerable.Empty<TimerScriptInfo>())
        {
            scripts.Add(Tuple.Create<ScreenInfo, InfoObject, ScriptInfo, InfoObject>(null, null, script, null));
        }

        foreach (var script in package.FunctionScripts ?? Enumerable.Empty<FunctionScriptInfo>())
        {
            scripts.Add(Tuple.Create<ScreenInfo, InfoObject, ScriptInfo, InfoObject>(null, null, script, null));
        }

        // Script files are stored once per package as resources; each call gives new script
        // objects for them, so callers match them by name.
        foreach (var resource in package.Resources ?? Enumerable.Empty<ResourceInfo>())
        {
            if (resource.Type == ResourceInfoTypes.Script)
            {
                var fileScript = new FileScriptInfo { Name = resource.FileName, Path = resource.Path };
                scripts.Add(Tuple.Create<ScreenInfo, InfoObject, ScriptInfo, InfoObject>(null, null, fileScript, null));
            }
        }

        foreach (var screen in package.Screens ?? Enumerable.Empty<ScreenInfo>())
        {
            if (screen.ActivationScript != null)
            {
                scripts.Add(Tuple.Create<ScreenInfo, InfoObject, ScriptInfo, InfoObject>(screen, screen, screen.ActivationScript, null));
            }

            foreach (var control in screen.Controls ?? Enumerable.Empty<ControlInfo>())
            {
                scripts.AddRange(GetControlScripts(screen, control, null));
            }
        }

        return scripts.Where(s => s.Item3 is T
                                  && (s.Item3 is FileScriptInfo || !string.IsNullOrWhiteSpace(s.Item3.Script))
                                  && (scriptNames == null || scriptNames.Contains(s.Item3.Name))).ToList();
    }

    /// <summary>
    /// Tells whether the package uses controls, data sources, resources or features that only the
    /// WPF runtime shows (the Avalonia runtime lacks them).
    /// </summary>
    public static bool ContainsComponentsOnlyUsedByTheWpfRuntime(this PackageInfo package)
    {
        return package.ContainsComponentsOnlyUsedByTheWpfRuntime(out _);
    }

    /// <summary>
    /// As above; <paramref name="messages"/> gets one warning for each kind of component found.
    /// </summary>
    public static bool ContainsComponentsOnlyUsedByTheWpfRuntime(this PackageInfo package, out ValidationResultCollection messages)
    {
        var keys = new List<string>();

        foreach (var element in package.Data?.Elements ?? Enumerable.Empty<DataElementInfo>())
        {
            AddKey(keys, element switch
            {
                BeckhoffListElementInfo => "PackageInfoExtensions_BeckhoffDataSourcesAreNotSupportedByTheAvaloniaRuntime_",
                OracleListElementInfo => "PackageInfoExtensions_OracleDataSourcesAreNotSupportedByTheAvaloniaRuntime_",
                OdbcListElementInfo => "PackageInfoExtensions_OdbcDataSourcesAreNotSupportedByTheAvaloniaRuntime_",
                RockwellListElementInfo => "PackageInfoExtensions_RockwellDataSourcesAreNotSupportedByTheAvaloniaRuntime_",
                SapListElementInfo => "PackageInfoExtensions_SapDataSourcesAreNotSupportedByTheAvaloniaRuntime_",
                CustomListElementInfo => "PackageInfoExtensions_ExtensionsAreNotSupportedByTheAvaloniaRuntime_",
                _ => null
            });
        }

        if ((package.Resources ?? Enumerable.Empty<ResourceInfo>()).OfType<NetworkShareFileDirectResourceInfo>().Any())
        {
            AddKey(keys, "PackageInfoExtensions_NetworkShareResourcesAreNotSupportedByTheAvaloniaRuntime_");
        }

        foreach (var screen in package.Screens ?? Enumerable.Empty<ScreenInfo>())
        {
            foreach (var control in GetControlsWithSubControls(screen.Controls ?? Enumerable.Empty<ControlInfo>()))
            {
                AddKey(keys, control switch
                {
                    SfDatePickerInfo => "PackageInfoExtensions_DatePickerControlsAreNotSupportedByTheAvaloniaRuntime_",
                    SfTimePickerInfo => "PackageInfoExtensions_TimePickerControlsAreNotSupportedByTheAvaloniaRuntime_",
                    DrawingAreaInfo => "PackageInfoExtensions_DrawingAreaControlsAreNotSupportedByTheAvaloniaRuntime_",
                    ExcelViewerInfo => "PackageInfoExtensions_ExcelViewerControlsAreNotSupportedByTheAvaloniaRuntime_",
                    LiveTileBoxInfo => "PackageInfoExtensions_LiveTileBoxControlsAreNotSupportedByTheAvaloniaRuntime_",
                    PDFViewerInfo => "PackageInfoExtensions_PDFViewerControlsAreNotSupportedByTheAvaloniaRuntime_",
                    RetroFlipperBlockInfo => "PackageInfoExtensions_RetroFlipperBlockControlsAreNotSupportedByTheAvaloniaRuntime_",
                    RichTextInfo => "PackageInfoExtensions_RichTextControlsAreNotSupportedByTheAvaloniaRuntime_",
                    SchedulerInfo => "PackageInfoExtensions_SchedulerControlsAreNotSupportedByTheAvaloniaRuntime_",
                    SfGaugeInfo => "PackageInfoExtensions_SyncfusionGaugeControlsAreNotSupportedByTheAvaloniaRuntime_",
                    TimelineGridInfo => "PackageInfoExtensions_TimelineGridControlsAreNotSupportedByTheAvaloniaRuntime_",
                    VideoInfo => "PackageInfoExtensions_VideoControlsAreNotSupportedByTheAvaloniaRuntime_",
                    ListView2Info listView when listView.DragAndDropMode != DragAndDropMode.None => "PackageInfoExtensions_DragAndDropNotSupportedByTheAvaloniaRuntime_",
                    TileView2Info tileView when tileView.DragAndDropMode != DragAndDropMode.None => "PackageInfoExtensions_DragAndDropNotSupportedByTheAvaloniaRuntime_",
                    _ => null
                });
            }
        }

        messages = new ValidationResultCollection();
        foreach (var key in keys)
        {
            messages.AddWarning(ResourcesHelper.GetValue(key));
        }

        return keys.Count > 0;
    }

    private static void AddKey(List<string> keys, string key)
    {
        if (key != null && !keys.Contains(key))
        {
            keys.Add(key);
        }
    }

    private static IEnumerable<ControlInfo> GetControlsWithSubControls(IEnumerable<ControlInfo> controls)
    {
        foreach (var control in controls)
        {
            yield return control;
            foreach (var subControl in GetControlsWithSubControls(control.GetSubControls()))
            {
                yield return subControl;
            }
        }
    }

    private static IEnumerable<Tuple<ScreenInfo, InfoObject, ScriptInfo, InfoObject>> GetControlScripts(ScreenInfo screen, ControlInfo control, InfoObject templateHost)
    {
        foreach (var script in control.Events ?? Enumerable.Empty<ControlEventScriptInfo>())
        {
            if (!string.IsNullOrWhiteSpace(script.Script))
            {
                yield return Tuple.Create<ScreenInfo, InfoObject, ScriptInfo, InfoObject>(screen, control, script, templateHost);
            }
        }

        foreach (var subControl in control.GetSubControls())
        {
            foreach (var script in GetControlScripts(screen, subControl, control))
            {
                yield return script;
            }
        }
    }
}
