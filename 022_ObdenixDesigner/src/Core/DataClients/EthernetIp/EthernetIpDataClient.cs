/*
 * Reads and writes PLC tags over EtherNet/IP through libplctag. Tag metadata comes from the
 * "@tags" listing, either controller-wide or under "PROGRAM:<name>.". CreateTagAsync uses that
 * listing to pick a typed tag before initializing it, and ReadTagAsync and WriteTagAsync each
 * create, use and dispose one such tag per call. InitializeAsync instead builds a list of
 * initialized tags that the caller keeps and later refreshes with ReadTagsAsync. libplctag
 * failures are turned into MessageException with a reason text from ParseReason.
 */
using libplctag;
using libplctag.DataTypes;
using MoonSharp.Interpreter;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Core.DataClients.EthernetIp
{
    /// <summary>
    /// Keeps no connection between calls: each method receives the gateway address, routing path
    /// and PLC type as arguments.
    /// </summary>
    public class EthernetIpDataClient : IAsyncDisposable
    {
        private bool _disposed;

        public EthernetIpDataClient()
        {
        }

        /// <summary>
        /// Creates and initializes one tag per entry, one after another, prefixing names with
        /// "PROGRAM:&lt;programName&gt;." when a program is given. Because
        /// HandleReadLibPlcExceptions throws in every case, any failure ends in an exception rather
        /// than a partial list.
        /// </summary>
        internal async Task<List<ITag>> InitializeAsync(string ip, string path, PlcType plcType, EthernetIpTagInfoCollection tagInfoCollection, string programName = null)
        {
            List<ITag> tags = new List<ITag>();
            // Declared outside the loop so the catch can name the tag that failed.
            ITag tag = null;
            try
            {
                foreach (var tagInfo in tagInfoCollection)
                {
                    tag = EthernetIpHelper.CreateTagForDataType(tagInfo.DataType, tagInfo.ArrayDimensions);
                    // This MessageException is not a LibPlcTagException, so the handler rethrows
                    // it as it is.
                    if (tag == null)
                        throw new MessageException(ResourcesHelper.GetValue("EthernetIpDataClient_CouldNotRead_0_DatatypeInvalid", tagInfo.Name));

                    tag.Gateway = ip;
                    tag.Path = path;
                    tag.PlcType = plcType;
                    tag.Protocol = Protocol.ab_eip;
                    tag.Name = string.IsNullOrEmpty(programName) ? tagInfo.Name : "PROGRAM:" + programName + "." + tagInfo.Name;
                    await tag.InitializeAsync().ConfigureAwait(false);
                    tags.Add(tag);
                }
            }
            catch (Exception exc)
            {
                this.HandleReadLibPlcExceptions(exc, tag?.Name ?? string.Empty);
            }
            return tags;
        }

        /// <summary>
        /// Lists program names from the controller-scope tag listing, where program entries look
        /// like "Program:Main". That entry yields "Main"; duplicates, and entries without that
        /// exact case-sensitive prefix, are skipped.
        /// </summary>
        public List<string> GetProgramNames(string ip, string path, PlcType plcType)
        {
            List<string> programs = new List<string>();
            try
            {
                using Tag<TagInfoPlcMapper, TagInfo[]> tag = new Tag<TagInfoPlcMapper, TagInfo[]>()
                {
                    Name = "@tags",
                    Gateway = ip,
                    Path = path,
                    PlcType = plcType,
                    Protocol = Protocol.ab_eip,
                    Timeout = TimeSpan.FromSeconds(3)
                };

                // Read blocks and is bounded by the 3-second Timeout set above.
                tag.Read();

                foreach (TagInfo info in tag.Value!)
                {
                    string[] split = info.Name.Split('.', StringSplitOptions.None);
                    string program = split[0].StartsWith("Program:") ? split[0].Substring(split[0].IndexOf(':') + 1) : string.Empty;

                    if (string.IsNullOrEmpty(program) || programs.Contains(program))
                        continue;
                    else
                        programs.Add(program);
                }
            }
            catch (Exception exc)
            {
                this.HandleReadLibPlcExceptions(exc, "programs");
            }
            return programs;
        }

        /// <summary>
        /// Returns the tag listing for the controller, or for one program when a name is given. It
        /// keeps only entries whose names contain no colon, which drops the program entries.
        /// </summary>
        public List<TagInfo> GetTags(string ip, string path, PlcType plcType, string programName)
        {
            try
            {
                string tagKey = "@tags";
                if (!string.IsNullOrEmpty(programName))
                    tagKey = "PROGRAM:" + programName + "." + tagKey;

                using Tag<TagInfoPlcMapper, TagInfo[]> tag = new Tag<TagInfoPlcMapper, TagInfo[]>()
                {
                    Name = tagKey,
                    Gateway = ip,
                    Path = path,
                    PlcType = plcType,
                    Protocol = Protocol.ab_eip,
                    Timeout = TimeSpan.FromSeconds(3)
                };

                tag.Read();
                return tag.Value!.Where(t => !t.Name.Contains(':')).ToList();
            }
            catch (Exception exc)
            {
                this.HandleReadLibPlcExceptions(exc, "tags");
                return new List<TagInfo>();
            }
        }

        /// <summary>
        /// Reads a tag value
        /// </summary>
        /// <returns>The value of the tag as the corresponding .NET type, or a <see cref="List{Object}"/> for array tags</returns>
        public async Task<object> ReadTagAsync(string ip, string path, PlcType plcType, string programName, string tagName, int[] arrayDimension)
        {
            try
            {
                // A new tag is created for each read (which also fetches the tag listing in
                // CreateTagAsync) and is disposed when the method leaves.
                using var tag = await CreateTagAsync(ip, path, plcType, programName, tagName, arrayDimension).ConfigureAwait(false);
                await tag.ReadAsync().ConfigureAwait(false);
                return EthernetIpHelper.GetOriginalValueFromTag(tag);
            }
            catch (LibPlcTagException exc)
            {
                // Only libplctag exceptions are caught, so a MessageException from CreateTagAsync,
                // such as one for an unknown name, reaches the caller unchanged. The message uses
                // "Program:" while the tag itself is addressed with "PROGRAM:".
                string fullTagName = tagName;
                if (!string.IsNullOrEmpty(programName))
                    fullTagName = "Program:" + programName + "." + tagName;
                this.HandleReadLibPlcExceptions(exc, fullTagName);
                throw;
            }
        }

        /// <summary>
        /// Refreshes tags created by InitializeAsync in order. The first failure stops the loop,
        /// and the last tag name tried is passed to the handler, which throws.
        /// </summary>
        public async Task ReadTagsAsync(List<ITag> tags)
        {
            string tagName = string.Empty;
            try
            {
                foreach (var tag in tags)
                {
                    tagName = tag.Name;
                    await tag.ReadAsync().ConfigureAwait(false);
                }
                return;
            }
            catch (Exception exc)
            {
                this.HandleReadLibPlcExceptions(exc, tagName);
            }
        }

        public async Task WriteTagAsync(string ip, string path, PlcType plcType, string programName, string tagName, object value)
        {
            try
            {
                // MoonSharp tables stand for array values and are rejected before any connection
                // is made; this NotSupportedException is not caught below.
                if (value is Table)
                    throw new NotSupportedException("Writing arrays to Rockwell PLCs is not supported.");

                // The tag is created without array dimensions; SetTagValue fills its value before
                // WriteAsync sends it.
                using var tag = await CreateTagAsync(ip, path, plcType, programName, tagName).ConfigureAwait(false);
                EthernetIpHelper.SetTagValue(tag, value);
                await tag.WriteAsync().ConfigureAwait(false);
            }
            catch (LibPlcTagException exc)
            {
                string fullTagName = tagName;
                if (!string.IsNullOrEmpty(programName))
                    fullTagName = "Program:" + programName + "." + tagName;

                // Check if status message is returned (therefore not an actual exception in the first place)
                if (Enum.IsDefined(typeof(Status), exc.Message) && Enum.TryParse(exc.Message, out Status status))
                {
                    // Enum.IsDefined with a string matches a Status member name exactly, so only
                    // messages such as "ErrorTimeout" get a specific reason; any other message
                    // gets the generic text.
                    string reason = ParseReason(status, exc.Message);
                    throw new MessageException(ResourcesHelper.GetValue("EthernetIpDataClient_CouldNotWrite_0_1_", fullTagName, reason));
                }

                throw new MessageException(ResourcesHelper.GetValue("EthernetIpDataClient_CouldNotWrite_0_", fullTagName));
            }
        }

        /// <summary>
        /// Looks the name up in the tag listing (a network read through GetTags) to learn its data
        /// type, then builds a typed tag named with the "PROGRAM:" prefix when a program is given.
        /// The lookup compares tagName case-insensitively with the listed names, not with the
        /// prefixed key.
        /// </summary>
        private async Task<ITag> CreateTagAsync(string ip, string path, PlcType plcType, string programName, string tagName, int[] arrayDimensions = null)
        {
            List<TagInfo> tagInfos = GetTags(ip, path, plcType, programName);
            string tagKey = tagName;
            if (!string.IsNullOrEmpty(programName))
                tagKey = "PROGRAM:" + programName + "." + tagName;

            TagInfo tagInfo = tagInfos.FirstOrDefault(t => t.Name.Equals(tagName, StringComparison.InvariantCultureIgnoreCase))!;
            // An unknown name throws MessageException instead of returning null.
            if (tagInfo == null)
                throw new MessageException(ResourcesHelper.GetValue("EthernetIpDataClient_ATagWithTheName_0_CouldNotBeFoundForTheProgram_0_", tagName, programName));

            ITag tag = EthernetIpHelper.CreateTagForDataType((EthernetIpDataType)tagInfo.Type, arrayDimensions);
            if (tag == null)
                throw new MessageException($"Ethernet IP tag could not be created. Datatype {tagInfo.Type} is not defined.");

            tag.ArrayDimensions = arrayDimensions;
            tag.Name = tagKey;
            tag.Gateway = ip;
            tag.Path = path;
            tag.PlcType = plcType;
            tag.Protocol = Protocol.ab_eip;
            await tag.InitializeAsync().ConfigureAwait(false);

            return tag;
        }

        /// <summary>
        /// Throws in every case. libplctag exceptions become MessageException naming only the last
        /// dotted part, so "Program:Main.Speed" is reported as "Speed"; any other exception is
        /// rethrown.
        /// </summary>
        private void HandleReadLibPlcExceptions(Exception exc, string tagName)
        {
            if (exc is LibPlcTagException)
            {
                string pureTagName = tagName.Split('.', StringSplitOptions.None).Last();

                // Check if status message is returned (therefore not an actual exception in the first place)
                if (Enum.IsDefined(typeof(Status), exc.Message) && Enum.TryParse(exc.Message, out Status status))
                {
                    string reason = ParseReason(status, exc.Message);
                    throw new MessageException(ResourcesHelper.GetValue("EthernetIpDataClient_CouldNotRead_0_1_", pureTagName, reason));
                }

                throw new MessageException(ResourcesHelper.GetValue("EthernetIpDataClient_CouldNotRead_0_", pureTagName));
            }

            throw exc;
        }

        /// <summary>
        /// Maps five Status codes to localized texts, and any other code falls back to the raw
        /// exception message.
        /// </summary>
        private static string ParseReason(Status status, string exceptionMessage)
        {
            switch (status)
            {
                case Status.ErrorNotFound:                          // -19
                    return ResourcesHelper.GetValue("EthernetIpDataClient_TagNotFound");
                case Status.ErrorTimeout:                           // -32
                    return ResourcesHelper.GetValue("EthernetIpDataClient_PlcCouldNotBeReached");
                case Status.ErrorNotAllowed:                        // -18
                    return ResourcesHelper.GetValue("General_AccessDenied");
                case Status.ErrorOutOfBounds:                       // -27
                    return ResourcesHelper.GetValue("EthernetIpDataClient_TheSpecifiedDimensionsDoesNotMatchTheTag");
                case Status.ErrorBadParam:                          // -7
                    return ResourcesHelper.GetValue("EthernetIpDataClient_ObtainedValuesDoNotMatchTheSpecifiedPlcType");
                default:
                    return exceptionMessage;
            }
        }

        #region Disposable

        /// <summary>
        /// Only marks the instance as disposed; tags returned by InitializeAsync belong to the
        /// caller and are not disposed here.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            // Async Optional Pattern
            await this.DisposeAsyncCoreAsync();

            GC.SuppressFinalize(this);
        }

        protected virtual async ValueTask DisposeAsyncCoreAsync()
        {
            if (!this._disposed)
            {
                this._disposed = true;
            }
        }

        #endregion
    }
}
