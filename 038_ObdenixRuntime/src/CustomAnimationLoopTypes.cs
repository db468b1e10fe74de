using System.ComponentModel;

namespace Obdenix.Runtime
{
    public enum CustomAnimationLoopTypes
    {
        /// <summary>
        /// Values are repeat counts, with -1 meaning endless; Description gives the display text.
        /// </summary>
        [Description("Infinite")]
        Infinite = -1,
        [Description("Run Once")]
        RunOnce = 1,
        [Description("Run Twice")]
        RunTwice = 2,
        [Description("Run Three Times")]
        RunThreeTimes = 3,
        [Description("Run Four Times")]
        RunFourTimes = 4,
        [Description("Run Five Times")]
        RunFiveTimes = 5,
    }
}
