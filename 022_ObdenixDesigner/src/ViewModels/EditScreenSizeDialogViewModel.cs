/*
 * Holds the width and height text typed into a screen-size dialog and checks that both parse as
 * numbers of at least 300.
 */
using Obdenix.Designer.Core;
using System.Globalization;

namespace Obdenix.Designer.ViewModels
{
    internal class EditScreenSizeDialogViewModel : ViewModelBase
    {
        #region Fields

        private string _width;
        private string _height;
        #endregion

        #region Constructors

        public EditScreenSizeDialogViewModel(string width,
            string height)
        {
            _width = width;
            _height = height;
        }
        #endregion

        #region Properties

        public string Width
        {
            get => _width;
            set => SetProperty(value, ref _width);
        }

        public string Height
        {
            get => _height;
            set => SetProperty(value, ref _height);
        }
        #endregion

        #region Methods

        /// <summary>
        /// Checks run in order and only the first failure is reported: width missing, width
        /// invalid, height missing, height invalid. Parsing uses the invariant culture with
        /// NumberStyles.Any, so "1,024" reads as 1024. Example: Width "250" fails with the 300
        /// minimum message before Height is looked at; Width "800", Height "300" passes, since 300
        /// itself is allowed. Returns true exactly when no message was set.
        /// </summary>
        public bool Validate(out string message)
        {
            message = null;

            if (Width.IsNullOrWhiteSpace())
                message = ResourcesHelper.GetValue("EditScreenSizeDialogViewModel_WidthIsMissing_");

            else if (!double.TryParse(Width, NumberStyles.Any, CultureInfo.InvariantCulture, out double width) || width < 300d)
                message = ResourcesHelper.GetValue("EditScreenSizeDialogViewModel_WidthMustBeValidValue_greaterThanOrEqual_0_", 300);

            else if (Height.IsNullOrWhiteSpace())
                message = ResourcesHelper.GetValue("EditScreenSizeDialogViewModel_HeightIsMissing_");

            else if (!double.TryParse(Height, NumberStyles.Any, CultureInfo.InvariantCulture, out double height) || height < 300d)
                message = ResourcesHelper.GetValue("EditScreenSizeDialogViewModel_HeightMustBeValidValue_greaterThanOrEqual_0_", 300);

            return message == null;
        }
        #endregion
    }
}
