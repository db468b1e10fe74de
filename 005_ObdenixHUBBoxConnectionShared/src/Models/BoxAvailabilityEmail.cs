/*
 * Carries a box ID and the state it changed from and to, as one transition record.
 */
using Obdenix.HUB.BoxConnection.Shared.Enum;

namespace Obdenix.HUB.BoxConnection.Shared.Models
{
    public class BoxAvailabilityEmail
    {
        public int BoxID { get; set; }
        public EObdenixBoxState BoxStateFrom { get; set; }
        public EObdenixBoxState BoxStateTo { get; set; }

        /// <summary>
        /// States are taken in from-then-to order; swapping the two arguments still compiles but
        /// reverses the transition.
        /// </summary>
        public BoxAvailabilityEmail(int boxID, EObdenixBoxState boxStateFrom, EObdenixBoxState boxStateTo)
        {
            BoxID = boxID;
            BoxStateFrom = boxStateFrom;
            BoxStateTo = boxStateTo;
        }
    }
}
