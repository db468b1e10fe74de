using System.Reflection;
using Obdenix.Common;
using Syncfusion.UI.Xaml.Gauges;

namespace Obdenix.Designer.Core;

internal static class ReflectionChecks
{
    /// <summary>
    /// Returns true only when no member is missing; result lists every missing member.
    /// </summary>
    public static bool CheckThirdPartyLibrariesForUsedHiddenMembers(out ReflectionCheckCollection result)
    {
        result = new ReflectionCheckCollection();

        CheckSyncfusionSfGaugeControl(result);

        return result.Count <= 0;
    }

    private static void CheckSyncfusionSfGaugeControl(ReflectionCheckCollection result)
    {
        // The assembly name is set in a scope so AddErrorMessage can name it; outside a scope no
        // message would be added.
        using (ObjectContext.BeginScope(false))
        {
            ObjectContext.Set("AssemblyName", "Syncfusion.SfGauge.WPF");

            // These non-public members are read by reflection elsewhere; a library update that
            // renames them is reported here.
            CheckExistenceOfProperty(result, typeof(CircularPointer), "ParentSize", BindingFlags.NonPublic | BindingFlags.Instance);
            CheckExistenceOfProperty(result, typeof(CircularScale), "ActualCenter", BindingFlags.NonPublic | BindingFlags.Instance);
            CheckExistenceOfProperty(result, typeof(SfCircularGauge), "DiffInRadius", BindingFlags.NonPublic | BindingFlags.Instance);
        }
    }

    private static bool CheckExistenceOfField(ReflectionCheckCollection result, Type type, String name, BindingFlags bindingAttr = BindingFlags.Instance | BindingFlags.NonPublic)
    {
        if (type.GetField(name, bindingAttr) == null)
        {
            AddErrorMessage(result, type, "F", name);
        }
        // Always returns false whether or not the member exists; callers read the outcome from
        // result.
        return false;
    }

    private static bool CheckExistenceOfProperty(ReflectionCheckCollection result, Type type, String name, BindingFlags bindingAttr = BindingFlags.Instance | BindingFlags.NonPublic)
    {
        if (type.GetProperty(name, bindingAttr) == null)
        {
            AddErrorMessage(result, type, "P", name);
        }
        return false;
    }

    private static bool CheckExistenceOfMethod(ReflectionCheckCollection result, Type type, String name, BindingFlags bindingAttr = BindingFlags.Instance | BindingFlags.NonPublic)
    {
        if (type.GetMethod(name, bindingAttr) == null)
        {
            AddErrorMessage(result, type, "M", name);
        }
        return false;
    }

    /// <summary>
    /// memberType selects the resource key, e.g. "P" gives
    /// ReflectionChecks_CheckExistenceOf_P_0_1_2 with name, type and assembly as arguments.
    /// </summary>
    private static void AddErrorMessage(ReflectionCheckCollection result, Type type, String memberType, String name)
    {
        String assemblyName = ObjectContext.Get<string>("AssemblyName");

        // Without an assembly name in the current context nothing is recorded, so the check
        // silently passes.
        if (false == assemblyName.IsNullOrWhiteSpace())
        {
            if (memberType == "F" || memberType == "P" || memberType == "M")
            {
                result.AddMessage(ResourcesHelper.GetValue($"ReflectionChecks_CheckExistenceOf_{memberType}_0_1_2", name, type.Name, assemblyName));
            }
        }
    }
}
