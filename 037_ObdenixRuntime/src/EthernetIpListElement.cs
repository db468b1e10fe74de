/*
 * List element that reads EtherNet/IP tags through a shared connection into a one-row table. Setup
 * creates the libplctag tag objects from Tags and ProgramName. Each reload reads them and turns
 * each column's tag value into a property of a single row, and cleanup disposes the tag objects. A
 * failed read also disposes them, so the next reload creates them again.
 */
using Obdenix.Runtime.ConnectionManager;
using Obdenix.Common.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Obdenix.Runtime
{
    public abstract class EthernetIpListElement : ReloadableListElement
    {
        #region Members

        private string _programName;
        private EthernetIpTagCollection _tags;
        /// <summary>
        /// Tag objects created by the connection; null before setup, after cleanup and after a
        /// failed read, which makes the next reload recreate them.
        /// </summary>
        private List<global::libplctag.ITag> _reloadableTags;

        #endregion

        #region Properties

        public string ProgramName
        {
            get { return _programName; }
            set { this.SetProperty(value, ref _programName, nameof(ProgramName)); }
        }


        public EthernetIpTagCollection Tags
        {
            get { return _tags; }
            set { this.SetProperty(value, ref _tags, nameof(Tags)); }
        }

        /// <summary>
        /// Null when the base connection is not an EthernetIpConnection, which InitializeTagsAsync
        /// reports as a missing shared connection.
        /// </summary>
        public EthernetIpConnection Connection => base.Connection as EthernetIpConnection;

        #endregion

        #region Methods

        public EthernetIpListElement()
        {
            this.ProgramName = string.Empty;
            this.Tags = new EthernetIpTagCollection();
        }

        /// <summary>
        /// Tag initialization errors are logged rather than thrown, so event script registration in
        /// the base still runs; a later reload then retries the initialization.
        /// </summary>
        protected override async Task SetupOverrideAsync()
        {
            try
            {
                await this.InitializeTagsAsync().ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Unable to initialize tags for '{this.Name}'.");
            }

            await base.SetupOverrideAsync().ConfigureAwait(false);
        }

        private async Task InitializeTagsAsync()
        {
            if (this.Connection == null)
                throw new MessageException($"Shared connection not found for '{this.Name}'.") { ShowMessageOnly = true };

            var tags = await this.Connection.InitializeAsync(this.Tags, this.ProgramName).ConfigureAwait(true);

            this._reloadableTags = tags;
        }

        /// <summary>
        /// The field is cleared before disposing, so the element never holds tags that are being
        /// disposed; tags that are not IDisposable are skipped.
        /// </summary>
        private void DisposeTags()
        {
            var tags = this._reloadableTags;
            this._reloadableTags = null;
            if (tags == null)
                return;

            foreach (var tag in tags)
                (tag as IDisposable)?.Dispose();
        }

        protected override async Task CleanupOverrideAsync()
        {
            this.DisposeTags();
            await base.CleanupOverrideAsync().ConfigureAwait(false);
            
        }

        /// <summary>
        /// Initialization here sits outside the try block, so its errors propagate unwrapped. Items
        /// is replaced only after every tag has been read and mapped.
        /// </summary>
        protected override async Task<bool> ReloadOverrideAsync(Guid? flowId = null)
        {
            if (this._reloadableTags == null)
            {
                await this.InitializeTagsAsync().ConfigureAwait(false);
            }

            if (this.Columns == null || !this.Columns.Any())
                throw new MessageException($"No columns defined for '{this.Name}'.") { ShowMessageOnly = true };

            var newItems = new ObjectElementCollection();

            try
            {
                await this.Connection.ReadTagsAsync(this._reloadableTags).ConfigureAwait(false);

                ObjectElement row = new ObjectElement() { Name = "DataRow" };

                foreach (var column in this.Columns)
                {
                    // Tags are matched to columns by column name; a column with no tag is logged
                    // and left out of the row, not filled with null.
                    string tagName = this.Tags.GetByColumnName(column.Name)?.Name;

                    if (string.IsNullOrEmpty(tagName))
                    {
                        Log.Error($"For column {column.Name} no matching tag could be found.");
                        continue;
                    }

                    object value = EthernetIpHelper.GetListValueFromTag(EthernetIpHelper.GetTagFromName(tagName, this._reloadableTags));

                    // For a Boolean column a double tag value becomes a bool: 2.0 gives true, 0.0
                    // gives false.
                    if (column.DataType == ListElementColumnDataType.Boolean && value is double doubleValue)
                    {
                        value = doubleValue != 0;
                    }

                    row.Add(column.CreateProperty(value));
                }

                newItems.Add(row);
            }
            catch (Exception ex)
            {
                // Dropping the tags forces the next reload to initialize them again.
                this.DisposeTags();
                throw new MessageException($"Unable to read tags for '{this.Name}': {ex.Message}", ex) { ShowMessageOnly = true };
            }

            this.Items = newItems;

            return true;
        }

        protected override void Validate()
        {
            // At least one tag is required.
            if (this.Tags == null || !this.Tags.Any())
                throw new InvalidOperationException($"No tags defined for '{this.Name}'");
        }

        /// <summary>
        /// After the base attributes, ProgramName is taken from that child's text and Tags from the
        /// Tags child; absent children keep the constructor defaults.
        /// </summary>
        public override void LoadDataFromXml(XElement element)
        {
            base.LoadDataFromXml(element);

            foreach (var child in element.Elements())
            {
                if (child.Name.LocalName.Equals("ProgramName", StringComparison.InvariantCulture))
                {
                    this.ProgramName = child.Value;
                }
                else if (child.Name.LocalName.Equals("Tags", StringComparison.InvariantCulture))
                {
                    this.Tags = EthernetIpTagCollection.FromXml(child);
                }
            }
        }

        #endregion
    }
}
