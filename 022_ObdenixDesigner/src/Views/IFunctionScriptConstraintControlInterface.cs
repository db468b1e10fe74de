/*
 * Declares a get-set Constraint property of type DataElementConstraint.
 */
namespace Obdenix.Designer.Views
{
    public interface IFunctionScriptConstraintControlInterface
    {
        #region Props

        Obdenix.Designer.DataModels.DataElementConstraint Constraint { get; set; }

        #endregion Props
    }
}
