/*
 * Gives scripts blocking wrappers around mail and file-upload calls on a MicrosoftGraphConnection.
 * Each method checks its required string arguments and waits on the connection's async call with
 * GetAwaiter().GetResult(). It then rewraps any exception as a ScriptRuntimeException so the error
 * reaches the script. The two Base64 upload methods report a FormatException as an invalid Base64
 * string.
 */
using System;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Obdenix;
using Obdenix.Common.Logging;
using Obdenix.Runtime.ConnectionManager;

namespace Obdenix.Runtime.Scripting
{
	public class MicrosoftGraphConnectionUserData : ConnectionUserData<MicrosoftGraphConnection>
	{
		public MicrosoftGraphConnectionUserData(MicrosoftGraphConnection connection)
			: base(connection)
		{
		}

		[MoonSharpVisible(true)]
		public void SendMail(string to, string subject, string content)
		{
			// Blank or whitespace arguments fail before any request is made.
			if (string.IsNullOrWhiteSpace(to))
			{
				throw ScriptRuntimeException.BadArgument(1, "SendMail", "to must be specified.");
			}
			if (string.IsNullOrWhiteSpace(subject))
			{
				throw ScriptRuntimeException.BadArgument(1, "SendMail", "subject must be specified.");
			}
			if (string.IsNullOrWhiteSpace(content))
			{
				throw ScriptRuntimeException.BadArgument(1, "SendMail", "content must be specified.");
			}
			try
			{
				// GetResult blocks until the task finishes and rethrows the task's own exception
				// rather than an AggregateException, so the wrapped exception is the underlying
				// one.
				base.Value.PostOutlookMailAsync(to, subject, content).GetAwaiter().GetResult();
				// Logged only after the call returned without throwing.
				Log.Info("Mail successfully sent to " + to);
			}
			catch (Exception ex)
			{
				// Wrapping turns any failure, including network or service errors, into a script
				// runtime error.
				throw new ScriptRuntimeException(ex);
			}
		}

		[MoonSharpVisible(true)]
		public void SendMailWithAttachment(string to, string subject, string content, string base64Content, string fileName)
		{
			// All five arguments, including the Base64 attachment content and the file name, must
			// be non-blank.
			if (string.IsNullOrWhiteSpace(to))
			{
				throw ScriptRuntimeException.BadArgument(1, "SendMailWithAttachment", "to must be specified.");
			}
			if (string.IsNullOrWhiteSpace(subject))
			{
				throw ScriptRuntimeException.BadArgument(1, "SendMailWithAttachment", "subject must be specified.");
			}
			if (string.IsNullOrWhiteSpace(content))
			{
				throw ScriptRuntimeException.BadArgument(1, "SendMailWithAttachment", "content must be specified.");
			}
			if (string.IsNullOrWhiteSpace(base64Content))
			{
				throw ScriptRuntimeException.BadArgument(1, "SendMailWithAttachment", "base64Content must be specified.");
			}
			if (string.IsNullOrWhiteSpace(fileName))
			{
				throw ScriptRuntimeException.BadArgument(1, "SendMailWithAttachment", "fileName must be specified.");
			}
			try
			{
				// The Base64 content and file name are passed through to the connection unchanged.
				base.Value.PostOutlookMailWithAttachmentAsync(to, subject, content, base64Content, fileName).GetAwaiter().GetResult();
				Log.Info("Mail with attachment successfully sent to " + to);
			}
			catch (Exception ex)
			{
				throw new ScriptRuntimeException(ex);
			}
		}

		[MoonSharpVisible(true)]
		public void SetMailAsRead(string emailID, bool isRead)
		{
			if (string.IsNullOrWhiteSpace(emailID))
			{
				throw ScriptRuntimeException.BadArgument(1, "SetMailAsRead", "emailID must be specified.");
			}
			try
			{
				// isRead is passed through unchanged.
				base.Value.PatchOutlookMailAsReadAsync(emailID, isRead).GetAwaiter().GetResult();
			}
			catch (Exception ex)
			{
				throw new ScriptRuntimeException(ex);
			}
		}

		[MoonSharpVisible(true)]
		public void MoveMailToFolder(string emailID, string folderName)
		{
			if (string.IsNullOrWhiteSpace(emailID))
			{
				throw ScriptRuntimeException.BadArgument(1, "MoveMailToFolder", "emailID must be specified.");
			}
			if (string.IsNullOrWhiteSpace(folderName))
			{
				throw ScriptRuntimeException.BadArgument(1, "MoveMailToFolder", "folderName must be specified.");
			}
			string targetFolderEncoded = folderName;
			try
			{
				base.Value.PostOutlookMailToFolderAsync(emailID, targetFolderEncoded).GetAwaiter().GetResult();
			}
			catch (Exception ex)
			{
				throw new ScriptRuntimeException(ex);
			}
		}

		[MoonSharpVisible(true)]
		public void SaveScreenshotToOneDrive(string folder, string filename)
		{
			// No argument checks here, so folder and file name go straight to the connection.
			try
			{
				base.Value.PostSaveScreenshotToOneDriveAsync(folder, filename).GetAwaiter().GetResult();
			}
			catch (Exception ex)
			{
				throw new ScriptRuntimeException(ex);
			}
		}

		[MoonSharpVisible(true)]
		public void SaveBase64ToOneDrive(string folder, string filename, string base64Content)
		{
			// folder is not checked; only filename and base64Content are required.
			if (string.IsNullOrWhiteSpace(filename))
			{
				throw ScriptRuntimeException.BadArgument(1, "SaveBase64ToOneDrive", "filename must be specified.");
			}
			if (string.IsNullOrWhiteSpace(base64Content))
			{
				throw ScriptRuntimeException.BadArgument(2, "SaveBase64ToOneDrive", "base64Content must be specified.");
			}
			try
			{
				base.Value.PostSaveBase64ToOneDriveAsync(folder, filename, base64Content).GetAwaiter().GetResult();
			}
			catch (FormatException ex)
			{
				throw new ScriptRuntimeException("Invalid base64 string: " + ex.Message);
			}
			catch (Exception ex)
			{
				throw new ScriptRuntimeException(ex);
			}
		}

		[MoonSharpVisible(true)]
		public void SaveScreenshotToSharePoint(string folder, string filename)
		{
			try
			{
				// Same blocking and wrapping pattern as the OneDrive screenshot upload, with no
				// argument checks.
				base.Value.PostSaveScreenshotToSharePointAsync(folder, filename).GetAwaiter().GetResult();
			}
			catch (Exception ex)
			{
				throw new ScriptRuntimeException(ex);
			}
		}

		[MoonSharpVisible(true)]
		public void SaveBase64ToSharePoint(string folder, string filename, string base64Content)
		{
			if (string.IsNullOrWhiteSpace(filename))
			{
				throw ScriptRuntimeException.BadArgument(1, "SaveBase64ToSharePoint", "filename must be specified.");
			}
			if (string.IsNullOrWhiteSpace(base64Content))
			{
				throw ScriptRuntimeException.BadArgument(2, "SaveBase64ToSharePoint", "base64Content must be specified.");
			}
			try
			{
				// Mirrors the OneDrive Base64 upload, including the FormatException message.
				base.Value.PostSaveBase64ToSharePointAsync(folder, filename, base64Content).GetAwaiter().GetResult();
			}
			catch (FormatException ex)
			{
				throw new ScriptRuntimeException("Invalid base64 string: " + ex.Message);
			}
			catch (Exception ex)
			{
				throw new ScriptRuntimeException(ex);
			}
		}
	}
}
