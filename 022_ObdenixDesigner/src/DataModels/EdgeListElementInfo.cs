/*
 * Models a list data source for edge devices whose column layout follows the chosen edge type. The
 * constructor creates an empty device mapping before setting EdgeType, because EdgeType is stored
 * on that mapping, and then builds the columns with GenerateColumnsForType. Unknown, the starting
 * type, gives no columns. Changing EdgeType later does not rebuild the columns, so
 * GenerateColumnsForType has to be called again afterwards. Cloning copies the type, the column
 * indexes, the certificate flag and each mapped device; XML output writes the type and certificate
 * flag as attributes ahead of the base content; validation requires a known type and at least one
 * mapped device.
 */
using Newtonsoft.Json;
using Obdenix.Common;
using Obdenix.Designer.Core;
using Obdenix.Designer.Core.Edge;
using Obdenix.Designer.DataModels.Data.PBEdge;
using Obdenix.Designer.Helpers;
using System.Linq;
using System.Xml;
using License = Obdenix.Runtime.License;

namespace Obdenix.Designer.DataModels
{

    /// <summary>
    /// Information about a list element for a Obdenix Edge server connection.
    /// </summary>
    [DisplayIcon("pb_icon_product_edge")]
    internal class EdgeListElementInfo : ListElementInfo
    {
        /// <summary>
        /// Column and element names used by GenerateColumnsForType. The IN and OUT values run from
        /// "IN0"/"OUT0" to "IN3"/"OUT3", while the port values run from "Port1" to "Port4".
        /// </summary>
        public const string NameColumn = "Name";
        public const string EdgeColumn = "ID";
        public const string ConnectionColumn = "Connected";
        public const string TextColumn = "Text";
        public const string InColumns = "IN";
        public const string In1Column = "IN0";
        public const string In2Column = "IN1";
        public const string In3Column = "IN2";
        public const string In4Column = "IN3";
        public const string OutColumns = "OUT";
        public const string Out1Column = "OUT0";
        public const string Out2Column = "OUT1";
        public const string Out3Column = "OUT2";
        public const string Out4Column = "OUT3";
        public const string PortColumns = "Port";
        public const string Port1Column = "Port1";
        public const string Port2Column = "Port2";
        public const string Port3Column = "Port3";
        public const string Port4Column = "Port4";

        /// <summary>
        /// Backing field for DevicesMapping. EdgeType reads and writes through it, so it must be
        /// non-null before EdgeType is used.
        /// </summary>
        private ObdenixEdgeMappingInfoObjectCollection _devicesMapping;

        /// <summary>
        /// Gets or sets the mapping of the edge devices.
        /// </summary>
        public ObdenixEdgeMappingInfoObjectCollection DevicesMapping
        {
            get => _devicesMapping;
            set => SetProperty(value, ref _devicesMapping, true);
        }

        /// <summary>
        /// Stored on DevicesMapping rather than in a field of its own. The setter changes it and
        /// raises a change notification only when the new value differs, and it does not touch
        /// Columns.
        /// </summary>
        public ObdenixEdgeType EdgeType
        {
            get => DevicesMapping.EdgeType;
            set
            {
                if (!DevicesMapping.EdgeType.Equals(value))
                {
                    DevicesMapping.EdgeType = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Position of the Name column. The constructor sets it to 0, matching its first place in
        /// both layouts that GenerateColumnsForType builds.
        /// </summary>
        public int NameColIndex { get; private set; }

        /// <summary>
        /// Position of the ID column. The constructor sets it to 1, its second place in both
        /// generated layouts.
        /// </summary>
        public int EdgeColIndex { get; private set; }

        /// <summary>
        /// Written to XML inverted, as the ThrowInvalidDataCert attribute, so true here is written
        /// as "False".
        /// </summary>
        public bool IgnoreInvalidDataCert { get; set; }

        /// <summary>
        /// Resource text looked up once, when the type is initialized.
        /// </summary>
        public static readonly string UseSimulatedString = ResourcesHelper.GetValue("EdgeListElementInfo_SimulatedEdge");


        /// <summary>
        /// Initializes a new instance of the <see cref="EdgeListElementInfo"/> class.
        /// </summary>
        public EdgeListElementInfo() : this(null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EdgeListElementInfo"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        public EdgeListElementInfo(string name) : base(name)
        {
            Licenses = new[] { License.Enterprise, License.Community };
            // Must come before EdgeType is set, since both the EdgeType getter and setter read
            // DevicesMapping.
            DevicesMapping = new ObdenixEdgeMappingInfoObjectCollection();
            EdgeType = ObdenixEdgeType.Unknown;
            // With EdgeType still Unknown at this point, this leaves Columns empty.
            GenerateColumnsForType();
            NameColIndex = 0;
            EdgeColIndex = 1;
        }

        /// <summary>
        /// Clears the existing Columns, or creates the collection when it is null, then adds the
        /// layout for the current EdgeType. Edge1 gets 12 columns: Name, ID, Connected, Text, four
        /// boolean inputs and four boolean outputs. EdgeAdc gets 7: Name, ID, Connected and four
        /// numeric ports. Any other type, Unknown included, ends with an empty collection.
        /// </summary>
        public void GenerateColumnsForType()
        {
            if (Columns != null)
            {
                Columns.Clear();
            }
            else
            {
                Columns = new ListElementColumnInfoCollection();
            }

            if (EdgeType == ObdenixEdgeType.Edge1)
            {
                Columns.Add(new ListElementColumnInfo { Name = NameColumn, ElementName = NameColumn, DataType = DataElementInfoTypes.String});
                Columns.Add(new ListElementColumnInfo { Name = EdgeColumn, ElementName = EdgeColumn, DataType = DataElementInfoTypes.String});
                Columns.Add(new ListElementColumnInfo { Name = ConnectionColumn, ElementName = ConnectionColumn, DataType = DataElementInfoTypes.Boolean });
                Columns.Add(new ListElementColumnInfo { Name = TextColumn, ElementName = TextColumn, DataType = DataElementInfoTypes.String });
                Columns.Add(new ListElementColumnInfo { Name = In1Column, ElementName = In1Column, DataType = DataElementInfoTypes.Boolean });
                Columns.Add(new ListElementColumnInfo { Name = In2Column, ElementName = In2Column, DataType = DataElementInfoTypes.Boolean });
                Columns.Add(new ListElementColumnInfo { Name = In3Column, ElementName = In3Column, DataType = DataElementInfoTypes.Boolean });
                Columns.Add(new ListElementColumnInfo { Name = In4Column, ElementName = In4Column, DataType = DataElementInfoTypes.Boolean });
                Columns.Add(new ListElementColumnInfo { Name = Out1Column, ElementName = Out1Column, DataType = DataElementInfoTypes.Boolean });
                Columns.Add(new ListElementColumnInfo { Name = Out2Column, ElementName = Out2Column, DataType = DataElementInfoTypes.Boolean });
                Columns.Add(new ListElementColumnInfo { Name = Out3Column, ElementName = Out3Column, DataType = DataElementInfoTypes.Boolean });
                Columns.Add(new ListElementColumnInfo { Name = Out4Column, ElementName = Out4Column, DataType = DataElementInfoTypes.Boolean });
            }
            else if (EdgeType == ObdenixEdgeType.EdgeAdc)
            {
                Columns.Add(new ListElementColumnInfo { Name = NameColumn, ElementName = NameColumn, DataType = DataElementInfoTypes.String });
                Columns.Add(new ListElementColumnInfo { Name = EdgeColumn, ElementName = EdgeColumn, DataType = DataElementInfoTypes.String });
                Columns.Add(new ListElementColumnInfo { Name = ConnectionColumn, ElementName = ConnectionColumn, DataType = DataElementInfoTypes.Boolean });
                Columns.Add(new ListElementColumnInfo { Name = Port1Column, ElementName = Port1Column, DataType = DataElementInfoTypes.Number });
                Columns.Add(new ListElementColumnInfo { Name = Port2Column, ElementName = Port2Column, DataType = DataElementInfoTypes.Number });
                Columns.Add(new ListElementColumnInfo { Name = Port3Column, ElementName = Port3Column, DataType = DataElementInfoTypes.Number });
                Columns.Add(new ListElementColumnInfo { Name = Port4Column, ElementName = Port4Column, DataType = DataElementInfoTypes.Number });
            }
        }

        #region Member

        /// <summary>
        /// Returns a blank instance, which CloneProperties then fills.
        /// </summary>
        protected override object CloneOverride()
        {
            return new EdgeListElementInfo();
        } // CloneOverride

        protected override object CloneProperties(object clone)
        {
            // The base copies the shared list data first; the lambda passed here does nothing.
            var ret = base.CloneProperties(clone.As<EdgeListElementInfo>(c =>
            {
            }));

            return ret.As<EdgeListElementInfo>(c =>
            {
                // Setting EdgeType writes it into the clone's own DevicesMapping, which the
                // clone's constructor created empty.
                c.EdgeType = EdgeType;
                c.NameColIndex = NameColIndex;
                c.EdgeColIndex = EdgeColIndex;
                c.IgnoreInvalidDataCert = IgnoreInvalidDataCert;
                // Each mapping entry is added as a new object with the same name and a cloned
                // device, so clone and original do not share devices; a null device stays null.
                foreach (ObdenixEdgeMappingInfoObject kvp in DevicesMapping)
                {
                    c.DevicesMapping.Add(new ObdenixEdgeMappingInfoObject(kvp.Name, kvp.Device?.Clone() as ObdenixEdgeDevice));
                }
            });
        }

        protected override void WriteXmlElements(XmlTextWriter writer)
        {
            // An XmlWriter needs attributes before any child content, so both attributes go out
            // ahead of base.WriteXmlElements.
            writer.WriteAttributeString("EdgeType", EdgeType.ToString());
            writer.WriteAttributeString("ThrowInvalidDataCert", (!IgnoreInvalidDataCert).ToString());
            base.WriteXmlElements(writer);
            // Devices are written only when the mapping exists and has at least one entry.
            if (DevicesMapping?.Any() == true)
            {
                DevicesMapping.ToXml(writer);
            }
        }

        #endregion Overridden members

        #region Methods

        /// <summary>
        /// Adds errors after the base checks. An Unknown type gives one error and returns without
        /// checking devices. Otherwise a null or empty mapping gives an error, and a non-empty one
        /// is passed to DevicesMapping.Validate.
        /// </summary>
        public override void Validate(ValidationResultCollection messages)
        {
            base.Validate(messages);

            if (EdgeType == ObdenixEdgeType.Unknown)
            {
                messages.AddError(ResourcesHelper.GetValue("EdgeListElementInfo_PleaseSelectAnEdgeType"));
                return;
            }

            if (DevicesMapping == null || DevicesMapping.Any() == false)
            {
                messages.AddError(ResourcesHelper.GetValue("EdgeListElementInfo_AtLeastOneObdenixEdgeMustBeAdded"));
            }
            else
            {
                DevicesMapping.Validate(messages);
                if (messages.Errors.Any())
                {
                    return;
                }
            }
        }

        #endregion
    } // class EdgeListElementInfo
}
