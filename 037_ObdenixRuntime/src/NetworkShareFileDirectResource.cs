/*
 * Reads a file, or writes a file into a folder, on a file system path or network share. The path
 * comes from Source or SetFilePath and is run through ScriptHelper to resolve script expressions.
 * Credentials come from either an Excel username/password connection or a
 * NetworkShareFileDirectResourceConnection. With both user name and password set, the file is
 * reached through a NetworkConnection opened on its directory; otherwise the path is used
 * directly. Writes go through ResolveWriteTargetAsync first and then WriteWithCredentialsAsync.
 * Instances built with an Excel connection can only be read.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Xml.Linq;
using Obdenix.Common;
using Obdenix.Common.Logging;
using Obdenix.Runtime.ConnectionManager;

namespace Obdenix.Runtime
{
	public class NetworkShareFileDirectResource : ReloadableResource
	{
		/// <summary>
		/// Unresolved path template that takes precedence over Source; it is filled from Source on
		/// the first read or write if SetFilePath was never called.
		/// </summary>
		private string _filePath;
		/// <summary>
		/// Set only by the internal constructor; when present it supplies the credentials for
		/// reading, and writes throw NotImplementedException.
		/// </summary>
		private readonly ExcelUsernamePasswordConnection _innerExcelCon;

		public NetworkShareFileDirectResource()
		{
			// Default constructor for serialization
		}

		public NetworkShareFileDirectResource(string source) : base(source)
        {
        }

		/// <summary>
		/// Internal constructor used in case of excel file conversion.
		/// </summary>
		/// <param name="excelCon"></param>
		internal NetworkShareFileDirectResource(ExcelUsernamePasswordConnection excelCon) : base(excelCon.FileIdentifier)
		{
			_innerExcelCon = excelCon;
		}

		public override string GetNormalizedSource()
		{
			return Source;
		}

		protected override async Task<byte[]> GetContentAsync()
        {
            if (!(Connection is NetworkShareFileDirectResourceConnection) && _innerExcelCon == null)
            {
                throw new NullReferenceException("Direct network share resource, connection not found");
            }

			if(_filePath == null)
				_filePath = Source;

            // The script ID is derived from the resource ID, so each resource evaluates under its
            // own name.
            var filePath = await ScriptHelper.EvalTextAsync(ID + "_GetContent", _filePath, true);

            string userName = string.Empty;
            string password = string.Empty;

            if (_innerExcelCon != null)
            {
                userName = _innerExcelCon.Username;
                password = _innerExcelCon.Password;
            }
            else
            {
                userName = ((NetworkShareFileDirectResourceConnection)Connection).UserName;
                password = ((NetworkShareFileDirectResourceConnection)Connection).Password;
            }

			// An empty resolved path is logged and ends in null. Missing credentials read the path
			// as is. Otherwise the file is read through an authenticated connection.
			if (string.IsNullOrEmpty(filePath))
			{
                Log.Error("Unable to parse source details for network share.");
			}
			else if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(password))
			{
				// The read happens only if the file exists and file-manager access is granted;
				// otherwise the method falls through to null.
				if (File.Exists(filePath) && RuntimeApplication.Current.CheckAccess(RA.FileManager))
				{
					return await RuntimeApplication.Current.FileManager.ReadFileAsync(filePath).ConfigureAwait(false);
				}
			}
			else
			{
				UserHelper.TryGetUserNameAndDomain(userName, out var user, out var domain);

				var directoryName = Path.GetDirectoryName(filePath);
				var fileName = Path.GetFileName(filePath);

				var credentials = new NetworkCredential(user, password, domain);
				// The connection lives only for the duration of the read and is disposed
				// afterwards.
				using (var connection = new NetworkConnection(directoryName, credentials))
				{
					await connection.InitializeNetworkNameAsync().ConfigureAwait(false);

					// The file is looked up under the connection's NetworkName rather than the
					// original directory string.
					string completePath = Path.Combine(connection.NetworkName, fileName);
					if (File.Exists(completePath) && RuntimeApplication.Current.CheckAccess(RA.FileManager))
					{ 
						return await RuntimeApplication.Current.FileManager.ReadFileAsync(completePath).ConfigureAwait(false);
					}
				}
			}

			return null;
		}

		/// <summary>
		/// The new path is evaluated on the next read or write; no reload is triggered here.
		/// </summary>
		public void SetFilePath(string filePath)
		{
			_filePath = filePath;
		}

		public static NetworkShareFileDirectResource FromXml(XElement element)
		{
			return FromXml(new NetworkShareFileDirectResource(), element, "NetworkShareFileDirectResource");
		}


		/// <summary>
		/// Returns silently when the path cannot be resolved; an Excel-backed instance throws
		/// before that point.
		/// </summary>
		public override async Task WriteToSourceAsync(string content)
		{

			var resolvedPath = await ResolveWriteTargetAsync(ID + "_WriteToSource").ConfigureAwait(false);
			if (resolvedPath == null)
                return;

			await WriteWithCredentialsAsync(resolvedPath, path =>
			{
				RuntimeApplication.Current.FileManager.CreateFile(path, content);
			}).ConfigureAwait(false);
		}

		public override async Task WriteBytesToSourceAsync(string filename, byte[] content)
		{
			var resolvedPath = await ResolveWriteTargetAsync(ID + "_WriteBytesToSource").ConfigureAwait(false);
			if (resolvedPath == null)
				return;

			// Only the last segment of filename is kept and then cleaned. For example, with
			// resolved path "\\srv\share\a.txt" and filename "sub/b.bin", the target becomes
			// "\\srv\share\b.bin".
			var sanitizedFileName = StringExtensions.CleanFileName(Path.GetFileName(filename ?? string.Empty));
			if (string.IsNullOrEmpty(sanitizedFileName))
			{
				throw new ArgumentException("Filename must be provided and cannot be a directory path.", nameof(filename));
			}

			string directoryName = Path.GetDirectoryName(resolvedPath);
			if (string.IsNullOrEmpty(directoryName))
			{
				throw new InvalidOperationException($"Resource source '{resolvedPath}' does not contain a directory component.");
			}

			string completeFilePath = Path.Combine(directoryName, sanitizedFileName);

			await WriteWithCredentialsAsync(completeFilePath, path =>
			{
				RuntimeApplication.Current.FileManager.CreateFileFromBytes(path, content);
			}).ConfigureAwait(false);
		}

		/// <summary>
		/// Verifies the source, resolves any script expressions and returns the final file path.
		/// </summary>
		/// <returns>Resolved file path or <c>null</c> when it could not be determined.</returns>
		private Task<string> ResolveWriteTargetAsync(string scriptId)
		{
			// Same connection check as GetContentAsync, plus a refusal for Excel-backed instances.
			if (!(Connection is NetworkShareFileDirectResourceConnection) && _innerExcelCon == null)
			{
				throw new NullReferenceException("Direct network share resource, connection not found");
			}

			if (_innerExcelCon != null)
			{
				throw new NotImplementedException("Cannot write to excel.");
			}

			if (_filePath == null)
				_filePath = Source;

			// Uses the synchronous EvalText and wraps the result in completed tasks.
			var filePath = ScriptHelper.EvalText(scriptId, _filePath, true);

			if (string.IsNullOrEmpty(filePath))
			{
				Log.Error("Unable to parse source details for network share.");
				return Task.FromResult<string>(null);
			}

			return Task.FromResult(filePath);
		}

		/// <summary>
		/// Executes a write operation either directly or through the network share credentials.
		/// </summary>
		private async Task WriteWithCredentialsAsync(string filePath, Action<string> writeAction)
		{
			// The direct cast relies on ResolveWriteTargetAsync having run first, because that
			// call rejects instances without this connection type.
			var userName = ((NetworkShareFileDirectResourceConnection)Connection).UserName;
			var password = ((NetworkShareFileDirectResourceConnection)Connection).Password;

			try
			{
				RuntimeApplication.Current.CheckAccess(RA.FileManager);

				if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(password))
				{
					writeAction(filePath);
					return;
				}

				UserHelper.TryGetUserNameAndDomain(userName, out var user, out var domain);

				var directoryName = Path.GetDirectoryName(filePath);
				var fileName = Path.GetFileName(filePath);

				var credentials = new NetworkCredential(user, password, domain);
				using (var connection = new NetworkConnection(directoryName, credentials))
				{
					await connection.InitializeNetworkNameAsync().ConfigureAwait(false);

					string completePath = Path.Combine(connection.NetworkName, fileName);
					writeAction(completePath);
				}
			}
			catch (Exception ex)
			{
				// Every failure, including from the write action, is rewrapped with the unresolved
				// _filePath in the message and the original exception as the inner exception.
				throw new InvalidOperationException($"Could not write to file '{_filePath}': {ex.Message}", ex);
			}
		}
	}
}
