/*
 * Carries the message and error fields of a JSON reply. HandleError turns a non-empty Error into a
 * MessageException whose text appends an ID section and a details section when those fields are
 * set.
 */
using System.Text;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Core
{
    public class JsonResult
    {
        #region Public Properties

        public string Message { get; set; }

        public string Error { get; set; }

        public string ErrorID { get; set; }

        public string ErrorDetails { get; set; }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Does nothing when Error is empty. Error "Failed" with ErrorID "42" and no details gives
        /// "Failed", a blank line, then "ID:" and "42" on their own lines; Message never appears in
        /// the thrown text.
        /// </summary>
        public void HandleError()
        {
            if (!Error.IsNullOrEmpty())
            {
                var errorBuilder = new StringBuilder(Error);

                if (!ErrorID.IsNullOrEmpty())
                {
                    errorBuilder.Append("\n\nID:\n" + ErrorID);
                }
                    
                if (!ErrorDetails.IsNullOrEmpty())
                {
                    errorBuilder.Append("\n\nDetails:\n" + ErrorDetails);
                }
                    
                throw new MessageException(errorBuilder.ToString());
            }
        }

        #endregion
    }
}
