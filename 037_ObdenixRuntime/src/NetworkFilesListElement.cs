using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Linq;
using Obdenix.Common.Logging;
using Obdenix.Runtime.ConnectionManager;

namespace Obdenix.Runtime
{
	public class NetworkFilesListElement : ReloadableListElement
	{
		/// <summary>
		/// Invariant culture, month first, 24-hour clock, so the text is the same on every machine.
		/// </summary>
		private const string LastModifiedFormat = "MM/dd/yyyy HH:mm:ss";

		public string UNCFolder { get; private set; }
		public bool CheckSubfolders { get; private set; }
		public bool IncludeFolders { get; private set; }

		protected override void Validate()
		{
			if (string.IsNullOrWhiteSpace(UNCFolder))
			{
				throw new MessageException("No UNC folder has been configured for the network files data source.");
			}
		}

		protected override async System.Threading.Tasks.Task<bool> ReloadOverrideAsync(Guid? flowId = null)
		{
			// Trailing slashes and backslashes are trimmed so the path fits the joins and name
			// lookups that follow.
			var uncFolder = UNCFolder?.TrimEnd('/', '\\');
			if (string.IsNullOrEmpty(uncFolder))
			{
				Log.Info("No UNC folder configured (Network files).");
				return false;
			}
			
			// get connection for connection id (don't throw if no userName or password parsed)
			var userName = string.Empty;
			var password = string.Empty;
			// Credentials come only from a network-share connection; otherwise the share is read
			// as the current process identity.
			if (!string.IsNullOrEmpty(ConnectionId))
			{
				if (Connection is NetworkShareFileDirectResourceConnection networkShareFile)
				{
					userName = networkShareFile.UserName;
					password = networkShareFile.Password;
				}
			}

			var newItems = new ObjectElementCollection();
			var counter = 0;

			// no user or password
			if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(password))
			{
				AddFolderContent(newItems, uncFolder, ref counter);
			}
			// user name and password
			else
			{
				// set user and domain
				UserHelper.TryGetUserNameAndDomain(userName, out var cleanUserName, out var domain);

				// create network credentials
				var networkCredential = new System.Net.NetworkCredential(cleanUserName, password, domain);

				// add access to folder and files for current runtime, physical network connection for other processes
				using (var networkConnnection = new NetworkConnection(uncFolder, networkCredential))
				{
					// discover real network name ('path')
					await networkConnnection.InitializeNetworkNameAsync().ConfigureAwait(false);
					var uncPath = networkConnnection.NetworkName?.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) ?? uncFolder;
					
					// add folder content now
					AddFolderContent(newItems, uncPath, ref counter);
				}
			}

			Items = newItems;
			return true;
		}

		/// <summary>
		/// Depth-first order: the folder row, then each subfolder recursively, then the files.
		/// Because counter is passed by ref, MaxItems caps the total across all levels, and
		/// MaxItems of 0 or less means no limit.
		/// </summary>
		private void AddFolderContent(ObjectElementCollection items, string folderPath, ref int counter)
		{
			// check counter
			if (this.MaxItems > 0 && counter >= this.MaxItems) return;

			// add folder now
			if (IncludeFolders)
			{
				AddRow(items, folderPath, Path.GetFileName(folderPath), string.Empty, true, ref counter);
			}

			// add subfolders
			if (CheckSubfolders)
			{
				// Unreadable folders throw here, and nothing in this class catches it, so the
				// whole reload fails.
				var currentFolders = Directory.GetDirectories(folderPath, "*", SearchOption.TopDirectoryOnly);
				foreach (var currentFolder in currentFolders)
				{
					// check counter in loop
					if (this.MaxItems > 0 && counter >= this.MaxItems) return;
					
					// add recursive
					AddFolderContent(items, currentFolder, ref counter);
				}
			}
			
			// add files in current folder
			var filesInCurrentFolder = Directory.GetFiles(folderPath, "*", SearchOption.TopDirectoryOnly);
			foreach (var file in filesInCurrentFolder)
			{
				// check counter
				if (this.MaxItems > 0 && counter >= this.MaxItems) return;

				// get modify date
				var lastModified = File.GetLastWriteTime(file);
				
				// add file
				AddRow(items, file, Path.GetFileName(file), lastModified.ToString(LastModifiedFormat, CultureInfo.InvariantCulture), false, ref counter);
			}
		}

		/// <summary>
		/// Columns are filled by ElementName from Path, Name, LastModified and IsFolder; any other
		/// name gets an empty string.
		/// </summary>
		private void AddRow(ObjectElementCollection items, string path, string name, string lastModified, bool isFolder, ref int counter)
		{
			// make translation pairs
			var translationPairs = new Dictionary<string, object>(StringComparer.Ordinal)
			{
				{"Path", path}, 
				{"Name", name}, 
				{"LastModified", lastModified}, 
				{"IsFolder", isFolder}
			};

			// build object with supplied columns
			var row = new ObjectElement();
			foreach (var col in Columns)
			{
				// skip column if element name not set
				if (col?.ElementName is not { } elementName || string.IsNullOrEmpty(col.Name)) continue;

				// apply value if supplied
				translationPairs.TryGetValue(elementName, out var value);
				row.Add(col.CreateProperty(value ?? string.Empty));
			}
			
			// add to result list
			items.Add(row);
			counter++;
		}
		

		public override void LoadDataFromXml(XElement element)
		{
			base.LoadDataFromXml(element);

			foreach (var elem in element.Elements())
			{
				if (elem.Name.LocalName.Equals("UNCFolder", StringComparison.Ordinal))
				{
					UNCFolder = elem?.Value ?? string.Empty;
				}
				if (elem.Name.LocalName.Equals("CheckSubfolders", StringComparison.Ordinal))
				{
					// An unparsable value gives false.
					bool.TryParse(elem?.Value, out var csf);
					CheckSubfolders = csf;
				}
				if (elem.Name.LocalName.Equals("IncludeFolders", StringComparison.Ordinal))
				{
					bool.TryParse(elem?.Value, out var incFol);
					IncludeFolders = incFol;
				}
			}
		}

		// static 'constructor' from xml
		public new static NetworkFilesListElement FromXml(XElement element) => FromXml<NetworkFilesListElement>(new NetworkFilesListElement(), element, "NetworkFilesList");

	}
}
