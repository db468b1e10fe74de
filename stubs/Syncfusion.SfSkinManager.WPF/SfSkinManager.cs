// Stand-in for Syncfusion.SfSkinManager.WPF (Syncfusion's theme manager; paid licence, not served):
// the switch the code sets. Themes of the Syncfusion controls are not applied (the stand-in
// controls draw nothing of their own). No licence logic.
namespace Syncfusion.SfSkinManager
{
    public class SfSkinManager
    {
        /// <summary>Whether Syncfusion themes apply to the whole application.</summary>
        public static bool ApplyStylesOnApplication { get; set; }
    }
}
