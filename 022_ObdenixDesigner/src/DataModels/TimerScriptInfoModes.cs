/*
 * Lists four timer script modes, Once as the default 0 through Manual at 3.
 */
namespace Obdenix.Designer.DataModels
{
    public enum TimerScriptInfoModes
    {
        #region Enum

        Once = 0,
        Endless = 1,
        OnSchedule = 2,
        Manual = 3

        #endregion
    }
}
