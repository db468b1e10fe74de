/*
 * Pairs a numeric access-right ID with its name.
 */
namespace Obdenix.HUB.Data.Models
{
    public class AccessRight
    {
        public int AccessRightId { get; set; }
        public string AccessRightName { get; set; }
    }
}
