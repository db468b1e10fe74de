/*
 * Serializable definition of a function's return parameter; it adds nothing to the base.
 */
using System.Runtime.Serialization;

namespace Obdenix.ExtensionKit;

[DataContract]
public class CustomListFunctionReturnParameterDefinition : CustomListFunctionParameterDefinition
{
}
