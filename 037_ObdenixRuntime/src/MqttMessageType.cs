namespace Obdenix.Runtime
{
    // Two known types (+ additionally a type reserved as new type for the future)
    public enum MqttMessageType
    {
        /// <summary>
        /// Dynamic and Advanced are handled separately from Simple.
        /// </summary>
        Simple,
        Dynamic,
        Advanced
    }
}
