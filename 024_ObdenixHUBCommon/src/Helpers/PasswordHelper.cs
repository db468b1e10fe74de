/*
 * Validates a password against fixed rules and returns the first broken rule as an error-code
 * constant, or success; Windows admin users skip every check.
 */
using System.Text.RegularExpressions;

namespace Obdenix.HUB.Common.Helpers
{
    public static class PasswordHelper
    {
        public const string PasswordEmpty = "PASSWORD_EMPTY";
        public const string PasswordTooShort = "PASSWORD_TOO_SHORT";
        public const string MissingLowercase = "MISSING_LOWERCASE";
        public const string MissingUppercase = "MISSING_UPPERCASE";
        public const string MissingDigit = "MISSING_DIGIT";
        public const string MissingSpecial = "MISSING_SPECIAL";

        public static ValidationResult ValidatePassword(string password, bool isWindowsAdminUser = false)
        {
            if (isWindowsAdminUser)
            {
                return ValidationResult.Success();
            }

            if (string.IsNullOrEmpty(password))
            {
                return ValidationResult.Fail(PasswordEmpty);
            }

            // Length counts UTF-16 chars, and the checks run in this order, so "abc" fails with
            // PASSWORD_TOO_SHORT rather than a missing character class.
            if (password.Length < 12)
            {
                return ValidationResult.Fail(PasswordTooShort);
            }

            // [a-z] and [A-Z] are ASCII only, so accented letters do not satisfy these checks.
            if (!Regex.IsMatch(password, "[a-z]"))
            {
                return ValidationResult.Fail(MissingLowercase);
            }

            if (!Regex.IsMatch(password, "[A-Z]"))
            {
                return ValidationResult.Fail(MissingUppercase);
            }

            if (!Regex.IsMatch(password, "\\d"))
            {
                return ValidationResult.Fail(MissingDigit);
            }

            // Special means any char that is not an ASCII letter, digit or whitespace: "_" or "é"
            // counts, a space does not.
            if (!Regex.IsMatch(password, @"[^a-zA-Z\d\s]"))
            {
                return ValidationResult.Fail(MissingSpecial);
            }

            return ValidationResult.Success();
        }

        public sealed class ValidationResult
        {
            public bool IsValid { get; }
            public string ErrorCode { get; }

            /// <summary>
            /// Private so that results come only from Success, whose ErrorCode is null, or from
            /// Fail.
            /// </summary>
            private ValidationResult(bool isValid, string errorCode)
            {
                IsValid = isValid;
                ErrorCode = errorCode;
            }

            public static ValidationResult Success() => new(true, null);
            public static ValidationResult Fail(string errorCode) => new(false, errorCode);
        }
    }
}
