using System.Text;

namespace Obdenix.Runtime
{
    /// <summary>
    /// Represents the execution options of a animation - for example: This animation should not be executed on screen change.
    /// </summary>
    internal class CustomAnimationExecutionOptions
    {
        /// <summary>
        /// Default options - the animation is executed on screen change, but not on property change.
        /// </summary>
        public static readonly CustomAnimationExecutionOptions Default = new () { IsScreenChangeTriggerEnabled = true };

        /// <summary>
        /// Serialized as "T:SC"; the two flags are independent.
        /// </summary>
        public bool IsScreenChangeTriggerEnabled { get; set; }

        public bool IsPropertyChangeTriggerEnabled { get; set; }

        /// <summary>
        /// Joins the enabled triggers with '#', for example both give "T:SC#T:PC" and none gives an
        /// empty string.
        /// </summary>
        public virtual string ToStringRepresentation()
        {
            var sb = new StringBuilder();

            if (this.IsScreenChangeTriggerEnabled)
            {
                sb.Append("T:SC#");
            }
            if (this.IsPropertyChangeTriggerEnabled)
            {
                sb.Append("T:PC#");
            }

            return sb.ToString().TrimEnd('#');
        }
    }
}
