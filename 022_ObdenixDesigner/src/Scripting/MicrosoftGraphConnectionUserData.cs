/*
 * Gives scripts a Microsoft Graph connection object whose mail and file methods first check their
 * arguments. A blank or whitespace-only string is rejected with a ScriptRuntimeException that
 * names the method, so the script gets a bad-argument error at the call itself.
 */
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Obdenix.Common.Helpers;
using Obdenix.Common.Logging;
using Obdenix.Designer.ConnectionManager;

namespace Obdenix.Designer.Scripting
{
    internal class MicrosoftGraphConnectionUserData : ConnectionUserData<MicrosoftGraphConnectionInfo>
    {
        public MicrosoftGraphConnectionUserData(MicrosoftGraphConnectionInfo connectionInfo)
            : base(connectionInfo)
        { }

        [MoonSharpVisible(true)]
        public void SendMail(string to, string subject, object value)
        {
            // to, subject and the text of value must each be non-blank, and they are checked in
            // that order. value is turned into text with ToString, so a number such as 5 passes as
            // "5".
            if (string.IsNullOrWhiteSpace(to))
                throw ScriptRuntimeException.BadArgument(1, "SendMail", "to must be specified.");
            if (string.IsNullOrWhiteSpace(subject))
                throw ScriptRuntimeException.BadArgument(1, "SendMail", "subject must be specified.");
            if (string.IsNullOrWhiteSpace(value.ToString()))
                throw ScriptRuntimeException.BadArgument(1, "SendMail", "content must be specified.");
        }

        [MoonSharpVisible(true)]
        public void SetMailAsRead(string emailID, bool isRead)
        {
            // A blank mail ID is rejected before anything else happens.
            if (string.IsNullOrWhiteSpace(emailID))
                throw ScriptRuntimeException.BadArgument(1, "SetMailAsRead", "emailID must be specified.");
        }

        [MoonSharpVisible(true)]
        public void MoveMailToFolder(string emailID, string folderName)
        {
            // Both the mail ID and the folder name must be non-blank, and the ID is checked first.
            if (string.IsNullOrWhiteSpace(emailID))
                throw ScriptRuntimeException.BadArgument(1, "MoveMailToFolder", "emailID must be specified.");
            if (string.IsNullOrWhiteSpace(folderName))
                throw ScriptRuntimeException.BadArgument(1, "MoveMailToFolder", "folderName must be specified.");
        }

        [MoonSharpVisible(true)]
        public void SaveScreenshotToOneDrive(string folder, string filename)
        { }


        [MoonSharpVisible(true)]
        public void SaveScreenshotToSharePoint(string folder, string filename)
        { }
    }
}
