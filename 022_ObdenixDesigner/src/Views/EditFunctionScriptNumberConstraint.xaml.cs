/*
 * Edits the minimum, maximum and tick size of a number constraint through three text boxes. When
 * the control loads, the boxes are filled from the constraint. Each time a box loses focus, its
 * text is parsed and written straight back to the matching property, so the constraint object is
 * changed in place with no separate save step.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer.Controls;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Views
{
    /// <summary>
    /// Interaktionslogik für EditFunctionScriptNumberConstraint.xaml
    /// </summary>
    public partial class EditFunctionScriptNumberConstraint : UserControl, IFunctionScriptConstraintControlInterface
    {
        #region Member Variables

        private NumberElementConstraint _numberConstraint;
        #endregion


        #region Properties

        public DataElementConstraint Constraint
        {
            get => _numberConstraint;
            // The as cast means that assigning any constraint that is not a
            // NumberElementConstraint leaves the field null.
            set => _numberConstraint = value as NumberElementConstraint;
        }

        #endregion
        #region Constructors

        /// <summary>
        /// Constructor of the Number constraint dialog.
        /// </summary>
        /// <param name="numberConstraint">Number Constraint for the source script.</param>
        /// <param name="selectedConstraintType">NUmber Constraint Type.</param>
        public EditFunctionScriptNumberConstraint(NumberElementConstraint numberConstraint, ConstraintSingleVariableType selectedConstraintType)
        {
            InitializeComponent();
            // Null is rejected here because the loaded and lost-focus handlers use the field
            // without checks.
            Constraint = numberConstraint ?? throw new ArgumentNullException(nameof(numberConstraint));
        }

        #endregion

        #region Event Handlers

        private void OnLoaded(object sender, RoutedEventArgs args)
        {
            this.TryRun(() =>
            {
                this.MinValueTextBox.Text = _numberConstraint.Min.ToString() ?? string.Empty;
                this.MaxValueTextBox.Text = _numberConstraint.Max.ToString() ?? string.Empty;
                this.TickSizeTextBox.Text = _numberConstraint.TickSize.ToString() ?? string.Empty;
            });
        }

        private void OnValueTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                if (sender is TextBox validBox)
                {
                    //try to parse
                    if (!Double.TryParse(validBox.Text, out Double val))
                    {
                        // Text that does not parse as a double, such as "abc" or an empty box,
                        // becomes 0 both in the box and in the constraint, so the two stay in
                        // agreement.
                        val = 0;

                        //set invalid values to the control
                        validBox.Text = "0";
                    }

                    // One handler serves all three boxes, and the sender decides which property
                    // receives the value.
                    if (sender == this.MinValueTextBox)
                        this._numberConstraint.Min = val;
                    else if (sender == this.MaxValueTextBox)
                        this._numberConstraint.Max = val;
                    else if (sender == this.TickSizeTextBox)
                        this._numberConstraint.TickSize = val;
                }
            });
        }


        #endregion
    }
}
