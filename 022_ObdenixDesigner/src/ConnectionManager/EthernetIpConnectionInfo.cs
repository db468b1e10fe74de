/*
 * Abstract base for EtherNet/IP PLC connections. It holds the PLC address, the path and the PLC
 * type, and hands tag discovery and reading to an EthernetIpDataClient that it owns. Each data
 * call passes the current PlcAddress, Path and PlcType, so edits to them affect the next call.
 * InitializeAsync returns the tag list that ReadTagsAsync later reads through the same client. New
 * instances default to an empty address, path "1,0" and ControlLogix.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using libplctag;
using libplctag.DataTypes;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.Core;
using Obdenix.Designer.Core.DataClients.EthernetIp;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.ConnectionManager
{
    [DisplayName("EthernetIP")]
    internal abstract class EthernetIpConnectionInfo : ConnectionInfo
    {
        private String _plcAddress;

        private String _path;
        private PlcType _plcType;

        /// <summary>
        /// Created in the constructor and not copied by CloneProperties, so each clone uses its own
        /// client.
        /// </summary>
        private EthernetIpDataClient _dataClient;

        public String PlcAddress
        {
            get { return _plcAddress; }
            set { this.SetProperty(value, ref _plcAddress); }
        }

        public String Path
        {
            get { return _path; }
            set { this.SetProperty(value, ref _path); }
        }

        public PlcType PlcType
        {
            get { return _plcType; }
            set { this.SetProperty(value, ref _plcType); }
        }

        public EthernetIpConnectionInfo()
            : base()
        {
            this.PlcAddress = String.Empty;
            // The default path has two comma-separated parts, so it passes the slot check in
            // Validate.
            this.Path = "1,0";
            this.PlcType = PlcType.ControlLogix;

            this._dataClient = new EthernetIpDataClient();
        }

        public async Task<List<ITag>> InitializeAsync(EthernetIpTagInfoCollection tagInfos, String programName = null)
        {
            // Recreated when missing, so discovery and initialization always have a client to work
            // with.
            if (this._dataClient == null)
            {
                this._dataClient = new EthernetIpDataClient();
            }
            return await this._dataClient.InitializeAsync(this.PlcAddress, this.Path, this.PlcType, tagInfos, programName).ConfigureAwait(false);
        }

        public List<String> GetProgramNames()
        {
            if (this._dataClient == null)
            {
                this._dataClient = new EthernetIpDataClient();
            }
            return this._dataClient.GetProgramNames(this.PlcAddress, this.Path, this.PlcType);
        }

        public List<TagInfo> GetTags(String programName)
        {
            if (this._dataClient == null)
            {
                this._dataClient = new EthernetIpDataClient();
            }
            return this._dataClient.GetTags(this.PlcAddress, this.Path, this.PlcType, programName);
        }

        public async Task ReadTagsAsync(List<ITag> tags)
        {
            // Unlike the other calls, reading does not create a client; it needs the one that
            // produced the tags and throws a message instead.
            if (this._dataClient == null)
            {
                throw new MessageException(ResourcesHelper.GetValue(
                                               "EthernetIpConnectionInfo_ReadingTagsIsNotPossible_PLCConnectionNotInitialized_"));
            }
            await this._dataClient.ReadTagsAsync(tags).ConfigureAwait(false);
        }

        public override void Validate(ValidationResultCollection messages)
        {
            base.Validate(messages);

            if (String.IsNullOrEmpty(this.PlcAddress))
            {
                messages.AddError("Plc address must not be empty.");
            }

            // The path needs at least two comma-separated parts: "1,0" passes, while "1" or an
            // empty path is reported as a missing slot.
            if (String.IsNullOrEmpty(this.Path) || this.Path.Split(',').Length < 2)
            {
                messages.AddError("Slot must be defined.");
            }
        }
        
        /// <summary>
        /// Clones the properties of this object to another.
        /// </summary>
        /// <param name="clone">Another instance where the properties were copied.</param>
        /// <returns>Clone.</returns>
        protected override object CloneProperties(object clone)
        {
            // Copies the three PLC settings, then chains to the base to copy Id, Name and the
            // other shared fields.
            return base.CloneProperties(clone.As<EthernetIpConnectionInfo>(c =>
            {
                c.PlcAddress = this.PlcAddress;
                c.Path = this.Path;
                c.PlcType = this.PlcType;
            }));
        }
    }
}
