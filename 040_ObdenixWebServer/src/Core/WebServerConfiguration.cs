using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Obdenix.WebServer.Core;

/// <summary>
/// The web server's settings file WebServer.config, in the form the setup writes it:
/// &lt;Configuration&gt;&lt;Settings&gt;&lt;Setting Name="..."&gt;value&lt;/Setting&gt;&lt;/Settings&gt;&lt;/Configuration&gt;.
/// Values are kept in memory; SaveXmlAsync writes them back.
/// </summary>
public static class WebServerConfiguration
{
    private static readonly SemaphoreSlim _semaphore = new(1, 1);
    private static XDocument _document;

    private static XElement Settings
    {
        get
        {
            if (_document == null)
            {
                Load();
            }

            var root = _document.Root ?? new XElement("Configuration");
            if (_document.Root == null)
            {
                _document.Add(root);
            }

            var settings = root.Element("Settings");
            if (settings == null)
            {
                settings = new XElement("Settings");
                root.Add(settings);
            }

            return settings;
        }
    }

    /// <summary>
    /// Reads the file again; a missing or unreadable file gives an empty configuration.
    /// </summary>
    public static void Load()
    {
        try
        {
            _document = File.Exists(Constants.WebServerConfigurationFile)
                ? XDocument.Load(Constants.WebServerConfigurationFile)
                : new XDocument(new XElement("Configuration", new XElement("Settings")));
        }
        catch (System.Xml.XmlException)
        {
            _document = new XDocument(new XElement("Configuration", new XElement("Settings")));
        }
    }

    /// <summary>
    /// Gives the value of a setting converted to T; false, with value default, when the setting is
    /// absent or does not convert.
    /// </summary>
    public static bool TryGetValue<T>(string key, out T value)
    {
        value = default;
        var node = Settings.Elements("Setting").FirstOrDefault(e => string.Equals((string)e.Attribute("Name"), key, StringComparison.OrdinalIgnoreCase));
        if (node == null)
        {
            return false;
        }

        try
        {
            value = (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(node.Value);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    public static async Task AddOrUpdateAsync(string key, string value)
    {
        await _semaphore.WaitAsync().ConfigureAwait(false);
        try
        {
            var settings = Settings;
            var node = settings.Elements("Setting").FirstOrDefault(e => string.Equals((string)e.Attribute("Name"), key, StringComparison.OrdinalIgnoreCase));
            if (node == null)
            {
                node = new XElement("Setting", new XAttribute("Name", key));
                settings.Add(node);
            }

            node.Value = value ?? string.Empty;
        }
        finally
        {
            _semaphore.Release();
        }
    }

    public static async Task SaveXmlAsync()
    {
        await _semaphore.WaitAsync().ConfigureAwait(false);
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Constants.WebServerConfigurationFile));
            await using var stream = File.Create(Constants.WebServerConfigurationFile);
            await (_document ?? new XDocument()).SaveAsync(stream, System.Xml.Linq.SaveOptions.None, CancellationToken.None).ConfigureAwait(false);
        }
        finally
        {
            _semaphore.Release();
        }
    }
}
