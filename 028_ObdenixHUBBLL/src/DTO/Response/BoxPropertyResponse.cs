/*
 * Lists a box's properties as entries of name, string value and editable flag, next to the box's
 * hardware key and license type.
 */
using System.Collections.Generic;

namespace Obdenix.HUB.BLL.DTO.Response
{
    public class BoxPropertyResponse
    {
        public BoxPropertyResponse()
        {
        }

        public List<BoxPropertyItemResponse> Properties { get; set; }
        public string HardwareKey { get; set; }
        public string LicenseType { get; set; }
    }

    /// <summary>
    /// Editable tells the client whether the property's value may be changed; the value itself is
    /// always a string.
    /// </summary>
    public class BoxPropertyItemResponse
    {
        public BoxPropertyItemResponse()
        {
        }

        public string Name { get; set; }
        public bool Editable { get; set; }
        public string Value { get; set; }
    }
}
