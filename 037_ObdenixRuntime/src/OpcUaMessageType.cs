namespace Obdenix.Runtime
{
    // Two known types (+ additionally a type reserved as new type for the future)
    public enum OpcUaMessageType
    {
        /// <summary>
        /// Same three kinds as MqttMessageType.
        /// </summary>
        Simple,
        Dynamic,
        Advanced
    }
}
