/*
 * Requests for shared connections: a base that holds an optional connection id, and a save request
 * that adds a name, an optional type id and the properties as a JSON string.
 */
namespace Obdenix.HUB.BLL.DTO.Request.SharedConnections
{
    public class SharedConnectionBaseRequest
    {
        public int? SharedConnectionID { get; set; }
    }

    public class SharedConnectionSaveRequest : SharedConnectionBaseRequest
    {
        public string Name { get; set; }
        public int? SharedConnectionTypeID { get; set; }
        public string PropertiesJSON { get; set; }
    }

    
}
