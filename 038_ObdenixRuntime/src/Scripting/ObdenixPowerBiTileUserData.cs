/*
 * Gives Lua scripts two commands on a Power BI tile control, refresh and update filters. Each is
 * run through DispatcherHelper.
 */
using MoonSharp.Interpreter.Interop;
using Obdenix.Runtime.Controls;

namespace Obdenix.Runtime.Scripting
{
    internal class ObdenixPowerBiTileUserData : ComplexControlUserData<ObdenixPowerBiTile>
    {
        public ObdenixPowerBiTileUserData(ObdenixPowerBiTile value)
            : base(value)
        {
        }

        [MoonSharpVisible(true)]
        public void Refresh()
        {
            // The delegate returns the control's task. The null-conditional call yields null when
            // no control is wrapped.
            DispatcherHelper.Run(() =>
            {
                return Value?.ChangeTileAsync();
            });
        }

        [MoonSharpVisible(true)]
        public void UpdateFilters()
        {
            // Has the same pattern as Refresh, but calls UpdateFilters on the control.
            DispatcherHelper.Run(() =>
            {
                return Value?.UpdateFilters();
            });
        }
    }
}
