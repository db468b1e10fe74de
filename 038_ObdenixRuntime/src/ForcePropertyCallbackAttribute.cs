/*
 * Attribute for properties that names a callback method; the name is stored as given and nothing
 * here invokes it.
 */
namespace Obdenix.Runtime;

[AttributeUsage(AttributeTargets.Property)]
public class ForcePropertyCallbackAttribute : Attribute
{
    public string CallbackMethodName { get; }

    public ForcePropertyCallbackAttribute(string callbackMethodName)
    {
        CallbackMethodName = callbackMethodName;
    }
}
