using System;
using System.IO;
using System.Threading.Tasks;
using System.Xml.Linq;
using Obdenix.Common;
using Obdenix.Common.Core.ThreadHandling;
using Obdenix.Common.Logging;

namespace Obdenix.Runtime
{
	/// <summary>
	/// Base for all loadable content: holds the last loaded bytes, reloads under a lock and
	/// notifies the manager's registered items.
	/// </summary>
	public abstract class Resource
	{
		private byte[] _content;
		private ResourceManager _resourceManager;
		private readonly AsyncLock _lock = new AsyncLock();

		public abstract string GetNormalizedSource();

		protected abstract Task<byte[]> GetContentAsync();

		#region Public Properties

		/// <summary>
		/// Gets the name of the resource.
		/// </summary>
		public string Name { get; private set; }

		/// <summary>
		/// Gets the ID of the resource.
		/// </summary>
		public string ID { get; private set; }

		/// <summary>
		/// Gets the Source of the resource.
		/// </summary>
		public string Source { get; set; }

		/// <summary>
		/// Gets whether the resource was already loaded.
		/// </summary>
		public bool IsLoaded { get; private set; }

		/// <summary>
		/// Gets or sets whether the resource should be saved to the local cache, when it is reloaded.
		/// </summary>
		public bool CopyToLocalCache { get; set; }

		/// <summary>
		/// Gets the local cache file uri, if the resource has been saved because <see cref="CopyToLocalCache"/> was <see langword="true"/>.
		/// </summary>
		public Uri LocalCacheFileUri { get; set; }

		#endregion

		public Resource() : this(null)
		{
		}

		public Resource(string source) : this(null, source)
		{
		}

		public Resource(string id, string source)
		{
			// A generated ID is "R" plus 32 hex digits upper-cased, 33 characters, which is what
			// IsResourceID checks.
			ID = !id.IsNullOrWhiteSpace() ? id : $"R{Guid.NewGuid():N}".ToUpperInvariant();
			Source = source;
		}

		public void SetResourceManager(ResourceManager resourceManager)
		{
			_resourceManager = resourceManager;
		}

		#region Lifecycle

		/// <summary>
		/// Is called once after creation and loading of properties (e.g. from xml).
		/// </summary>
		public void Setup()
		{
			try
			{
				SetupOverride();
			}
			catch (Exception ex)
			{
				Log.Error(ex);
			}
			
		}

		protected virtual void SetupOverride()
		{
			LoadAsync();
		}

		public void Cleanup()
		{
			try
			{
				CleanupOverride();
			}
			catch (Exception ex)
			{
				Log.Error(ex);
			}
		}

		protected virtual void CleanupOverride()
		{

		}

		#endregion

		#region Getting content

		/// <summary>
		/// Gets the content of this resource as byte array.
		/// Does not reload the content from the resource, but returns the content, that was loaded on startup.
		/// Returns <c>null</c>, when the content could not be loaded.
		/// </summary>
		public Task<byte[]> GetByteArrayAsync()
		{
			return Task.FromResult(_content);
		}

		/// <summary>
		/// Gets the content of this resource as a <see cref="Stream"/>.
		/// Does not reload the content from the resource, but returns the content, that was loaded on startup.
		/// Returns <c>null</c>, when the content could not be loaded.
		/// </summary>
		public Task<Stream> GetStreamAsync()
		{
			if (_content == null)
			{
				return Task.FromResult<Stream>(null);
			}

			return Task.FromResult((Stream)new MemoryStream(_content));
		}

		/// <summary>
		/// Bypasses the cached copy and always fetches from the source.
		/// </summary>
		public async Task<Stream> GetStreamDirectlyAsync()
		{
			var byteArray = await GetContentAsync();
			return new MemoryStream(byteArray);
		}

		public Task<byte[]> GetByteArrayDirectlyAsync()
		{
			return GetContentAsync();
		}

		#endregion

		public void Reload()
		{
			LoadAsync(1000);
		}

		public Task<bool> ReloadAsync(int millisecondsDelay = 40)
		{
			return LoadAsync(millisecondsDelay);
		}

		protected async Task<bool> LoadAsync(int millisecondsDelay = 40)
		{
			// The delay bounds only the wait for the lock, not the fetch; with 40 ms a load
			// overlapping another is dropped.
			using var cts = new System.Threading.CancellationTokenSource(millisecondsDelay);

			bool res = false;
			try
			{
				using (await _lock.LockAsync(cts.Token))
				{
					try
					{
						var bytes = await GetContentAsync();
						// Null or empty content counts as a failed load, so earlier content stays
						// cached and no callbacks fire.
						if (bytes == null || bytes.Length == 0)
						{
							throw new MessageException("No content available for resource.");
						}

						// Set before the change check, so one successful load marks the resource
						// loaded for good.
						IsLoaded = true;

						var contentChanged = HasContentChanged(_content, bytes);
						if (contentChanged)
						{
							_content = bytes;

							// Saves the resource to the local cache, when
							// its source has changed AND it should be saved.
							if (CopyToLocalCache)
							{
								await SaveToLocalCacheAsync();
							}
						}
						
						// Callbacks run on every successful load, even unchanged ones, so options
						// can decide per item.
						TriggerCallbacksForResourceUpdate(contentChanged);
						res = true;
					}
					catch (Exception ex)
					{
						Log.Error($"Unable to load resource {GetLogDescription()}.\r\n{ex.Message}");
					}
				}
			}
			catch (TaskCanceledException)
			{
				// The wait ended without the lock, so there is none to release here.
			}
			catch (Exception ex)
			{
				Log.Error(ex);
			}

			return res;
		}

		protected string GetLogDescription()
		{
			string source = null;
			try
			{
				source = GetNormalizedSource();
			}
			catch
			{
				source = Source;
			}

			string info = source.IsNullOrWhiteSpace() ? $"'{ID}'" : $"'{source}' (ID '{ID}')";

			return Name.IsNullOrWhiteSpace() ? info : $"{info} of '{Name}'";
		}

		public Uri GetLocalCacheUri()
		{
			if (CopyToLocalCache)
			{
				return LocalCacheFileUri;
			}
			else
			{
				throw new NotSupportedException();
			}
		}

        public override string ToString()
        {
            return ID;
        }

        #region Helpers

        protected void TriggerCallbacksForResourceUpdate(bool contentChanged)
		{
			var context = new ResourceCallbackContext()
			{
				ContentChanged = contentChanged
			};
			_resourceManager?.TriggerCallbacksForResourceUpdate(context, this);
		}

		protected virtual async Task<bool> SaveToLocalCacheAsync()
		{
			try
			{
				RuntimeApplication.Current.CheckAccess(RA.FileManager);

				var localFileName = await RuntimeApplication.Current.FileManager.SaveFileToLocalCacheAsync(
					GetLocalCacheFileName(), _content);

				LocalCacheFileUri = new Uri(localFileName);

				return true;
			}
			catch (Exception ex)
			{
				Log.Error(ex);
			}

			return false;
		}

		/// <summary>
		/// Compares two byte arrays for equality just by looking at the first and last 100 bytes.
		/// </summary>
		protected virtual bool HasContentChanged(byte[] byteArray1, byte[] byteArray2)
		{
			if(byteArray1 == null && byteArray2 != null ||
				byteArray1 != null && byteArray2 == null ||
				(byteArray1?.Length ?? 0) != (byteArray2?.Length ?? 0))
            {
				return true;
            }


			var length = byteArray1.Length;

			// Reduce runtime by only looking at the first and last 100 bytes instead of the whole array.
			var bytesToBeChecked = length < 100 ? length : 100;
			for (int i = 0; i < bytesToBeChecked; i++)
			{
				if (byteArray1[i] != byteArray2[i])
				{
					return true;
				}
			}

			if (length >= 200)
			{
				var index = length - 1;

				for (int i = 0; i < 100; i++)
				{
					if (byteArray1[index] != byteArray2[index])
					{
						return true;
					}

					index--;
				}
			}

			return false;
		}

		protected virtual string GetLocalCacheFileName()
		{
			// A random name avoids clashes in the cache; only the source's extension is kept.
			var result = Path.GetRandomFileName();

			try
			{
				string path;
				if (Uri.TryCreate(Source, UriKind.Absolute, out var uri))
				{
					path = uri.LocalPath;
				}
				else
				{
					var index = Source.LastIndexOfAny(new[] { '/', '\\' });
					path = index >= 0 ? Source.Substring(index + 1) : Source;
				}

				result += Path.GetExtension(path);
			}
			catch
			{
				// ignore
			}

			return result;
		}

		#endregion

		#region XML Properties

		public virtual void LoadDataFromXml(XElement element)
		{
			ID = element.AttributeValueOrDefault("ID");
			if (ID.IsNullOrWhiteSpace())
			{
				// Unlike the constructor this ID is not upper-cased, but it still has 33
				// characters.
				ID = $"R{Guid.NewGuid():N}";
			}

			Source = element.AttributeValueOrDefault("Source");

			Name = element.AttributeValueOrDefault("Name", string.Empty);
		}

		public static T FromXml<T>(T instance, XElement element, string name)
			where T : Resource
		{
			if (instance == null || element == null)
			{
				return null;
			}

			if (!name.IsNullOrEmpty())
			{
				element.ThrowIfNameAndTypeIsNotValid(name);
			}

			instance.LoadDataFromXml(element);
			return instance;
		}

		#endregion

		public static bool IsResourceID(string text)
		{
			return text.IsNotNullOrWhiteSpace() && text.StartsWith("R") && text.Length == 33;
		}

		/// <summary>
		/// Writes the specified text content to the resource's source location (file, URL, etc.).
		/// This operation is only supported by specific resource implementations.
		/// </summary>
		/// <param name="content">The text content to write to the resource source.</param>
		/// <returns>A task that represents the asynchronous write operation.</returns>
		/// <exception cref="InvalidOperationException">Thrown when the resource type does not support write operations.</exception>
		/// <exception cref="UnauthorizedAccessException">Thrown when the application lacks permission to write to the resource.</exception>
		/// <exception cref="IOException">Thrown when an I/O error occurs during the write operation.</exception>
		public virtual async Task WriteToSourceAsync(string content)
		{
			throw new InvalidOperationException($"Cannot write content to resources of type {GetType().Name}.");
		}

		/// <summary>
		/// Writes binary content to the resource. Individual resource types decide how to interpret the filename.
		/// </summary>
		/// <param name="filename">Name of the file to be written.</param>
		/// <param name="content">Binary content that should be written.</param>
		/// <returns>A task that represents the asynchronous write operation.</returns>
		/// <exception cref="InvalidOperationException">Thrown when the resource type does not support write operations.</exception>
		/// <exception cref="UnauthorizedAccessException">Thrown when the application lacks permission to write to the resource.</exception>
		/// <exception cref="IOException">Thrown when an I/O error occurs during the write operation.</exception>
		public virtual async Task WriteBytesToSourceAsync(string filename, byte[] content)
		{
			throw new InvalidOperationException($"Cannot write bytes to resources of type {GetType().Name}.");
		}
	}
}
