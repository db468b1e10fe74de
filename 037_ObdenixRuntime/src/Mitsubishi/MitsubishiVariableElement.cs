/*
 * Builds one variable definition from the Name, MemLocation and Address attributes of a "Variable"
 * element.
 */
using Obdenix.Common;
using Obdenix.Common.Logging;
using System.Xml.Linq;
using Obdenix.Slmp;

namespace Obdenix.Runtime.Mitsubishi
{
    public class MitsubishiVariableElement
    {
        public string Name { get; set; }
        public MemLocation MemLocation { get; set; }
        public uint Address { get; set; }

        public static MitsubishiVariableElement FromXml(XElement element)
        {
            element.ThrowIfNameAndTypeIsNotValid("Variable");
            element.ThrowIfNull(nameof(element));
            var mitsubishiVariableElement = new MitsubishiVariableElement();

            try
            {
                // Parse errors are logged, not thrown, and assignment stops at the failing step.
                // An unknown MemLocation therefore leaves it and Address at their defaults, yet
                // the partly filled element is still returned. The Address call is given 1 as its
                // fallback.
                mitsubishiVariableElement.Name = element.AttributeValueOrDefault("Name");
                mitsubishiVariableElement.MemLocation = (MemLocation)System.Enum.Parse(typeof(MemLocation), element.AttributeValueOrDefault("MemLocation"));
                mitsubishiVariableElement.Address = (uint)element.AttributeValueOrDefault("Address", 1);
            }
            catch (System.Exception ex)
            {
                Log.Error(ex);
            }

            return mitsubishiVariableElement;
        }
    }
}
