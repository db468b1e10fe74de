/*
 * Maps an edge device's connection state to a status text for the user. The Unloaded and Querying
 * states get localized please-wait messages. The Failed and AccessDenied states get a localized
 * error prefix followed by the device's message. Working, and any other state, yields the literal
 * "OK".
 */
using Obdenix.Designer.Core;

namespace Obdenix.Designer.Extensions
{
    static class ObdenixEdgeDeviceExtensions
    {
        public static string GetStateInfoText(this ObdenixEdgeDevice device)
        {
            device.ThrowIfNull(nameof(device));

            switch (device.State)
            {
                case ObdenixDeviceStates.Unloaded:
                    return ResourcesHelper.GetValue("ObdeNixDeviceExtensions_BoxConnectionHasNotBeenInitializedYet_PleaseWaitAMomentAndTr");
                case ObdenixDeviceStates.Querying:
                    return ResourcesHelper.GetValue("ObdeNixDeviceExtensions_BoxConnectionIsCurrentlyChecked_PleaseWaitAMomentAndTryAgain");
                case ObdenixDeviceStates.Failed:
                case ObdenixDeviceStates.AccessDenied:
                    return ResourcesHelper.GetValue("ObdeNixDeviceExtensions_BoxConnectionFailed_Error_") + device.Message;
                case ObdenixDeviceStates.Working:
                    return "OK";
                default:
                    return "OK";
            }
        }
    }
}
