/*
 * Edits a clone of a package manifest and validates it, reporting the first failing check as a
 * localized message.
 */
namespace Obdenix.Designer.ViewModels
{
    using Obdenix.Designer.Core;
    using Obdenix.Designer.DataModels;
    using System;

    /// <summary>
    /// A view model implementing the <see cref="EditManifestDialog"/> interface.
    /// </summary>
    internal class EditManifestDialogViewModel : ViewModelBase
    {
        #region Properties

        /// <summary>
        /// Gets the <see cref="ManifestInfo"/> instance.
        /// </summary>
        public ManifestInfo Manifest { get; }
        #endregion

        #region Constructor

        /// <summary>
        /// Create a instance of the package properties view model.
        /// </summary>
        public EditManifestDialogViewModel(ManifestInfo manifest)
        {
            // A null manifest throws here.
            Manifest = (ManifestInfo)manifest.Clone();
        }
        #endregion

        #region Methods

        /// <summary>
        /// Validate the design.
        /// </summary>
        public bool Validate(out string message)
        {
            message = null;

            // Checks run in order and stop at the first failure: ID must parse as a GUID, Version
            // must be non-blank and parse as System.Version, and then Title must be non-blank.
            if (!Guid.TryParse(Manifest.ID, out Guid gd))
            {
                message = ResourcesHelper.GetValue("_General_InvalidID_");
            }
            else if (string.IsNullOrWhiteSpace(Manifest.Version))
            {
                message = ResourcesHelper.GetValue("EditManifestDialogViewModel_DefineVersion_");
            }
            else
            {
                // System.Version needs two to four numeric parts, so "1.2" passes while "1" or
                // "1.2-beta" gets the invalid-version message.
                if (!Version.TryParse(Manifest.Version, out Version v))
                {
                    message = ResourcesHelper.GetValue("EditManifestDialogViewModel_InvalidVersion_");
                }
                else if (string.IsNullOrWhiteSpace(Manifest.Title))
                {
                    message = ResourcesHelper.GetValue("EditManifestDialogViewModel_DefineTitle_");
                }
            }

            return message == null;
        }
        #endregion
    }
}
