/*
 * One named string property of a box.
 */
namespace Obdenix.HUB.BoxConnection.Shared.Models
{
    public class BoxProperty
    {
        public string Name { get; set; }
        /// <summary>
        /// Case-sensitive, so only the exact name BoxID is locked; a null Name throws.
        /// </summary>
        public bool Editable => !Name.Equals("BoxID");
        public string Value { get; set; }
    }
}
