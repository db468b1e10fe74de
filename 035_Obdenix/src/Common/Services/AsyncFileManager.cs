using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Obdenix.Common.Services;

/// <summary>
/// Keeps named values in one JSON file (an object of name/value pairs, e.g. RuntimeWpf.json).
/// LoadConfigurationAsync reads the file, or creates it when allowed; every change is written
/// back at once.
/// </summary>
public class AsyncFileManager
{
    private readonly string _filePath;
    private readonly bool _createIfMissing;
    private readonly SemaphoreSlim _semaphore = new(1, 1);
    private JObject _values = new();

    public AsyncFileManager(string filePath, bool createIfMissing)
    {
        _filePath = filePath;
        _createIfMissing = createIfMissing;
    }

    /// <summary>
    /// True when the last load found no file and created an empty one.
    /// </summary>
    public bool FileCreated { get; private set; }

    /// <summary>
    /// Reads the file; an unreadable file throws JsonReaderException, a missing one is created
    /// empty when the manager may create it.
    /// </summary>
    public async Task LoadConfigurationAsync()
    {
        await _semaphore.WaitAsync().ConfigureAwait(false);
        try
        {
            FileCreated = false;
            if (!File.Exists(_filePath))
            {
                _values = new JObject();
                if (_createIfMissing)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_filePath)));
                    await File.WriteAllTextAsync(_filePath, _values.ToString()).ConfigureAwait(false);
                    FileCreated = true;
                }

                return;
            }

            var json = await File.ReadAllTextAsync(_filePath).ConfigureAwait(false);
            _values = string.IsNullOrWhiteSpace(json) ? new JObject() : JObject.Parse(json);
        }
        finally
        {
            _semaphore.Release();
        }
    }

    /// <summary>
    /// The stored text of a value; null when it is not set.
    /// </summary>
    public string GetVariable(string name)
    {
        var token = _values[name];
        return token == null || token.Type == JTokenType.Null ? null : token.Type == JTokenType.String ? (string)token : token.ToString(Formatting.None);
    }

    /// <summary>
    /// A value converted to T; default when it is not set.
    /// </summary>
    public T GetParameter<T>(string name)
    {
        var token = _values[name];
        return token == null || token.Type == JTokenType.Null ? default : token.ToObject<T>();
    }

    public void SetVariable(string name, string value)
    {
        _semaphore.Wait();
        try
        {
            _values[name] = value;
            File.WriteAllText(_filePath, _values.ToString());
        }
        finally
        {
            _semaphore.Release();
        }
    }
}
