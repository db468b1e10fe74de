/*
 * One named argument for a global function call, where Value is an untyped object.
 */
namespace Obdenix.HUB.BLL.DTO.Request.Box
{
    public class BoxRunGlobalFunctionParameter
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }
}
