/*
 * Supplies the conversion hooks that HubScriptEvaluator installs on RuntimeApplication.Current, so
 * scripts see a RuntimeApplicationDataModel as RuntimeUserData described by a RuntimeDescriptor.
 * Every other element, and both list hooks, yield null.
 */
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop.BasicDescriptors;
using Obdenix.HUB.RuntimeWrapper.ExtensionKit;
using Obdenix.HUB.RuntimeWrapper.Scripting;
using Obdenix.Runtime;
using Obdenix.Runtime.Scripting;
using System;

namespace Obdenix.HUB.RuntimeWrapper.Helpers;

internal static class DataDescriptorHelper
{
    public static DynValue? ToDynValue(DataElement element, IListElementUserData listElementUserData)
    {
        ArgumentNullException.ThrowIfNull(element, nameof(element));

        if (element is RuntimeApplicationDataModel runtimeApplicationDataModel)
        {
            return UserData.Create(new RuntimeUserData(runtimeApplicationDataModel));
        }

        return null;
    }

    public static IMemberDescriptor? ToMemberDescriptor(DataElement element, string name, bool isReadOnly)
    {
        ArgumentNullException.ThrowIfNull(element, nameof(element));

        // This uses the one-argument RuntimeDescriptor constructor, which passes isReadOnly as
        // false, so the constructor's NotImplementedException branch is not reached from here.
        if (element is RuntimeApplicationDataModel)
        {
            return new RuntimeDescriptor(name);
        }

        return null;
    }

    public static object? ToListUserData(DataElement element)
    {
        return null;
    }

    public static IMemberDescriptor? ToListMemberDescriptor(DataElement element, string name)
    {
        return null;
    }
}
