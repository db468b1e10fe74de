namespace Obdenix.Runtime
{
    public enum AnimationTriggerTypes
    {
        /// <summary>
        /// Only manual script start is defined.
        /// </summary>
        ManualByScript
    }
}
