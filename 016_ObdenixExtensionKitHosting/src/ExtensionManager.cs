using Obdenix.ExtensionKit.Hosting.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Obdenix.ExtensionKit.Hosting
{
	/// <summary>
	/// Provides methods to load, setup, cleanup and unload extensions.
	/// </summary>
	public abstract class ExtensionManager
	{
		/// <summary>
		/// Gets the current extension host specific logging service.
		/// </summary>
		public static ILoggingService Log => ExtensionHostApplication.Current.Log;


		#region Public members

		/// <summary>
		/// Gets a value that indicates whether the extension manager is loading extensions.
		/// </summary>
		public bool Loading { get; private set; }

		/// <summary>
		/// Gets a collection of all extensions that are listed in the extension catalog.
		/// </summary>
		public ExtensionCatalogEntry[] AvailableExtensions { get; private set; }

		/// <summary>
		/// Gets a collection of all loaded extensions.
		/// </summary>
		public IList<Extension> LoadedExtensions { get; private set; }

		/// <summary>
		/// Gets a collection of not loaded extensions that are listed in the extension catalog.
		/// </summary>
		public IList<ExtensionCatalogEntry> NotLoadedExtensions { get; private set; }

		/// <summary>
		/// Gets a collection of not loaded extensions that are listed in the extension catalog and
		/// have an old version that does not work anymore.
		/// </summary>
		public IList<ExtensionCatalogEntry> OldVersionExtensions { get; private set; }

		/// <summary>
		/// Gets a collection of all extension definitions of the loaded extensions.
		/// </summary>
		public ExtensionDefinition[] Definitions { get; private set; }

		/// <summary>
		/// Gets a collection of all extension definitions of the loaded extensions sorted by name.
		/// </summary>
		public ExtensionDefinition[] SortedDefinitions { get; private set; }

		/// <summary>
		/// Gets a collection of all custom list definitions of the loaded extensions.
		/// </summary>
		public CustomListDefinitionCollection CustomListDefinitions { get; private set; }

		/// <summary>
		/// Gets a map to get the extension definition by a custom list ID.
		/// </summary>
		public Dictionary<string, ExtensionDefinition> CustomListID2DefinitionMap { get; private set; }

		/// <summary>
		/// Gets a map to get all custom list definitions of an extension by an extension ID.
		/// </summary>
		public Dictionary<string, CustomListDefinitionCollection> DefinitionID2CustomListDefinitionsMap { get; private set; }

		/// <summary>
		/// Loads all extensions from a specified package folder.
		/// </summary>
		/// <remarks>
		/// If an extension could not be loaded, no exception is thrown, instead, the extension
		/// catalog entries of all extensions that could not be loaded are returned.
		/// </remarks>
		/// <param name="extensionsFolderPath">
		/// The path to the extensions folder of a package.
		/// </param>
		/// <param name="elementNames">
		/// A collections of element names that should be handled by the extensions.
		/// If one of these values is <c>null</c> or an empty string, it's ignored.
		/// </param>
		/// <returns>
		/// All extension catalog entries that could not be loaded.
		/// </returns>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="extensionsFolderPath"/> is <c>null</c> or an empty string.
		/// </exception>
		/// <exception cref="ArgumentException">
		/// <paramref name="extensionsFolderPath"/> is not a valid path for a folder.
		/// </exception>
		/// <exception cref="InvalidOperationException">
		/// A loading is already in progress.
		/// </exception>
		/// <exception cref="PackageConfigException">
		/// The extension catalog file <c>EXTENSIONS.txt</c> does not exist or has an invalid format.
		/// </exception>
		public async Task<IList<ExtensionCatalogEntry>> LoadExtensionsFromPackageAsync(string extensionsFolderPath, string[] elementNames)
		{
			// The finally block runs even when the InvalidOperationException below is thrown, so a
			// second concurrent call clears the Loading flag of the load that is still running.
			try
			{
				// Loading is a plain property with no lock, so this check only guards against
				// re-entry, not against two threads starting a load at once.
				if (Loading == false)
				{
					Loading = true;

					var loadedExtensions = new List<Extension>();
					var notLoadedExtensions = new List<ExtensionCatalogEntry>();
					var oldVersionExtensions = new List<ExtensionCatalogEntry>();

					// Reading the catalog can throw before any state is replaced, so the previous
					// results stay in place if the catalog file is missing or malformed.
					var catalog = new ExtensionCatalog(extensionsFolderPath);
					this.AvailableExtensions = catalog.ReadExtensionsFromFile();

					if (this.AvailableExtensions != null)
					{
						foreach (var info in this.AvailableExtensions)
						{
							// The catalog path is relative and is rewritten in place on the entry,
							// so the entry must not be combined again later or the folder would be
							// prefixed twice.
							info.Path = Path.Combine(extensionsFolderPath, info.Path);

							Extension extension;
							try
							{
								extension = await LoadExtensionInternalAsync(info, elementNames);
								if (extension != null)
									loadedExtensions.Add(extension);
								else
									notLoadedExtensions.Add(info);
							}
							catch (Exception exc)
							{
								// A wrong-target failure puts the entry in both lists, so
								// OldVersionExtensions is always a subset of NotLoadedExtensions.
								if (ExtensionException.IsWrongTargetError(exc))
								{
									info.WrongTargetVersion = true;
									oldVersionExtensions.Add(info);
								}

								notLoadedExtensions.Add(info);
							}
						}
					}

					// All public collections are replaced only after every extension has been
					// tried, so readers see either the old set or the complete new set.
					this.LoadedExtensions = new List<Extension>(loadedExtensions);

					this.NotLoadedExtensions = new List<ExtensionCatalogEntry>(notLoadedExtensions);

					this.OldVersionExtensions = new List<ExtensionCatalogEntry>(oldVersionExtensions);

					this.CustomListDefinitions = new CustomListDefinitionCollection();
					this.CustomListID2DefinitionMap = new Dictionary<string, ExtensionDefinition>();
					this.DefinitionID2CustomListDefinitionsMap = new Dictionary<string, CustomListDefinitionCollection>();

					var definitions = new List<ExtensionDefinition>();
					foreach (var extension in this.LoadedExtensions)
					{
						var definition = extension.Definition;

						if (definition != null)
						{
							// Extensions are checked in catalog order, so when two extensions
							// share an ID the first one wins and the later one stays loaded
							// without a definition entry.
							if (definitions.IsUnique(definition.ID, (d) => d.ID))
							{
								definitions.Add(definition);

								var extensionCustomListDefinitions =
									extension.CustomListDefinitions ?? new CustomListDefinitionCollection();

								// The loop runs over a copy because duplicates are removed from
								// the extension's own collection while iterating.
								foreach (var customListDefinition in extensionCustomListDefinitions.ToArray())
								{
									// Custom list IDs must be unique across all extensions; a
									// duplicate is dropped from the later extension, so each map
									// value lists only lists that are really registered.
									if (this.CustomListDefinitions.IsUnique(customListDefinition.ID, (d) => d.ID))
									{
										this.CustomListDefinitions.Add(customListDefinition);
										this.CustomListID2DefinitionMap.Add(customListDefinition.ID, definition);
									}
									else
									{
										Log?.Warning($"Custom List with ID '{customListDefinition.ID}' is already defined (extension '{definition.ID}').");
										extensionCustomListDefinitions.Remove(customListDefinition);
									}
								}

								this.DefinitionID2CustomListDefinitionsMap.Add(definition.ID, extensionCustomListDefinitions);
							}
							else
								Log?.Warning($"Extension '{definition.ID}' is already defined.");
						}
					}

					this.Definitions = definitions.ToArray();
					this.SortedDefinitions = definitions.Sort((d) => d.Name).ToArray();

					return new List<ExtensionCatalogEntry>(notLoadedExtensions);
				}
				else
					throw new InvalidOperationException("Extensions are already loading.");
			}
			finally
			{
				this.Loading = false;
			}
		}

		/// <summary>
		/// Loads an extension from a catalog entry.
		/// </summary>
		/// <remarks>
		/// This method doesn't throw an exception, if the extension can't be loaded.
		/// If an exception occurs, it is logged and <c>null</c> is returned instead.
		/// </remarks>
		/// <param name="info">
		/// The extension catalog entry of the extension.
		/// </param>
		/// <param name="extensionsFolderPath">
		/// The path of the folder where the folder of the specified extension is located.
		/// </param>
		/// <param name="elementNames">
		/// A collections of element names that should be handled by the extension.
		/// If one of these values is <c>null</c> or an empty string, it's ignored.
		/// </param>
		/// <returns>
		/// A definition of the loaded extension or <c>null</c> if the extension can't be loaded.
		/// </returns>
		public async Task<ExtensionDefinition> LoadExtensionAsync(ExtensionCatalogEntry info, string extensionsFolderPath, string[] elementNames)
		{
			// A null entry or blank folder returns null without touching any state, instead of
			// throwing.
			if (info != null && extensionsFolderPath.IsNullOrWhiteSpace() == false)
			{
				// The entry's Path is rewritten in place, so passing the same entry twice combines
				// the folder into it twice.
				info.Path = Path.Combine(extensionsFolderPath, info.Path);

				Extension extension = null;
				try
				{
					extension = await LoadExtensionInternalAsync(info, elementNames);
					if (extension != null)
						this.LoadedExtensions.Add(extension);
				}
				catch (Exception exc)
				{
					// Other load failures are swallowed here and the method returns null; unlike
					// the bulk load, the entry is not added to NotLoadedExtensions.
					if (ExtensionException.IsWrongTargetError(exc))
					{
						info.WrongTargetVersion = true;
						this.OldVersionExtensions.Add(info);
					}
				}

				if (extension != null)
				{
					var definition = extension.Definition;
					if (definition != null)
					{
						// This needs a prior bulk load, because Definitions, AvailableExtensions
						// and the maps are null until then.
						if (this.Definitions.IsUnique(definition.ID, (d) => d.ID))
						{
							var availableExtensions = this.AvailableExtensions.ToList();
							availableExtensions.Add(info);
							this.AvailableExtensions = availableExtensions.ToArray();

							var customListDefinitions = extension.CustomListDefinitions ?? new CustomListDefinitionCollection();
							foreach (var customListDefinition in customListDefinitions.ToArray())
							{
								if (this.CustomListDefinitions.IsUnique(customListDefinition.ID, (d) => d.ID))
								{
									this.CustomListDefinitions.Add(customListDefinition);
									this.CustomListID2DefinitionMap.Add(customListDefinition.ID, definition);
								}
								else
								{
									Log?.Warning($"Custom List with ID '{customListDefinition.ID}' is already defined (extension '{definition.ID}').");
									customListDefinitions.Remove(customListDefinition);
								}
							}

							this.DefinitionID2CustomListDefinitionsMap.Add(definition.ID, customListDefinitions);

							var definitions = this.Definitions.ToList();
							definitions.Add(definition);
							this.Definitions = definitions.ToArray();
							this.SortedDefinitions = definitions.Sort((d) => d.Name).ToArray();

							return definition;
						}
						else
						{
							Log?.Warning($"Extension '{definition.ID}' is already defined.");

							try
							{
								// Only the duplicate just loaded is unloaded; the extension
								// already registered with that ID stays in place.
								await extension.UnloadAsync();
							}
							catch (Exception exc)
							{
								Log?.Error($"Error unloading duplicate extension '{definition.ID}'.", exc);
							}

							this.LoadedExtensions.Remove(extension);
						}
					}
				}
			}

			return null;
		}

		/// <summary>
		/// The shared flags below link this call to OnExtensionFatalError, which is raised during
		/// LoadAsync; loads must therefore not overlap.
		/// </summary>
		private async Task<Extension> LoadExtensionInternalAsync(ExtensionCatalogEntry info, string[] elementNames)
		{
			var extension = new Extension();
			extension.FatalError += OnExtensionFatalError;

			try
			{
				// Both flags are reset before each load so an earlier extension's fatal error
				// can't be charged to this one.
				_loadFatalErrorHandled = false;
				_loadWrongVersionFound = false;
				await extension.LoadAsync(info, elementNames);
			}
			catch (Exception exc)
			{
				// If the fatal error handler already took care of the extension, the exception is
				// turned into a wrong-target error or into a null result instead of being passed
				// on.
				if (_loadFatalErrorHandled)
				{
					_loadFatalErrorHandled = false;

					if (_loadWrongVersionFound)
					{
						_loadWrongVersionFound = false;
						throw ExtensionException.WrongTargetError();
					}
					else
						extension = null;
				}
				else
				{
					Log?.Error($"Unable to load extension '{info.ID}'.", exc.GetBaseException());
					// Only this path disposes the extension; on the handled path the extension is
					// neither disposed nor unsubscribed here.
					DisposeExtension(extension);
					throw;
				}
			}

			return extension;
		}

		/// <summary>
		/// Gets a loaded extension with a specifier ID.
		/// </summary>
		/// <param name="id">
		/// The ID of the extension to search for.
		/// </param>
		/// <returns>
		/// The loaded extension with the specified ID or <c>null</c>, if an extension with this ID is not loaded.
		/// </returns>
		public Extension GetExtension(string id)
		{
			// This throws if a loaded extension has a null Definition, because the lambda reads
			// Definition.ID without a null check.
			return this.LoadedExtensions.FirstOrDefault(extension => extension.Definition.ID == id);
		}

		private bool _loadFatalErrorHandled;
		private bool _loadWrongVersionFound;

		private void DisposeExtension(Extension extension)
		{
			if (extension != null)
			{
				extension.FatalError -= OnExtensionFatalError;

				try
				{
					extension.Dispose();

					if (this.LoadedExtensions != null && this.LoadedExtensions.Contains(extension))
						this.LoadedExtensions.Remove(extension);
				}
				catch (Exception exc)
				{
					// Definition may be null when disposing a half-loaded extension; the
					// NullReferenceException here would escape the catch.
					Log?.Error($"Error disposing extension '{extension.Definition.ID}'.", exc);
				}
			}
		}

		/// <summary>
		/// An extension not found in LoadedExtensions is taken to be still loading, which is how a
		/// load-time failure is told apart from a runtime one.
		/// </summary>
		private void OnExtensionFatalError(object sender, ExtensionErrorEventArgs args)
		{
			try
			{
				if (args != null && args.ExtensionID != null)
				{
					var extension = this.LoadedExtensions?.FirstOrDefault((e) => e.Definition.ID == args.ExtensionID);
					if (extension == null)
					{
						_loadFatalErrorHandled = true;
						if (args.Exception is ExtensionException exception && exception.ContainsWrongTargetMessage())
							_loadWrongVersionFound = true;
					}

					var message =
						$"An error occurred in extension '{extension?.Definition?.ID ?? args.ExtensionID ?? "?"}'. " +
						$"The extension will be closed. The following message got reported by the extension system: " +
						$"{args.Message ?? args.Exception?.Message ?? "?"}";

					Log?.Error(message);

					try
					{
						// The fatal error dialog is shown only outside a load, so a failing
						// extension during startup is just logged.
						if (this.Loading == false)
							ExtensionHostApplication.Current.ShowFatalErrorAction?.Invoke(message, args.Exception);
					}
					catch
					{ }

					if (extension != null)
						DisposeExtension(extension);
				}
			}
			catch (Exception exc)
			{
				Log?.Error($"Extension fatal error handling failed.", exc);
			}
		}


		/// <summary>
		/// Performs the setup of all loaded extensions.
		/// </summary>
		/// <remarks>
		/// Errors of single extensions are logged.
		/// </remarks>
		public async Task SetupAsync()
		{
			// ToDictionary throws on a duplicate extension ID, and all setup tasks are started at
			// once before anything is awaited.
			var taskMap = this.LoadedExtensions.ToDictionary((extension) => extension.Definition.ID, (extension) => extension.SetupAsync());

			try
			{
				// Awaiting WhenAll rethrows only the first failure, so every task is checked below
				// to log each faulted extension.
				await Task.WhenAll(taskMap.Values);
			}
			catch
			{
				foreach (var pair in taskMap)
				{
					var id = pair.Key;
					var task = pair.Value;
					if (task.IsFaulted)
					{
						var exception = task.Exception.GetBaseException();
						Log?.Error($"Error setting up extension '{id}'.", exception);
					}
				}
			}
		}

		/// <summary>
		/// Performs the cleanup of all loaded extensions.
		/// </summary>
		/// <remarks>
		/// Errors of single extensions are logged.
		/// </remarks>
		public async Task CleanupAsync()
		{
			// Unlike SetupAsync, this returns early when nothing is loaded, which also covers a
			// manager that never loaded.
			if (this.LoadedExtensions == null || this.LoadedExtensions.Count == 0)
				return;

			var taskMap = this.LoadedExtensions.ToDictionary((extension) => extension.Definition.ID, (extension) => extension.CleanupAsync());

			try
			{
				await Task.WhenAll(taskMap.Values);
			}
			catch
			{
				foreach (var pair in taskMap)
				{
					var id = pair.Key;
					var task = pair.Value;
					if (task.IsFaulted)
					{
						var exception = task.Exception.GetBaseException();
						Log?.Error($"Error cleaning up extension '{id}'.", exception);
					}
				}
			}
		}

		/// <summary>
		/// Unloads a specific extension.
		/// </summary>
		/// <remarks>
		/// This method doesn't throw an exception, if there's an error unloading this extension.
		/// If an exception occurs, it is logged.
		/// </remarks>
		/// <param name="extensionID">
		/// The ID of the extension to unload.
		/// </param>
		/// <param name="delayAfterUnloadInMilliseconds">
		/// The number of milliseconds to wait for the extension process to stop after unloading.
		/// </param>
		public async Task UnloadExtensionAsync(string extensionID, int delayAfterUnloadInMilliseconds = 0)
		{
			if (this.LoadedExtensions != null)
			{
				var extension = this.LoadedExtensions.FirstOrDefault((i) => i.Definition.ID == extensionID);
				if (extension != null)
				{
					try
					{
						await extension.UnloadAsync();
						if (delayAfterUnloadInMilliseconds > 0)
							await Task.Delay(Math.Min(300, delayAfterUnloadInMilliseconds));
					}
					catch (Exception exc)
					{
						Log?.Error($"Error unloading the extension '{extensionID}'.", exc);
					}

					// The extension is removed and its registrations dropped even if unloading
					// failed, so the host no longer uses it.
					this.LoadedExtensions.Remove(extension);

					var availableExtension = this.AvailableExtensions.FirstOrDefault((entry) => entry.ID == extensionID);
					if (availableExtension != null)
					{
						var availableExtensions = this.AvailableExtensions.ToList();
						availableExtensions.Remove(availableExtension);
						this.AvailableExtensions = availableExtensions.ToArray();

						this.NotLoadedExtensions.Remove(availableExtension);
						this.OldVersionExtensions.Remove(availableExtension);
					}

					var definition = this.Definitions.FirstOrDefault((def) => def.ID == extensionID);
					if (definition != null)
					{
						var listDefinitions = this.Definitions.ToList();
						listDefinitions.Remove(definition);
						this.Definitions = listDefinitions.ToArray();

						var sortedListDefinitions = this.SortedDefinitions.ToList();
						sortedListDefinitions.Remove(definition);
						this.SortedDefinitions = sortedListDefinitions.ToArray();

						if (this.DefinitionID2CustomListDefinitionsMap.TryGetValue(definition.ID,
							out CustomListDefinitionCollection customListDefinitions))
						{
							this.DefinitionID2CustomListDefinitionsMap.Remove(definition.ID);

							foreach (var customListDefinition in customListDefinitions)
							{
								// Removing the definition's lists also removes their IDs from the
								// shared map, freeing them for a later extension.
								this.CustomListDefinitions.Remove(customListDefinition);
								this.CustomListID2DefinitionMap.Remove(customListDefinition.ID);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Unloads all loaded extensions.
		/// </summary>
		public async Task UnloadExtensionsAsync()
		{
			if (this.LoadedExtensions == null || this.LoadedExtensions.Count == 0)
				return;

			// All extensions unload in parallel; failures are logged per extension and never stop
			// the process sweep below.
			var taskMap = this.LoadedExtensions.ToDictionary((extension) => extension.Definition.ID, (extension) => extension.UnloadAsync());

			try
			{
				await Task.WhenAll(taskMap.Values);
			}
			catch (Exception)
			{
				foreach (var pair in taskMap)
				{
					var id = pair.Key;
					var task = pair.Value;
					if (task.IsFaulted)
					{
						var exception = task.Exception.GetBaseException();
						Log?.Error($"Error unloading the extension '{id}'.", exception);
					}
				}
			}

			#region Kill all Obdenix.ExtensionKit.Process processes

			try
			{
				var current = Process.GetCurrentProcess();
				var id = current.Id;
				var startTime = current.StartTime;
				var signalKill = false;

				// The loop looks three times, 400 ms apart, giving extension processes about 800
				// ms to exit on their own before any kill.
				var tryCount = 2;
				while (true)
				{
					var processes = Process.GetProcessesByName("Obdenix.ExtensionKit.Process64");
					if (processes == null || processes.Length == 0)
						break;

					foreach (var process in processes)
					{
						using (process)
						{
							// Don't kill a process that belongs to another extension host process.
							// Only kill on last try and only if the process wasn't newly created, because the
							// host was started.

							if (tryCount == 0 && process.HasExited == false && process.StartTime > startTime)
							{
								try
								{
									var parentId = process.GetParentProcessId();
									if (parentId == id)
									{
										// If this host process is running without admin rights, killing the extension process 
										// will fail if this process is running in admin mode.  

										Log?.Verbose($"{process.ProcessName} with ID {process.Id} forced to stop.");

										try
										{
											// Passing true also kills the extension process's own
											// child processes.
											process.Kill(true);
										}
										catch (Win32Exception exc)
										{
											// Access denied (native code 5) is ignored, and the
											// kill is still counted as signalled.
											if(exc.NativeErrorCode != 5) // ERROR_ACCESS_DENIED
												throw; 
										}

										signalKill = true;
									}
								}
								catch (Exception exc)
								{
									Log?.Error($"{process.ProcessName} with ID {process.Id} failed to stop.", exc);
								}
							}
						}
					}

					if (tryCount == 0)
						break;
					else
					{
						tryCount--;
						System.Threading.Thread.Sleep(400);
					}
				}

				if (signalKill)
					System.Threading.Thread.Sleep(200);
			}
			catch (Exception exc)
			{
				Log?.Error($"Error stopping all extension processes.", exc);
			}

			#endregion

			// The state is reset even when unloading or killing failed, leaving empty collections
			// instead of nulls.
			this.AvailableExtensions = Array.Empty<ExtensionCatalogEntry>();
			this.LoadedExtensions = new List<Extension>();
			this.NotLoadedExtensions = new List<ExtensionCatalogEntry>();
			this.OldVersionExtensions = new List<ExtensionCatalogEntry>();

			this.Definitions = Array.Empty<ExtensionDefinition>();
			this.SortedDefinitions = Array.Empty<ExtensionDefinition>();

			this.CustomListDefinitions = new CustomListDefinitionCollection();
			this.CustomListID2DefinitionMap = new Dictionary<string, ExtensionDefinition>();
			this.DefinitionID2CustomListDefinitionsMap = new Dictionary<string, CustomListDefinitionCollection>();
		}

		#endregion
	}
}
