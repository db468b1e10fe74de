using System.Collections.ObjectModel;
using Obdenix.Common;

namespace Obdenix.Designer.Core;

/// <summary>
/// Validation messages split into errors and warnings, with optional codes to avoid repeating an
/// error.
/// </summary>
public class ValidationResultCollection : Collection<ValidationResult>
{
    #region Properties

    /// <summary>
    /// Builds a new list on each access; later changes to the collection are not reflected in it.
    /// </summary>
    public List<ValidationResult> Errors => this.Where(vi => vi.Type == ValidationResultTypes.Error).ToList();

    public List<ValidationResult> Warnings => this.Where(vi => vi.Type == ValidationResultTypes.Warning).ToList();
    #endregion

    #region Methods

    public void InsertError(int index, String message)
    {
        // Inserting at index 0 puts the error ahead of all earlier messages.
        base.Insert(index, new ValidationResult(ValidationResultTypes.Error, message));
    }

    public void AddError(String message)
    {
        base.Add(new ValidationResult(ValidationResultTypes.Error, message));
    }

    public void AddError(String format, params object[] args)
    {
        base.Add(new ValidationResult(ValidationResultTypes.Error, format.ReplaceWith(args)));
    }

    /// <summary>
    /// Adds an error only if the error code does not already exist in this validation result collection.
    /// </summary>
    /// <param name="code">Error code that must be unique.</param>
    /// <param name="message">Error message.</param>
    public void AddErrorWithCode(String code, String message)
    {
        // Only the code is compared; a second message with the same code is dropped even if its
        // text differs. A null code matches other entries without a code.
        if (this.Any(r => r.Code == code) == false)
        {
            base.Add(new ValidationResult(ValidationResultTypes.Error, message, code));
        }
    }

    /// <summary>
    /// Adds an error only if the error code does not already exist in this validation result collection.
    /// </summary>
    /// <param name="code">Error code that must be unique.</param>
    /// <param name="format">Error message format.</param>
    /// <param name="args">Error message format arguments.</param>
    public void AddErrorWithCode(String code, String format, params object[] args)
    {
        if (this.Any(r => r.Code == code) == false)
        {
            // The message is formatted only after the duplicate check passes.
            base.Add(new ValidationResult(ValidationResultTypes.Error, format.ReplaceWith(args), code));
        }
    }

    public void AddWarning(String message)
    {
        base.Add(new ValidationResult(ValidationResultTypes.Warning, message));
    }

    public void AddWarning(String format, params object[] args)
    {
        base.Add(new ValidationResult(ValidationResultTypes.Warning, format.ReplaceWith(args)));
    }
    #endregion
}
