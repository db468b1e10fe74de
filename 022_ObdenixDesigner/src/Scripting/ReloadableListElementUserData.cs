/*
 * Script wrappers for reloadable lists. The generic base serves any derived info type, and the
 * concrete class fixes it to ReloadableListElementInfo.
 */
using System;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;

namespace Obdenix.Designer.Scripting;

internal class ReloadableListElementUserData : ReloadableListElementUserData<ReloadableListElementInfo>
{
    public ReloadableListElementUserData(ReloadableListElementInfo value) : base(value)
    {
    }
}

internal abstract class ReloadableListElementUserData<T> : ListElementBaseUserData<T>
    where T : ReloadableListElementInfo
{
    public ReloadableListElementUserData(T value) : base(value)
    {
    }

    /// <summary>
    /// IsEnabled reads through to the wrapped element. The setters on these three properties
    /// discard the value, so script writes have no effect.
    /// </summary>
    [MoonSharpVisible(true)]
    public bool IsEnabled { get => Value.IsEnabled; set { } }

    [MoonSharpVisible(true)]
    public int MaxItems { get => 5; set { } }

    /// <summary>
    /// Formats five seconds with TimeSpan's default format, giving "00:00:05".
    /// </summary>
    [MoonSharpVisible(true)]
    public string ReloadInterval { get => TimeSpan.FromSeconds(5).ToString(); set { } }

    [MoonSharpVisible(true)]
    public void Reload()
    {
    }

    [MoonSharpVisible(true)]
    public void ReloadAsync()
    {
    }

    [MoonSharpVisible(true)]
    public void ReloadAndAwait()
    {
    }
}
