/*
 * Records one box's state together with the local time the record was made.
 */
using Obdenix.HUB.BoxConnection.Shared.Enum;
using System;

namespace Obdenix.HUB.BoxConnection.Shared.Models
{
    public class BoxAvailability
    {
        public int BoxID { get; set; }
        public EObdenixBoxState State { get; set; }
        public DateTime LogDate { get; set; }

        public BoxAvailability(int boxID, EObdenixBoxState state)
        {
            BoxID = boxID;
            State = state;
            // Uses local time, not UTC; the public setter lets callers overwrite it after
            // construction.
            LogDate = DateTime.Now;
        }
    }
}
