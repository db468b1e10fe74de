namespace Obdenix.Controls
{
    /// <summary>
    /// The toggle switch the current controls wrap (the runtime's ObdenixToggleSwitch and the
    /// Designer's ToggleSwitchItem): the same template parts, IsOn, Checked/Unchecked/Toggled and
    /// keyboard handling as PBToggleSwitchOld, looked up under its own style key.
    /// </summary>
    public class PBToggleSwitch : PBToggleSwitchOld
    {
        public PBToggleSwitch()
        {
            DefaultStyleKey = typeof(PBToggleSwitch);
        }
    }
}
