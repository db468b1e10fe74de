using libplctag;
using libplctag.DataTypes;
using MoonSharp.Interpreter;
using System.Collections.Generic;

namespace Obdenix.Runtime;

/// <summary>
/// This class handles the access to a ethernet/ip device.
/// </summary>
public class EthernetIpDataClient : IAsyncDisposable
{
    #region Members

    bool _disposed = false;

    #endregion Members

    #region Constructor

    /// <summary>
    /// Create a new Ethernet/IP client.
    /// </summary>
    public EthernetIpDataClient()
    {
    }

    #endregion Constructor

    #region Methods

    #region Public Methods

    /// <summary>
    /// Initializes a Ethernet/IP client and connects to the provided PLC device.
    /// </summary>
    /// <param name="ip">IP address of the device.</param>
    /// <param name="path">Path off the device.</param>
    /// <param name="plcType">Specifies the PLC type (older or newer devices).</param>
    /// <param name="tagInfoCollection">Tags which should be read/written through this device.</param>
    /// <param name="programName">Specifies a program, if the tags are inside a program.</param>
    /// <returns>List of libplctag tags.</returns>
    internal async Task<List<ITag>> InitializeAsync(string ip, string path, PlcType plcType, EthernetIpTagCollection tagInfoCollection, string programName = null)
    {
        // Tags are collected in order, so on failure the caller never receives a partial list,
        // because the handler below always throws.
        List<ITag> tags = [];
        // Declared outside the loop so the catch block can name the tag that failed; it is null
        // when creating the first tag fails.
        ITag tag = null;
        try
        {
            foreach (EthernetIpTag tagInfo in tagInfoCollection)
            {
                // Returns null for data types that have no mapping, and that case is turned into a
                // readable error just below.
                tag = EthernetIpHelper.CreateTagForDataType(tagInfo.DataType, tagInfo.ArrayDimensions);

                if (tag == null)
                    throw new MessageException($"Could not read {tagInfo.Name}. Datatype invalid.");

                tag.Gateway = ip;
                tag.Path = path;
                tag.PlcType = plcType;
                tag.Protocol = Protocol.ab_eip; // Currently only Allen Bradley PLCs are supported
                // Program-scoped tags are addressed as "PROGRAM:<program>.<tag>", for example
                // "PROGRAM:Main.Speed"; controller tags use the bare name.
                tag.Name = string.IsNullOrEmpty(programName) ? tagInfo.Name : $"PROGRAM:{programName}.{tagInfo.Name}";
                await tag.InitializeAsync().ConfigureAwait(false);
                tags.Add(tag);
            }
        }
        catch (Exception exc)
        {
            // HandleReadLibPlcExceptions always throws, so the return below is reached only when
            // every tag initializes.
            HandleReadLibPlcExceptions(exc, tag?.Name ?? string.Empty);
        }
        return tags;
    }

    /// <summary>
    /// Returns the names of existing programs found through the tag "@tags". 
    /// </summary>
    /// <param name="ip">IP address of the device.</param>
    /// <param name="path">Path off the device.</param>
    /// <param name="plcType">Specifies the PLC type (older or newer devices).</param>
    /// <returns>The names of the existing programs.</returns>
    public List<string> GetProgramNames(string ip, string path, PlcType plcType)
    {
        List<string> programNames = [];
        try
        {
            using Tag<TagInfoPlcMapper, TagInfo[]> tagsTag = new()
            {
                Name = "@tags",
                Gateway = ip,
                Path = path,
                PlcType = plcType,
                Protocol = Protocol.ab_eip, // Currently only Allen Bradley PLCs are supported
                Timeout = TimeSpan.FromSeconds(3)
            };
            tagsTag.Read();
            // Entries that belong to a program are named "Program:<name>.<member>". Only those
            // entries yield a program name, and each name is added once.
            foreach (TagInfo info in tagsTag.Value)
            {
                string[] nameParts = info.Name.Split('.');
                // For "Program:Main.Counter" the first part is "Program:Main", and the text after
                // the colon gives "Main".
                string name = nameParts[0].StartsWith("Program:") ? nameParts[0][(nameParts[0].IndexOf(':') + 1)..] : string.Empty;
                if (!string.IsNullOrEmpty(name) && !programNames.Contains(name))
                    programNames.Add(name);
            }
        }
        catch (Exception exc)
        {
            HandleReadLibPlcExceptions(exc, "programs");
        }
        return programNames;
    }

    /// <summary>
    /// Returns all tags from the an Allen Bradley PLC. If no program name is specified the controller tags are returned, otherwise the program tags.
    /// </summary>
    /// <param name="ip">IP address of the device.</param>
    /// <param name="path">Path off the device.</param>
    /// <param name="plcType">Specifies the PLC type (older or newer devices).</param>
    /// <param name="programName">Select specific program tags</param>
    /// <returns></returns>
    public List<TagInfo> GetTags(string ip, string path, PlcType plcType, string programName)
    {
        List<TagInfo> allTags;
        try
        {
            string tagName = "@tags";
            if (!string.IsNullOrEmpty(programName))
            {
                // Asking for "@tags" inside a program lists that program's tags instead of the
                // controller tags.
                tagName = $"PROGRAM:{programName}.{tagName}";
            }

            using Tag<TagInfoPlcMapper, TagInfo[]> tagsTag = new()
            {
                Name = tagName,
                Gateway = ip,
                Path = path,
                PlcType = plcType,
                Protocol = Protocol.ab_eip, // Currently only Allen Bradley PLCs are supported
                Timeout = TimeSpan.FromSeconds(3)
            };
            tagsTag.Read();
            // Names that contain a colon are dropped, and that removes the "Program:..." entries
            // from the controller listing.
            allTags = [.. tagsTag.Value.Where(t => t.Name.Contains(':') == false)];
        }
        catch (Exception exc)
        {
            // The handler always throws, so the empty return after it is never reached.
            HandleReadLibPlcExceptions(exc, "tags");
            return [];
        }
        return allTags;
    }

    /// <summary>
    /// Read the value of the tag.
    /// </summary>
    /// <param name="ip">IP address of the device.</param>
    /// <param name="path">Path off the device.</param>
    /// <param name="plcType">Specifies the PLC type (older or newer devices).</param>
    /// <param name="programName">Specifies a program, if the tags are inside a program.</param>
    /// <param name="tagName">Name of the tag.</param>
    /// <param name="arrayDimension">Array dimension of the tag value.</param>
    /// <returns>Value of the tag.</returns>
    public async Task<object> ReadTagAsync(string ip, string path, PlcType plcType, string programName, string tagName, int[] arrayDimension)
    {
        try
        {
            // Every read lists the PLC's tags first to find the data type, so each call makes at
            // least two round trips to the PLC.
            using ITag tag = await CreateTagAsync(ip, path, plcType, programName, tagName, arrayDimension).ConfigureAwait(false);
            await tag.ReadAsync().ConfigureAwait(false);
            return EthernetIpHelper.GetOriginalValueFromTag(tag);
        }
        catch (LibPlcTagException exc)
        {
            string name = tagName;
            if (!string.IsNullOrEmpty(programName))
            {
                name = $"Program:{programName}.{tagName}";
            }
            HandleReadLibPlcExceptions(exc, name);
            // Kept in case the handler returns, but the handler always throws, so this is not
            // reached.
            throw;
        }
    }

    /// <summary>
    /// Read all provided tags.
    /// </summary>
    /// <param name="tags">The tags which should be read.</param>
    public async Task ReadTagsAsync(List<ITag> tags)
    {
        string tagName = string.Empty;
        try
        {
            foreach (ITag tag in tags)
            {
                tagName = tag.Name;
                await tag.ReadAsync().ConfigureAwait(false);
            }
        }
        catch (Exception exc)
        {
            HandleReadLibPlcExceptions(exc, tagName);
        }
    }

    /// <summary>
    /// Write the value to the tag.
    /// </summary>
    /// <param name="ip">IP address of the device.</param>
    /// <param name="path">Path off the device.</param>
    /// <param name="plcType">Specifies the PLC type (older or newer devices).</param>
    /// <param name="programName">Specifies a program, if the tags are inside a program.</param>
    /// <param name="tagName">Name of the tag.</param>
    /// <param name="value">Value to write</param>
    public async Task WriteTagAsync(string ip, string path, PlcType plcType, string programName, string tagName, object value)
    {
        try
        {
            // A Lua table carries an array value, and writing those is refused before any network
            // access is made.
            if (value is Table)
                throw new NotSupportedException("Writing arrays to Rockwell PLCs is not supported.");

            using ITag tag = await CreateTagAsync(ip, path, plcType, programName, tagName).ConfigureAwait(false);
            EthernetIpHelper.SetTagValue(tag, value);
            await tag.WriteAsync().ConfigureAwait(false);
        }
        catch (LibPlcTagException exc)
        {
            string name = tagName;
            if (!string.IsNullOrEmpty(programName))
            {
                name = $"Program:{programName}.{tagName}";
            }

            // Only messages that match a Status name exactly are mapped to a reason; any other
            // libplctag message gives the generic text.
            if (Enum.IsDefined(typeof(Status), exc.Message) && Enum.TryParse(exc.Message, out Status status))
            {
                // Same mapping as ParseReason, except that ErrNotAllowed reports write access
                // instead of read access.
                string reason = status switch
                {
                    Status.ErrTimeout => "PLC could not be reached.",
                    Status.ErrNotFound => "Tag not found.",
                    Status.ErrNotAllowed => "Write access not allowed.",
                    _ => exc.Message
                };
                throw new MessageException($"Could not write {name}: {reason}.");
            }
            throw new MessageException($"Could not write {name}.");
        }
    }

    /// <summary>
    /// Cleanups the tags.
    /// </summary>
    /// <returns></returns>
    public async ValueTask DisposeAsync()
    {
        await DisposeAsyncCoreAsync();
        GC.SuppressFinalize(this);
    }

    protected virtual async ValueTask DisposeAsyncCoreAsync()
    {
        // No tags are held here, so disposing only sets the flag.
        if (!_disposed)
        {
            _disposed = true;
        }
    }

    #endregion Public Methods

    #region Private Methods

    private async Task<ITag> CreateTagAsync(string ip, string path, PlcType plcType, string programName, string tagName, int[] arrayDimensions = null)
    {
        // The type lookup is scoped like the tag, so a program tag is searched among that
        // program's tags.
        List<TagInfo> tagInfos = GetTags(ip, path, plcType, programName);

        string tagNameToFind = tagName;
        if (!string.IsNullOrEmpty(programName))
        {
            tagNameToFind = $"PROGRAM:{programName}.{tagName}";
        }

        // Matching is case-insensitive against the bare tag name, because the listing for a
        // program returns names without the program prefix.
        TagInfo tagInfo = tagInfos.FirstOrDefault(t => t.Name.Equals(tagName, StringComparison.InvariantCultureIgnoreCase)) ?? throw new MessageException($"A tag with the name '{tagName}' could not be found for the program '{programName}'.");
        // The PLC reports the type as a raw number, and that number is cast directly to
        // EthernetIpDataType.
        ITag tag = EthernetIpHelper.CreateTagForDataType((EthernetIpDataType)tagInfo.Type, arrayDimensions) ?? throw new MessageException($"Ethernet IP tag could not be created. Datatype {tagInfo.Type} is not defined.");
        tag.ArrayDimensions = arrayDimensions;
        // The fully qualified name is used for the I/O, while the bare name was used only for the
        // lookup.
        tag.Name = tagNameToFind;
        tag.Gateway = ip;
        tag.Path = path;
        tag.PlcType = plcType;
        tag.Protocol = Protocol.ab_eip;
        await tag.InitializeAsync().ConfigureAwait(false);
        return tag;
    }

    /// <summary>
    /// Handles a <see cref="LibPlcTagException"/> and returns a more meaningful message.
    /// </summary>
    /// <param name="exc"><see cref="LibPlcTagException"/> type exception which occured.</param>
    /// <param name="tagName">Name of the tag (plus program name) which should be read.</param>
    private void HandleReadLibPlcExceptions(Exception exc, string tagName)
    {
        if (exc is LibPlcTagException)
        {
            // Only the last dotted segment is reported, so "Program:Main.Speed" becomes "Speed".
            string tag = tagName.Split('.').Last();
            if (Enum.IsDefined(typeof(Status), exc.Message) && Enum.TryParse(exc.Message, out Status status))
            {
                string reason = ParseReason(status, exc.Message);
                throw new MessageException($"Could not read {tag}: {reason}.");
            }
            else
            {
                throw new MessageException($"Could not read {tag}.");
            }
        }
        // Exceptions that are not from libplctag are rethrown unchanged in type, but "throw exc"
        // resets their stack trace.
        throw exc;
    }

    /// <summary>
    /// Parse a string which is readable to the user.
    /// </summary>
    /// <param name="status">PLC error code.</param>
    /// <param name="exceptionMessage">Original exception message.</param>
    /// <returns>An user readable string.</returns>
    private static string ParseReason(Status status, string exceptionMessage) => status switch
    {
        Status.ErrTimeout => "PLC could not be reached.",
        Status.ErrNotFound => "Tag not found.",
        Status.ErrNotAllowed => "Read access not allowed.",
        Status.ErrOutOfBounds => "The specified dimensions does not match the tag",
        Status.ErrBadParam => "Obtained values do not match the specified PLC type",
        _ => exceptionMessage
    };

    #endregion Private Methods

    #endregion Methods
}
