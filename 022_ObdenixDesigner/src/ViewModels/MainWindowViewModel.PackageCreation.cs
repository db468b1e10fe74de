/*
 * These members of the main window view model cover the designer's package and template workflow:
 * clipboard template commands, the online update check, the recent-file list with rendered
 * template previews, and creating or opening packages. CreateNewPackage, CreateNewDataPackage and
 * CreateNewPackageAsync each build a PackageInfo and pass it to CreateNewPackageInternal. That
 * method normalises the package, stores it in Package, merges the built-in function scripts and
 * calls CreatePackageExplorerItems to rebuild the explorer tree while keeping its expansion state.
 * Extension checking collects custom lists whose extension is missing and can download and install
 * those extensions before the tree is rebuilt. The members share Package, PackageExplorerItems,
 * RecentTemplates, TempPackageResourcesFolderPath and the RecentFileListManager singleton.
 */
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core.Versioning;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.ExitPoints;

namespace Obdenix.Designer.ViewModels;

using Core;
using Obdenix.Common.Core.Versioning;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Dynamic;
using DataModels;
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.TextFormatting;
using System.Threading.Tasks;
using Obdenix.Common.Helpers;
using Xceed.Wpf.Toolkit;
using Obdenix.ExtensionKit.Hosting;

internal partial class MainWindowViewModel : ViewModelBase
{
	/// <summary>
	/// The copy command needs exactly one selected item, and that item must be a tile, list view or
	/// tile view item whose model has a data Source. The "or" patterns bind inside the "is", so the
	/// single-selection check applies to all three kinds.
	/// </summary>
	public bool CanCopyTemplateCommand() {
		if (MainWindow.Current.Designer.IsSingleSelection() && MainWindow.Current.Designer.SelectedItem is TileItem {Model.Source: not null}
			or ListView2Item {Model.Source: not null} or TileView2Item {Model.Source: not null})
			return true;

		return false;
	}

	/// <summary>
	/// The first clipboard probe only sets the template's item type. That type picks which model
	/// kind the selected controls must have, and each of them needs a Source set.
	/// </summary>
	public bool CanPasteTemplateCommand() {
		ClipboardHelper.IsDataTemplateAvailable(out Type type);
		IEnumerable<ControlInfo> datasourceTiles = null;
		if (type == typeof(TileItem)) {
			datasourceTiles = MainWindow.Current.Designer.SelectedItems.Cast<DesignerControl>()
				.Where(a => a.Model is TileInfo {Source: not null}).Select(a => (TileInfo) a.Model).ToList();
		} else if (type == typeof(ListView2Item)) {
			datasourceTiles = MainWindow.Current.Designer.SelectedItems.Cast<DesignerControl>()
				.Where(a => a.Model is ListView2Info {Source: not null}).Select(a => (ListView2Info) a.Model).ToList();
		} else if (type == typeof(TileView2Item)) {
			datasourceTiles = MainWindow.Current.Designer.SelectedItems.Cast<DesignerControl>()
				.Where(a => a.Model is TileView2Info {Source: not null}).Select(a => (TileView2Info) a.Model).ToList();
		}

		// datasourceTiles stays null when the clipboard holds no template or a type other than the
		// three handled here.
		if (datasourceTiles == null)
			return false;

		if (!datasourceTiles.Any())
			return false;
		// Every selected control must match, not just some of them. For example, with three items
		// selected and only two TileInfo models that have a source, the counts are 2 and 3 and
		// paste is refused.
		if (datasourceTiles.Count() != MainWindow.Current.Designer.SelectedItems.Count)
			return false;

		if (!ClipboardHelper.IsDataTemplateAvailable(out type))
			return false;

		// The command stays enabled only if the clipboard template can actually be read back, not
		// merely detected.
		if (!ClipboardHelper.TryGetDataTemplate(out type, out TemplateInfo templateInfo))
			return false;

		return true;
	}

	/// <summary>
	/// ConfigureAwait(true) resumes on the captured context, which here must be the UI thread
	/// because the continuation recolours a menu control. A failed lookup is only logged at info
	/// level and the user sees nothing.
	/// </summary>
	async Task CheckNewVersionAsync()
	{
		try
		{
			var latestVersion = await VersionHelper.ReadLatestDesignerVersionAsync().ConfigureAwait(true);
			if (CurrentVersion.Version.SmallerThan(latestVersion))
			{
				this.NewProductVersion = latestVersion;

				new ImageSourceConverter();

				var updateMenu = MainWindow.Current.UpdateDropdownMenu;
				// The "as" cast yields null when the resource is missing or is not a Brush, so red
				// is used in either case.
				var errorBrush = Application.Current.Resources["ErrorStatusBrush"] as System.Windows.Media.Brush;
				if (null == errorBrush)
				{
					errorBrush = Brushes.Red;
				}
				updateMenu.Foreground = errorBrush;
			}
		}
		catch (Exception e)
		{
			LogHelper.Info(ResourcesHelper.GetValue("_General_NoConnectionToTheUpdateServerPossible_PleaseCheckYourInterne") + ":\r\n" + e.Message);
		}
	}

	/// <summary>
	/// Change tracking is cleared on the package first; HasChanges is then raised so that bindings
	/// re-read the now-false value.
	/// </summary>
	public void SetUnchanged()
	{
		this.Package.SetUnchanged();
		this.RaisePropertyChanged("HasChanges");
	}

	/// <summary>
	/// Hub file directories are stored with forward slashes. All further work is queued on the UI
	/// dispatcher: update or add the RecentFileListManager entry, sort it, keep a matching
	/// RecentTemplates entry, and finally try to render and save a preview image for the file.
	/// </summary>
	public void AddRecentFile(string fileName, bool isHubFile = false)
	{
		if (RecentFileListManager.Instance != null)
		{
			string name = Path.GetFileName(fileName);
			// For example, "C:\Work\a.pbcx" gives the name "a.pbcx" and, for a hub file, the
			// directory "C:/Work"; otherwise the directory is "C:\Work".
			string filepath = isHubFile
				? Path.GetDirectoryName(fileName)!.Replace('\\', '/')
				: Path.GetDirectoryName(fileName);
			MainWindow.Current.Dispatcher.TryRunAsync(async () =>
			{
				// An entry counts as the same file only when both directory and name match. A
				// match only gets its LastAccessed refreshed, so the list holds no duplicates for
				// one path.
				RecentFile item = RecentFileListManager.Instance.Find(i => i.Path == filepath && i.Name == name);
				if (item == null)
				{
					item = new RecentFile
					{
						Name = name,
						Path = filepath,
						LastAccessed = DateTime.Now
					};

					RecentFileListManager.Instance.Add(item);
				}
				else
				{
					item.LastAccessed = DateTime.Now;
				}

				RecentFileListManager.Instance.Sort();

				ObdenixTemplate entry;
				// Recent-template entries are matched on directory plus file name joined with a
				// backslash, so the path built here must use the same separator as
				// ObdenixTemplateRecentFile.Path or a second entry is added for the same file.
				if (RecentTemplates.Cast<ObdenixTemplate>().ToList().FirstOrDefault(i =>
					    (i as ObdenixTemplateRecentFile)?.Path == filepath + "\\" + name) is null)
				{
					entry = new ObdenixTemplateRecentFile
					{
						Name = item.Name,
						file = item,
						TreeViewItem = new TreeViewRootNodeItem(item.Name, TreeViewNodeItemTypes.File)
					};
					// The lambda captures this particular entry, so each recent template's Apply
					// command opens its own workspace file.
					entry.ApplyCommand = new CommandHandler(param => this.ApplyWorkspaceTemplate(entry as ObdenixTemplateRecentFile), true);
					RecentTemplates.Add(entry);
				}
				else
				{
					// The null-forgiving operator is backed by the lookup just above, which found
					// an entry with this key.
					entry = (ObdenixTemplateRecentFile) RecentTemplates.Cast<ObdenixTemplate>().ToList().FirstOrDefault(i =>
						(i as ObdenixTemplateRecentFile)?.Path == filepath + "\\" + name)!;
					entry.Name = item.Name;
					((ObdenixTemplateRecentFile)entry).Path = item.Path;
					Array.Sort(RecentTemplates.ToArray(), (x, y) => DateTime.Compare(((ObdenixTemplateRecentFile) y).LastAccessed,
						((ObdenixTemplateRecentFile) x).LastAccessed));

				}
				//Load Image
				try
				{
					// The file path is rebuilt from the stored directory and name joined with a
					// backslash, the same key the template entries use.
					if (File.Exists(filepath + "\\" + name))
					{
						// Read the file contents
						string json;
						// Three file formats are read. A name starting with "." is an encrypted
						// container whose Encrypted field is taken as JSON directly. A ".pbcx"
						// file holds that field as base64 of UTF-8 JSON. Anything else is treated
						// as a zip archive.
						if (name.StartsWith("."))
						{
							var data = File.ReadAllBytes(filepath + "\\" + name);
							var encryptedHubpackage = Cryptography.Instance.DataFromByteArray<EncryptedHubpackage>(data);
							json = encryptedHubpackage.Encrypted;
						}
						else if (name.EndsWith(".pbcx"))
						{
							var data = File.ReadAllBytes(filepath + "\\" + name);
							var encryptedHubpackage = Cryptography.Instance.DataFromByteArray<EncryptedHubpackage>(data);
							byte[] decryptedBytes = Convert.FromBase64String(encryptedHubpackage.Encrypted);
							json = System.Text.Encoding.UTF8.GetString(decryptedBytes);
						}
						else
						{
							string zipFilePath = filepath + "\\" + name;
							// Archives are extracted to a temp folder named after the file without
							// its extension. An existing folder is reused as is, so a different
							// archive with the same file name shows the earlier extracted
							// contents.
							string tempFolder = Path.Combine(System.IO.Path.GetTempPath(), "ObdenixDesignerTemplates",
								Path.GetFileNameWithoutExtension(name));

							// Wenn Ordner nicht existiert, entpacken
							if (!Directory.Exists(tempFolder))
							{
								Directory.CreateDirectory(tempFolder);

								ZipHelper.ExtractZipFile(zipFilePath, tempFolder);

							}


							// Inside the extracted archive the package JSON sits at
							// MainPackageFileFilePath, the same entry CreateNewPackageAsync reads
							// from zips.
							string jsonFilePath = Path.Combine(tempFolder, MainPackageFileFilePath);
							if (File.Exists(jsonFilePath))
							{
								json = File.ReadAllText(jsonFilePath);
							}
							else
							{
								json = "";
							}
						}
						var serializer = new Serializer();
						var hub = serializer.ParseFromString(json);

						// Only the first screen of the template is drawn in the preview.
						var dynamicScreen = hub?.Screens?[0];

						//Render visual tree for the preview image
						var canvasWidth = hub?.Manifest?.Screen?.Width ?? 800;
						var canvasHeight = hub?.Manifest?.Screen?.Height ?? 600;
						// The smaller of the two ratios scales the whole screen into a square of
						// MaximumDescriptionTileSize while keeping its aspect ratio. For an 800 by
						// 600 screen the width ratio is the smaller one, so the width is the side
						// that fills the tile.
						var useZoom = Math.Min(MaximumDescriptionTileSize / canvasWidth, MaximumDescriptionTileSize / canvasHeight);
						var canvas = new Canvas();
						canvas.Width = canvasWidth * useZoom;
						canvas.Height = canvasHeight * useZoom;

						var indexInView = 0;

						// Each visual element is rendered by the resource controller for its type.
						// The dynamic casts let overload resolution pick the controller and render
						// method at run time.
						foreach (var visualElement in dynamicScreen?.VisualElements!)
						{
							IResourceController resourceController = PackageController.Current.GetResourceControllerForVisualElement((dynamic)visualElement);
							DesignerControl renderedElement = ((dynamic)resourceController).RenderVisualElementDesignerControl((dynamic)visualElement, null) as DesignerControl;

							var elementWidth = ((dynamic)renderedElement.Model).Width * useZoom;
							var elementHeight = ((dynamic)renderedElement.Model).Height * useZoom;

							renderedElement.Width = elementWidth;
							renderedElement.Height = elementHeight;

							// The rotation centre defaults to the middle of the element. If the
							// renderer already set a RotateTransform, its absolute centre is
							// turned into fractions of the scaled size.
							var rotatePoint = new Point(0.5, 0.5); // left Point(0, 0), right Point(1, 0), center Point(0.5,0.5)
							if (renderedElement.RenderTransform is RotateTransform rotate)
								rotatePoint = new Point(rotate.CenterX / elementWidth, rotate.CenterY / elementHeight);

							// The new transform takes the model's Angle and rescales the relative
							// centre to the zoomed size, so rotation pivots on the same spot after
							// scaling.
							var rotateTransform = new RotateTransform(((dynamic)renderedElement.Model).Angle, elementWidth * rotatePoint.X, elementHeight * rotatePoint.Y);
							renderedElement.RenderTransform = rotateTransform;

							((dynamic)renderedElement.Model).X *= useZoom;
							((dynamic)renderedElement.Model).Y *= useZoom;

							// The zoom was just applied to X and Y on the rendered element's Model
							// itself, and those scaled values place the control on the canvas.
							Canvas.SetLeft(renderedElement, ((dynamic)renderedElement.Model).X);
							Canvas.SetTop(renderedElement, ((dynamic)renderedElement.Model).Y);
							// The running index inserts the children in source order, so later
							// elements draw on top as in the original screen.
							canvas.Children.Insert(indexInView, renderedElement);

							indexInView++;
						}

						// The designer is assigned to HubController before GetTemplateId runs,
						// which reads the first manifest asset.
						HubController.Instance.Designer = MainWindow.Current.Designer;
						entry.AssetId = HubController.Instance.GetTemplateId(hub?.Manifest.Assets[0]);
						Array.Sort(RecentTemplates.ToArray(), (x, y) => DateTime.Compare(((ObdenixTemplateRecentFile) y).LastAccessed,
							((ObdenixTemplateRecentFile) x).LastAccessed));
						// The preview image is saved under the template's full file path.
						SaveWorkspaceTemplateImage(canvas, filepath + "\\" + name);
					}
				}
				catch
				{
					//If load image from template fails replace it with placeholder image
					if (RecentFileListManager.Instance.TemplateFolder != MainWindow.Current.NewWorkspaceAssistant.NewWorkspaceTemplateListBox.SelectedItem as string)
					{
						// Any failure while reading or rendering falls back to the placeholder
						// image from the template folder. This is skipped when that folder is the
						// item selected in the new-workspace list.
						TemplateImage tmpImage = Serializer.Deserialize<TemplateImage>(Path.Combine(RecentFileListManager.Instance.TemplateFolder, "placeholder.pboard"));
						if (tmpImage != null)
						{
							var recentElemImage =
								(MainWindow.Current.RecentPanel.TemplateListBox.FindName($"image_{entry.Name}") as System.Windows.Controls.Image);
							var helpImage =
								(MainWindow.Current.NewWorkspaceAssistant.NewWorkspaceTemplateListBox.FindName($"image_{entry.Name}") as System.Windows.Controls.Image);
							// The placeholder stores its picture as base64. OnLoad caching makes
							// the bitmap decode the whole stream during EndInit.
							var base64String = tmpImage.Image;
							var decodedBytes = Convert.FromBase64String(base64String);
							var memoryStream = new MemoryStream(decodedBytes);
							var bitmap = new BitmapImage();
							bitmap.BeginInit();
							bitmap.StreamSource = memoryStream;
							bitmap.CacheOption = BitmapCacheOption.OnLoad;
							bitmap.EndInit();
							// Both the recent panel and the new-workspace assistant look up an
							// image named "image_" plus the entry name. Either one may be missing,
							// and the same bitmap goes to whichever is found.
							if (recentElemImage != null)
							{
								recentElemImage.Source = bitmap;
							}
							if (helpImage != null)
							{
								helpImage.Source = bitmap;
							}
						}
					}
				}
			});
		}
	}

	/// <summary>
	/// The manager list is loaded first if needed, so that the entry is removed from loaded data
	/// and the saved file reflects that.
	/// </summary>
	public void RemoveRecentFile(RecentFile item)
	{
		if (RecentFileListManager.Instance != null)
		{
			if (!RecentFileListManager.Instance.IsLoaded)
			{
				RecentFileListManager.Instance.Load();
			}

			// Template entries use the directory, a backslash and the name as their key, the same
			// form AddRecentFile builds.
			RecentTemplates.RemoveAll(i =>
				(i as ObdenixTemplateRecentFile)?.Path == item.Path + "\\" + item.Name);

			RecentFileListManager.Instance.Remove(item);
			RecentFileListManager.Instance.Save();
		}
	}

	/// <summary>
	/// The overload takes one full path. The path string as given is the key for RecentTemplates,
	/// while the manager receives a new RecentFile holding only the split name and directory.
	/// </summary>
	public void RemoveRecentFile(string filePath)
	{
		if (RecentFileListManager.Instance != null)
		{
			if (!RecentFileListManager.Instance.IsLoaded)
			{
				RecentFileListManager.Instance.Load();
			}

			var name = Path.GetFileName(filePath);
			var path = Path.GetDirectoryName(filePath);

			RecentTemplates.RemoveAll(i =>
				(i as ObdenixTemplateRecentFile)?.Path == filePath);

			RecentFileListManager.Instance.Remove(new RecentFile { Name = name, Path = path });
			RecentFileListManager.Instance.Save();
		}
	}

	#region open/save/neu

	/// <summary>
	/// A null manifest keeps the default Manifest that PackageInfo starts with.
	/// </summary>
	public void CreateNewPackage()
	{
		this.CreateNewPackage(null);
	}

	public void CreateNewPackage(ManifestInfo manifest)
	{
		var package = new PackageInfo();
		package.Type = PackageInfoTypes.UI;

		if (manifest != null)
		{
			package.Manifest = manifest;
		}

		// UI packages register their manifest with the theme service before the temp folder is
		// made and the package is loaded.
		Designer.UI.DesignerTemplates.PackageThemeService.SetManifest(package.Manifest, true);

		// The temp package folder is created before CreateNewPackageInternal, whose exit points
		// receive the resources folder path.
		this.CreateNewTempPackageFolder(package);
		// Passing true makes CreateNewPackageInternal add a DateTime data element to every new
		// package.
		this.CreateNewPackageInternal(package, null, true);

		// A new package has no save folder and no hub file, so paths left from a previous package
		// are cleared.
		this.PackageFolderPath = null;
		this.ObdenixHubFilePath = null;
	}

	/// <summary>
	/// Data packages skip the theme registration. CreateNewPackageInternal gives them an empty flow
	/// instead of a screen.
	/// </summary>
	public void CreateNewDataPackage(ManifestInfo manifest)
	{
		var package = new PackageInfo();
		package.Type = PackageInfoTypes.Data;

		if (manifest != null)
		{
			package.Manifest = manifest;
		}

		this.CreateNewTempPackageFolder(package);
		this.CreateNewPackageInternal(package, null, true);

		this.PackageFolderPath = null;
		this.ObdenixHubFilePath = null;
	}

	/// <summary>
	/// This opens a package archive, and optionally a hub file beside it, into a PackageInfo and
	/// loads it. It returns false when PackageFilesReader refuses the contents or when any step
	/// throws. In that case the error is logged and the splash screen is flagged if it is showing.
	/// </summary>
	public async Task<bool> CreateNewPackageAsync(string packageZipFilePath, string id = null,
		bool isLoadedWithSplashScreen = false, string obdenixHubPath = null, bool testPackage = false)
	{
		try
		{
			PackageInfo package = null;
			// The using declaration keeps the archive stream open until the method returns.
			using var packageZipArchive = new ZipArchive(File.OpenRead(packageZipFilePath), ZipArchiveMode.Read);

			var packageJsonFileFound = false;
			ObdenixHubInfo obdenixHubInfo = null;

			if (obdenixHubPath != null)
			{
				// The hub file is base64 text of JSON. The UTF8Encoding with BOM detection strips
				// a leading byte-order mark before Newtonsoft parses it.
				byte[] hubBytes = Convert.FromBase64String(File.ReadAllText(obdenixHubPath));

				var decoder = new UTF8Encoding(true);
				ObdenixHub obdenixHub;

				using (var reader = new StreamReader(new MemoryStream(hubBytes), decoder, true))
				{
					obdenixHub = JsonConvert.DeserializeObject<ObdenixHub>(await reader.ReadToEndAsync());

				}

				obdenixHubInfo = ObdenixHubHelper.ParseFromObdenixHub(obdenixHub);

			}

			// Only non-resource entries are read into memory, keyed by their path in the archive.
			// Resources are extracted to disk further down.
			Dictionary<string, byte[]> extractedContents =
				ZipArchiveExtensions.ExtractNonResourcesInZipFileAsMemory(packageZipArchive);

			// A package saved with a password is opened only with it.
			if (!PackageFilesReader.TryRead(extractedContents, out var manifest, out var connections))
			{
				return false;
			}

			// The package JSON entry is optional; without it an empty PackageInfo is used.
			if (extractedContents != null && extractedContents.TryGetValue(MainPackageFileFilePath, out var packageJsonBytes))
			{
				using (StreamReader sr = new StreamReader(new MemoryStream(packageJsonBytes)))
				{
					var json = await sr.ReadToEndAsync();

					var serializer = new Serializer();
					// An empty entry becomes "{}" so that the parser receives an empty object
					// rather than no text.
					if (json == "")
					{
						json = "{}";
					}

					package = serializer.ParseFromString(json);
					// A parser result of null counts as no package JSON and leads to the
					// empty-package branch.
					packageJsonFileFound = package != null;
				}
			}

			// The resources folder must exist before the archive's resources are extracted into
			// it.
			this.CreateTempPackageResourcesFolder();

				if (packageJsonFileFound)
				{
					ZipHelper.ExtractResourcesInZipFile(packageZipFilePath, this.TempPackageResourcesFolderPath);

					// The manifest, connections and function scripts are saved beside the package
					// JSON (which leaves them out), so they are read back from there.
					package.Manifest = manifest ?? package.Manifest;
					package.Connections = connections ?? package.Connections;
					// Function scripts come from a JSON file among the extracted resources and are
					// kept only if that file exists.
					var functionScriptsFilePath = Path.Combine(this.TempPackageResourcesFolderPath, "ScriptFunctionCollection.json");
					if (File.Exists(functionScriptsFilePath))
						package.FunctionScripts = JsonHelper.DeserializeObject<FunctionScriptInfoCollection>(File.ReadAllText(functionScriptsFilePath));
				}
				else
				{
					package = new PackageInfo();
				}



			if (obdenixHubInfo != null)
			{
				package.ObdenixHubInfo = obdenixHubInfo;
				this.ObdenixHubInfo = obdenixHubInfo;
				this.ObdenixHubFilePath = obdenixHubPath;
				// A hub-opened package treats the hub file's directory as its package folder.
				this.PackageFolderPath = Path.GetDirectoryName(obdenixHubPath);

				// The manifest merge and the recent-hub entry both need the hub's Origin; without
				// it only the hub info and paths are set.
				if (package.ObdenixHubInfo.ObdenixHub != null &&
				    package.ObdenixHubInfo.ObdenixHub.Origin != null)
				{
					if (package.Manifest != null)
					{
						// The package's minimum designer version is raised to the hub's version,
						// never lowered. For example, package 2.1 with hub 2.3 becomes 2.3, while
						// package 2.5 with hub 2.3 stays 2.5. A missing value takes the hub's.
						if (package.Manifest.MinimumDesignerVersion == null)
						{
							package.Manifest.MinimumDesignerVersion = package.ObdenixHubInfo.ObdenixHub.Manifest.MinimumDesignerVersion;
						}
						else if (package.Manifest.MinimumDesignerVersion.SmallerThan(package.ObdenixHubInfo.ObdenixHub.Manifest.MinimumDesignerVersion))
						{
							package.Manifest.MinimumDesignerVersion = package.ObdenixHubInfo.ObdenixHub.Manifest.MinimumDesignerVersion;
						}

						package.Manifest.AssetGroup = package.ObdenixHubInfo.ObdenixHub.Manifest.AssetGroup;

						// The asset list is replaced by the hub's assets, not merged, and it is
						// created first if it is null.
						if (package.Manifest.Assets == null)
							package.Manifest.Assets = new List<AssetManifestInfo>();
						else
							package.Manifest.Assets.Clear();

						package.Manifest.Assets.AddRange(package.ObdenixHubInfo.ObdenixHub.Manifest.Assets);
					}

					// Only a User account marks the entry as a hub template. Every other account
					// type, and a missing account, marks it as a demo template.
					int typeId = package.ObdenixHubInfo.ObdenixHub.Origin.Account?.Type == AccountTypes.User
						? RecentFileTypes.HubTemplate
						: RecentFileTypes.HubDemoTemplate;

					RecentFileListManager.Instance.Add(new RecentFile
					{
						HubId = package.ObdenixHubInfo.ObdenixHub.Origin.Id,
						HubCategory = package.ObdenixHubInfo.ObdenixHub.Origin.Type,
						File = package.ObdenixHubInfo.ObdenixHub.Origin.File,
						Name = package.ObdenixHubInfo.ObdenixHub.Origin.File,
						Image = package.ObdenixHubInfo.ObdenixHub.Origin.Image,
						Type = typeId,
						IsDremio = package.ObdenixHubInfo.ObdenixHub.Origin.IsDremio,
						Manuals = package.ObdenixHubInfo.ObdenixHub.Origin.Manuals,
						LastAccessed = DateTime.Now
					});
					RecentFileListManager.Instance.Sort();
					RecentFileListManager.Instance.Save();

				}

				if (MainWindow.Current != null)
				{
					// Invoke runs synchronously on the UI thread, because the upload button
					// belongs to the window.
					MainWindow.Current.Dispatcher.Invoke(() =>
					{
						MainWindow.Current.UploadPackageToHub.IsEnabled = MainWindow.Current.PackageIsUploadable(package);
					});
				}
			}
			else
			{
				// Without a hub file the view model gets a blank ObdenixHubInfo. The package's own
				// hub info is handled later in CreateNewPackageInternal.
				this.ObdenixHubInfo = new ObdenixHubInfo();
			}

			// This runs after the hub merge, so when a V3 manifest is present its converted form
			// replaces the Manifest edited above.
			if (package.PackageManifestV3 != null)
				package.Manifest = package.PackageManifestV3.ToManifestInfo();

			// Opened packages keep their own data and get no DateTime element.
			var isTimeDatasourceNeeded = false;

			this.CreateNewPackageInternal(package, id, isTimeDatasourceNeeded);

			return true;
		}
		catch (Exception ex)
		{
			if (isLoadedWithSplashScreen == true)
			{
				MainWindow.Current.SplashScreen.PackageError = true;
			}
			LogHelper.Error($"Could not open the package '{packageZipFilePath}'.", ex);
			return false;
		}
	}
	#endregion

	/// <summary>
	/// Missing extensions are first offered for installation. If any were installed, only the
	/// warnings are collected again and the explorer tree is rebuilt so the custom lists resolve.
	/// Remaining warnings go to the loading summary when one is open, or else to a warning box on
	/// the UI thread.
	/// </summary>
	private async Task VerifyPackageExtensionsAsync(PackageInfo package, string packageZipFilePath)
	{
		if (package == null)
		{
			return;
		}

		(List<string> missingExtensionIDs, List<string> warningMessages) = CollectMissingExtensionInfo(package);

		if (missingExtensionIDs.Count > 0)
		{
			var installedIds = await VerifyPackageExtensions(missingExtensionIDs, packageZipFilePath);
			if (installedIds.Count > 0)
			{
				(_, warningMessages) = CollectMissingExtensionInfo(package);
				MainWindow.Current.TryRunWithDispatcher(() => { CreatePackageExplorerItems(package); });
			}
		}

		if (warningMessages.Count > 0)
		{
			// Warnings are joined as a bullet list; ["A", "B"] gives "- A\n- B".
			var info = "- " + string.Join("\n- ", warningMessages);
			if (LoadingSummary.Current != null)
			{
				LoadingSummary.Current.AddWarning(ResourcesHelper.GetValue("MainWindowViewModel_VerifyPackageExtensions_NotAllExtensionsAvailable_0_", info));
			}
			else
			{
				MainWindow.Current.Dispatcher.Invoke(() =>
				{
					MessageBoxHelper.ShowWarning(MainWindow.Current, ResourcesHelper.GetValue("MainWindowViewModel_VerifyPackageExtensions_NotAllExtensionsAvailable_0_", info));
				});
			}
		}
	}

	/// <summary>
	/// Only custom list elements with both an extension ID and a custom list ID are checked. An
	/// unloaded extension is listed once as missing with one warning, even if many lists use it,
	/// because the sets ignore case. A loaded extension that lacks the list gets one warning per
	/// custom list ID.
	/// </summary>
	private static (List<string> missingExtensionIDs, List<string> warningMessages) CollectMissingExtensionInfo(PackageInfo package)
	{
		var missingExtensionIDs = new List<string>();
		var warningMessages = new List<string>();
		var reportedExtensionIDs = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		var reportedCustomListIDs = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

		// A null package or data section is replaced by an empty collection, so both result lists
		// come back empty.
		foreach (var element in package?.Data?.Elements ?? new DataElementInfoCollection())
		{
			if (element is not CustomListElementInfo customList ||
			    string.IsNullOrWhiteSpace(customList.ExtensionID) ||
			    string.IsNullOrWhiteSpace(customList.CustomListID))
			{
				continue;
			}

			// When the manager has no loaded-extension list, elements are skipped and nothing is
			// reported as missing.
			var loadedExtensions = MainWindow.Current.ExtensionManager.LoadedExtensions;
			if (loadedExtensions == null)
			{
				continue;
			}

			var extension = loadedExtensions.FirstOrDefault(e => e.Definition.ID == customList.ExtensionID);
			if (extension == null)
			{
				if (reportedExtensionIDs.Add(customList.ExtensionID))
				{
					missingExtensionIDs.Add(customList.ExtensionID);
					warningMessages.Add(ResourcesHelper.GetValue("MainWindowViewModel_VerifyPackageExtensions_Extension_0_NotAvailable", customList.ExtensionID));
				}
				continue;
			}

			var customListProxy = extension.CustomLists.FirstOrDefault(l => l.Definition.ID == customList.CustomListID);
			if (customListProxy == null && reportedCustomListIDs.Add(customList.CustomListID))
			{
				warningMessages.Add(ResourcesHelper.GetValue("MainWindowViewModel_VerifyPackageExtensions_CustomList_0_InExtension_1_NotAvailable", customList.ExtensionID, customList.CustomListID));
			}
		}

		return (missingExtensionIDs, warningMessages);
	}

	/// <summary>
	/// The result is the set of IDs treated as installed. It is empty when the list can't be
	/// downloaded, the dialog is cancelled or nothing is chosen, or when a folder delete or
	/// verified extraction fails. After a completed install it holds every requested missing ID.
	/// </summary>
	private static async Task<HashSet<string>> TryPromptAndInstallMissingExtensionsAsync(List<string> missingExtensionIDs, string packageZipFilePath)
	{
		if (missingExtensionIDs == null || missingExtensionIDs.Count == 0)
		{
			return new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		}

		// The download helper returns an empty list when offline or on error, which ends the
		// prompt here.
		var extensions = await TryDownloadExtensionListAsync();
		if (extensions == null || extensions.Count == 0)
		{
			return new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		}

		// This flag is true when any missing extension's online entry carries a "ComDependency"
		// information item.
		var needsDependencies = missingExtensionIDs.Any(id =>
		{
			var ext = extensions.FirstOrDefault(e => e.ID.Equals(id, StringComparison.OrdinalIgnoreCase));
			return ext?.Information != null && ext.Information.Any(info => info.ID == "ComDependency");
		});
		// The selection dialog and the whole install sequence run through the dispatcher, because
		// they create and own windows.
		return await MainWindow.Current.TryRunWithDispatcherAsync(async () =>
		{
			var window = new ExtensionRequiredWindow(extensions, missingExtensionIDs, packageZipFilePath);
			window.Owner = MainWindow.Current;
			if (window.ShowDialog() != true)
			{
				return new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			}

			// A dialog confirmed with neither a catalogue extension nor a local folder selected
			// installs nothing.
			if (window.SelectedExtensionID == null && window.SelectedExtensionFolder == null)
			{
				return new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			}

			var extensionSetupPaths = new List<string>();

			if (window.SelectedExtensionFolder != null)
			{
				var folder = window.SelectedExtensionFolder;
				// A selected folder is installed under the repository base path by its folder
				// name, and an existing copy is deleted first so it is fully replaced.
				var targetFolder = Path.Combine(MainWindow.Current.ExtensionManager.RepositoryBasePath, folder.FolderName);

				if (Directory.Exists(targetFolder))
				{
					try
					{
						Directory.Delete(targetFolder, true);
					}
					catch (Exception e)
					{
						LogHelper.Warning($"Could not delete existing extension folder '{targetFolder}' before overwrite.", e);
						return new HashSet<string>(StringComparer.OrdinalIgnoreCase);
					}
				}

				// Extraction is checked against the SHA-256 hash given for the download. A
				// mismatch or failure is shown over the dialog and stops the install.
				var extractionResult = ZipHelper.ExtractZipWithVerification(folder.TemporaryFileName, targetFolder, folder.Sha256Hash);
				if (!extractionResult.Success)
				{
					MessageBoxHelper.ShowError(window, window.GetString("ExtensionRequiredWindow_Extraction_PassCode_Content"), extractionResult.ErrorMessage);
					LogHelper.Error($"Could not extract the extension folder '{folder.TemporaryFileName}': {extractionResult.ErrorMessage}");
					return new HashSet<string>(StringComparer.OrdinalIgnoreCase);
				}

				// The downloaded archive is deleted only after a successful extraction.
				File.Delete(folder.TemporaryFileName);

				// Setup files are the JSON files named after the folder, found anywhere below it.
				extensionSetupPaths.AddRange(Directory.GetFiles(targetFolder, $"{folder.FolderName}.json", SearchOption.AllDirectories));
			}

			if (window.SelectedExtensionID != null)
			{
				// The selection may hold several IDs separated by semicolons; "a; b;" yields "a"
				// and "b" once trimmed and with empty parts dropped.
				var selections = window.SelectedExtensionID.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
				foreach (var selection in selections.Select(s => s.Trim()))
				{
					var extension = extensions.FirstOrDefault(e => e.ID.Equals(selection, StringComparison.OrdinalIgnoreCase));
					if (extension == null)
					{
						continue;
					}

					var extensionsFolder = Path.Combine(MainWindow.Current.ExtensionManager.RepositoryBasePath);
					if (needsDependencies)
					{
						extensionsFolder = MainWindow.Current.ExtensionManager.RepositoryBasePath;
					}
					var targetFolder = Path.Combine(extensionsFolder, extension.ID);

					if (Directory.Exists(targetFolder))
					{
						try
						{
							Directory.Delete(targetFolder, true);
						}
						catch (Exception e)
						{
							LogHelper.Warning($"Could not delete existing extension folder '{targetFolder}' before overwrite.", e);
							return new HashSet<string>(StringComparer.OrdinalIgnoreCase);
						}
					}

					var extractionResult = ZipHelper.ExtractZipWithVerification(extension.TemporaryFileName, targetFolder, extension.Sha256Hash);
					if (!extractionResult.Success)
					{
						MessageBoxHelper.ShowError(window, window.GetString("ExtensionRequiredWindow_Extraction_PassCode_Content"), extractionResult.ErrorMessage);
						LogHelper.Error($"Could not extract the extension '{extension.ID}': {extractionResult.ErrorMessage}");
						return new HashSet<string>(StringComparer.OrdinalIgnoreCase);
					}

					File.Delete(extension.TemporaryFileName);

					// The installed folder is recorded with its dependency flags taken from the
					// "ComDependency" information items.
					var extensionFolderObj = new ExtensionFolderObject(extension.ID, targetFolder, true);
					foreach (var dependency in extension.Information.Where(info => info.ID == "ComDependency"))
					{
						// TryParse leaves false for text that is not a boolean; "True" gives true,
						// "yes" gives false.
						bool.TryParse(dependency.Value, out var b);
						extensionFolderObj.Dependencies.Add(new Dependency(b, dependency.DisplayName));
					}

					ExtensionList.AddExtensionFolderObject(extensionFolderObj);
					extensionSetupPaths.AddRange(Directory.GetFiles(targetFolder, $"{extension.ID}.json", SearchOption.AllDirectories));
				}
			}

			// The extension manager is reloaded before the collected setup files are installed one
			// after another.
			MainWindow.Current.ExtensionManager.Load(MainWindow.Current.Designer, MainWindow.Current.BuildingBlockManager, MainWindow.Current.UIExtensionServices);

			foreach (var setupPath in extensionSetupPaths)
			{
				await MainWindow.Current.ExtensionManager.InstallExtension(setupPath, MainWindow.Current.UIExtensionServices);
			}

			HandleDependenciesMissingExtensions(missingExtensionIDs);

			return new HashSet<string>(missingExtensionIDs, StringComparer.OrdinalIgnoreCase);
		});
	}

	/// <summary>
	/// The result is never null: an offline check, a null download result or an exception each give
	/// an empty list, and exceptions are logged.
	/// </summary>
	private static async Task<List<ExtensionItemViewModel>> TryDownloadExtensionListAsync()
	{
		try
		{
			if (await InternetCheckerHelper.IsInternetAvailableAsync(null, true) == false)
			{
				return new List<ExtensionItemViewModel>();
			}

			return await GitHubExtensionHelper.DownloadExtensionListAsync(System.Threading.CancellationToken.None) ?? new List<ExtensionItemViewModel>();
		}
		catch (Exception exception)
		{
			LogHelper.Error(exception);
			return new List<ExtensionItemViewModel>();
		}
	}
	/// <summary>
	/// The expansion state of the current tree is recorded by node path before the tree is rebuilt.
	/// The new tree is built on the dispatcher, the recorded state is restored, and only then is it
	/// published to PackageExplorerItems. The child order is Data, Variables, Scripts, then
	/// Resources, Screens and optional Components for UI packages, or Flows for data packages.
	/// CreateNewPackageInternal relies on Data coming first.
	/// </summary>
	public void CreatePackageExplorerItems(PackageInfo package)
	{
		Dictionary<string, bool> expansionState = new Dictionary<string, bool>();
		if (this.PackageExplorerItems is { Count: > 0 })
		{
			CollectExpansionState(this.PackageExplorerItems[0], "", expansionState);
		}

		PackageInfo localpackage = package;

		var packageExplorerItems = new TreeViewHiddenRootNodeItem("PackageExplorer", TreeViewNodeItemTypes.Root);
		MainWindow.Current.TryRunWithDispatcher(() =>
		{
			try
			{
				// A failure while building any section leaves the sections already added and drops
				// the rest without a message.
				packageExplorerItems.Children.Add(localpackage.Data.ToTreeViewNode(packageExplorerItems));
				packageExplorerItems.Children.Add(localpackage.Data.ToTreeViewNodeForVariables(packageExplorerItems));
				packageExplorerItems.Children.Add(PackageHelper.GetTreeViewNodeForScripts(localpackage, packageExplorerItems));

				if (localpackage.Type == PackageInfoTypes.UI)
				{
					packageExplorerItems.Children.Add(localpackage.Resources.ToTreeViewNode(packageExplorerItems));
					packageExplorerItems.Children.Add(localpackage.Screens.ToTreeViewNode(packageExplorerItems));

					if (localpackage.ComponentDefinitions != null && localpackage.ComponentDefinitions.Count > 0)
					{
						packageExplorerItems.Children.Add(CreateComponentsTreeNode(localpackage, packageExplorerItems));
					}
				}
				else
				{
					packageExplorerItems.Children.Add(localpackage.Flows.ToTreeViewNode(packageExplorerItems));
				}
			}
			catch (Exception)
			{
			}
		});

		// State is restored only when a previous tree existed; a first load keeps the nodes'
		// default expansion.
		if (expansionState.Count > 0)
		{
			RestoreExpansionState(packageExplorerItems, "", expansionState);
		}

		MainWindow.Current.TryRunWithDispatcher(() =>
			{
				// The new tree goes into a fresh collection, so bindings see a replaced property
				// rather than edits to the old collection.
				this.PackageExplorerItems = new ObservableCollection<TreeViewNodeItem>() {packageExplorerItems};

				try
				{
					MainWindow.Current.DesignerControlContainer?.RefreshComponentsToolbar();
				}
				catch (Exception) { }
			});

		// After the tree is replaced, the designer's cached screen nodes are invalidated so they
		// are looked up again.
		MainWindow.Current.Designer?.InvalidateScreenNodeCache();

		this.RaisePropertyChanged("ScriptsPackageExplorerItems");

		this.CheckPackageExplorerTags();
		// Saved settings are applied last, so they override the restored state for the nodes they
		// name.
		this.SetPackageExplorerItemsExpandCollapse();
	}

	/// <summary>
	/// Each component definition becomes one ComponentMaster node holding the definition. A colour
	/// that ColorConverter can't parse leaves the node's default icon brush.
	/// </summary>
	private static TreeViewNodeItem CreateComponentsTreeNode(PackageInfo package, TreeViewNodeItem root)
	{
		var componentsRoot = new TreeViewRootNodeItem(ResourcesHelper.GetValue("Components_Root"),
			TreeViewNodeItemTypes.ComponentRoot)
		{
			Parent = root
		};

		if (package.ComponentDefinitions != null)
		{
			foreach (var def in package.ComponentDefinitions)
			{
				var defNode = new TreeViewNodeItem(def.Name, TreeViewNodeItemTypes.ComponentMaster)
				{
					Parent = componentsRoot,
					Object = def
				};

				if (def.Color.IsNotNullOrEmpty())
				{
					try
					{
						defNode.IconBrush = new System.Windows.Media.SolidColorBrush(
							(Color)ColorConverter.ConvertFromString(def.Color));
					}
					catch { }
				}

				componentsRoot.Children.Add(defNode);
			}
		}

		return componentsRoot;
	}

	/// <summary>
	/// The settings hold entries such as "Screens|c" to collapse a node or "Screens|e" to expand
	/// it. They apply to top-level nodes and to the children of the node named "Scripts". Nodes
	/// without an entry keep their state, and the tree must already exist.
	/// </summary>
	private void SetPackageExplorerItemsExpandCollapse()
	{
		var list = SettingsHelper.ReadPackageExplorerItemsExpandCollapse();
		if (list == null)
		{
			return;
		}

		var packageExplorerItemsChildren = this.PackageExplorerItems[0].Children.Cast<TreeViewNodeItem>().ToList();
		var scripts = packageExplorerItemsChildren.FirstOrDefault(p => p.Name == "Scripts")?.Children.Cast<TreeViewNodeItem>().ToList();

		if (scripts != null)
		{
			packageExplorerItemsChildren.AddRange(scripts);
		}

		foreach (var treeViewNodeItem in packageExplorerItemsChildren)
		{
			if(list.Contains(treeViewNodeItem.Name + "|c"))
			{
				treeViewNodeItem.IsExpanded = false;
			}
			else if (list.Contains(treeViewNodeItem.Name + "|e"))
			{
				treeViewNodeItem.IsExpanded = true;
			}
		}
	}

	// Diese Methode speichert den aktuellen Aufklappzustand aller Knoten in der expansionState-Dictionary.
	private static void CollectExpansionState(TreeViewNodeItem node, string path, Dictionary<string, bool> expansionState)
	{
			if (node == null) return;
			// Keys are node names joined with "/" from the root, for example
			// "PackageExplorer/Screens/Main". Sibling nodes with the same name share a key, and
			// the last one visited decides the stored value.
			string currentPath = path.Length > 0 ? path + "/" + node.Name : node.Name;
			expansionState[currentPath] = node.IsExpanded;
			foreach (object child in node.Children)
			{
				if (child is TreeViewNodeItem childNode)
			{
				CollectExpansionState(childNode, currentPath, expansionState);
			}
		}
	}

	// Diese Methode stellt den zuvor gespeicherten Aufklappzustand eines Knotens wieder her.
	private static void RestoreExpansionState(TreeViewNodeItem node, string path, Dictionary<string, bool> expansionState)
	{
			if (node == null) return;
			// The path is rebuilt the same way as during collection. Nodes whose path was not
			// recorded, such as newly added ones, keep their current state.
			string currentPath = path.Length > 0 ? path + "/" + node.Name : node.Name;
			if (expansionState.TryGetValue(currentPath, out var expanded))
			{
				node.IsExpanded = expanded;
			}
		foreach (object child in node.Children)
		{
			if (child is TreeViewNodeItem childNode)
			{
				RestoreExpansionState(childNode, currentPath, expansionState);
			}
		}
	}

	/// <summary>
	/// Every way of creating or opening a package ends here. The method fills in required defaults,
	/// installs the package as the current one, merges built-in functions, rebuilds the explorer
	/// and resets change tracking. The exit points run first, right after deserialisation, and
	/// last, once the package is loaded.
	/// </summary>
	private void CreateNewPackageInternal(PackageInfo package, string id = null, bool timeDatasource = false)
	{
		PackageLoadingExitPoints.AfterDeserializingPackageJson(package, this.TempPackageResourcesFolderPath);

		if (package.Type == PackageInfoTypes.UI)
		{
			// A UI package gets at least one screen and a data package at least one flow, so the
			// designer always has something to show.
			if (package.Screens.Count == 0)
			{
				package.Screens.Add(new ScreenInfo());
			}

			foreach (var screenInfo in package.Screens)
			{
				// Placeholder resources in each screen are resolved against the package's own
				// resources.
				ClipboardHelper.ResolveDummyResources(screenInfo, package);
			}

			// After loading: fill in defaults for any newly-added styles that
			// don't exist in the package being loaded (handles packages saved before
			// a new default style was introduced — backward compat).
			package.Styles.SetDefaultStylesIfMissing();
		}
		else
		{
			if (package.Flows.Count == 0)
			{
				var flow = new FlowInfo();
				package.Flows.Add(flow);
			}
		}

		this.Package = package;

		// The active document is captured before the dispatcher call, and its undo history is
		// reset so undo can't step back into the previous package.
		var loadedDocument = this._activeDocument;
		MainWindow.Current.TryRunWithDispatcher(() =>
		{
			loadedDocument.UndoBlock?.Reset();
		});

		// Functions from the built-in script file are merged by exact, case-sensitive name. A
		// missing function is added, and one whose script text differs is replaced by the file's
		// version. For example, a project "Foo" with an older body is swapped for the shipped one.
		var functionsInternal = AppDomain.CurrentDomain.BaseDirectory + "\\Scripting\\Functions\\_5468696c6fpbfunctions.lua";
		if (File.Exists(functionsInternal))
		{
			foreach (var pbFunction in FunctionScriptHelper.ParseGlobalFunctionFile(
				File.ReadAllText(functionsInternal), false))
			{
				var pbFunctionExistInProject = package.FunctionScripts.FirstOrDefault(fs => fs.Name.Equals(pbFunction.Name));
				if (pbFunctionExistInProject == null)
				{
					package.FunctionScripts.Add(pbFunction);
				}
				else
				{
					if (!pbFunctionExistInProject.ExecutableScript.Equals(pbFunction.ExecutableScript))
					{
						package.FunctionScripts.Remove(pbFunctionExistInProject);
						package.FunctionScripts.Add(pbFunction);
					}
				}
			}
		}

		if (package.Type == PackageInfoTypes.UI)
		{
			// A second built-in function file is merged the same way, but only into UI packages.
			functionsInternal = AppDomain.CurrentDomain.BaseDirectory + "\\Scripting\\Functions\\_5468696c6rpbfunctions.lua";
			if (File.Exists(functionsInternal))
			{
				foreach (var pbFunction in FunctionScriptHelper.ParseGlobalFunctionFile(
					File.ReadAllText(functionsInternal), false))
				{
					var pbFunctionExistInProject = package.FunctionScripts.FirstOrDefault(fs => fs.Name.Equals(pbFunction.Name));
					if (pbFunctionExistInProject == null)
					{
						package.FunctionScripts.Add(pbFunction);
					}
					else
					{
						if (!pbFunctionExistInProject.ExecutableScript.Equals(pbFunction.ExecutableScript))
						{
							package.FunctionScripts.Remove(pbFunctionExistInProject);
							package.FunctionScripts.Add(pbFunction);
						}
					}
				}
			}
		}

		// The explorer filter is cleared before the tree is rebuilt, so the new package opens
		// unfiltered.
		this._activeDocument.ExplorerCurrentFilter = null;
		this.RaisePropertyChanged("ExplorerCurrentFilter");

		this.CreatePackageExplorerItems(package);

		if (timeDatasource)
		{
			// Children[0] is the Data node because CreatePackageExplorerItems adds data first. The
			// time value is formatted as hours, minutes and seconds followed by day, month and
			// year.
			var data = (this.PackageExplorerItems[0].Children[0] as TreeViewNodeItem);
			var timeInfo = new TimeElementInfo("DateTime");
			timeInfo.TimeFormat = "HH:mm:ss dd.MM.yyyy";
			timeInfo.Value = DateTime.Now.ToString(timeInfo.TimeFormat);
			this.AddData(timeInfo, data);
		}

		// The active document is activated on the UI thread once the package and tree are in
		// place.
		MainWindow.Current.TryRunWithDispatcher(() =>
		{
			MainWindow.Current.ActivateDocument(this.ActiveDocument);
		});

		// A freshly constructed ObdenixHubInfo is the marker for "no hub info was attached", so
		// equality with it decides whether the info is read from HUBInfo.pbcx instead.
		if (new ObdenixHubInfo().Equals(package.ObdenixHubInfo))
		{
			package.ObdenixHubInfo = ObdenixHUBHelper.ReadObdenixHUBInfo("HUBInfo.pbcx");
		}

		// The final exit point runs before SetUnchanged, so any edits it makes don't mark the
		// freshly loaded package as changed.
		PackageLoadingExitPoints.AfterPackageLoaded(package, TempPackageResourcesFolderPath);

		package.SetUnchanged();
		this.RaisePropertyChanged("HasChanges");

		if (package.Type == PackageInfoTypes.UI)
		{
			// Only UI packages have components that need this check.
			this.CheckForComponentsOnlyUsedByTheWpfRuntime();
		}

	}
}
