/*
 * Two null-tolerant checks on a designer binding; each returns false when the binding itself is
 * null.
 */
using Obdenix.Designer.Controls;

namespace Obdenix.Designer
{
    internal static class DesignerBindingExtensions
    {
        public static bool AreParametersDefined(this DesignerBinding value) 
        {
            if (value != null)
            {
                return value.ParametersString.IsNotNullOrEmpty();
            }

            return false;
        }

        public static bool IsDefaultTriggerDefined(this DesignerBinding value) 
        {
            // A null Options counts as the default trigger too; only a non-null value other than
            // exactly T=1 fails.
            if (value == null || (value.Options != null && !value.Options.Equals("T=1")))
            {
                return false;
            }

            return true;
        }
    }
}
