/*
 * Maps sound effect names to integer codes: AlarmAlarm sits apart at -100, while the rest run
 * contiguously from Warning1 at 0 to Pling at 19.
 */
namespace Obdenix.Runtime
{
    /// <summary>
    /// EFX Enum
    /// </summary>
    public enum EdgeSoundEfxEnum
    {
        AlarmAlarm = -100,
        Warning1 = 0,
        Warning2 = 1,
        Warning3 = 2,
        Warning4 = 3,
        WarningSeatbelt = 4,
        AlarmClock = 5,
        AlarmFatal = 6,
        Airhorn = 7,
        Siren = 8,
        BuzzerLong = 9,
        Beep = 10,
        BeepLong = 11,
        Beep2 = 12,
        Beep3 = 13,
        Beep4 = 14,
        Beep5 = 15,
        Beep6 = 16,
        Beep7 = 17,
        Beep8 = 18,
        Pling = 19,
    }
}
