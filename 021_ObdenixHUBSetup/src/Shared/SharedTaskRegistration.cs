namespace Obdenix.HUB.Setup.Shared
{
    using System.Runtime.CompilerServices;
    using ZalveLix.Tasks.Services;

    /// <summary>
    /// Makes the task classes of this library known to <see cref="TaskSerializer"/> before a
    /// manifest naming them is read or written. The serializer finds task classes among the loaded
    /// assemblies, so loading this one is the registration.
    /// </summary>
    public static class SharedTaskRegistration
    {
        public static void RegisterAll()
        {
            RuntimeHelpers.RunClassConstructor(typeof(Obdenix.HUB.Setup.Tasks.RemoveJsonConfigEntryTask).TypeHandle);
        }
    }
}
