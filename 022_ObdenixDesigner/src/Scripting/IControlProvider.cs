/*
 * Declares a lookup that returns a mock framework element for a control name.
 */
using Obdenix.Designer.Scripting.Mocks;

namespace Obdenix.Designer.Scripting
{
    internal interface IControlProvider
    {
        #region Methods

        FrameworkElementMock GetControl(string name);

        #endregion
    }
}
