/*
 * Holds the designer data models for a photo frame that cycles through images named in a
 * pipe-separated Source, and for a tile tied to a Microsoft Power BI connection. Both follow the
 * same pattern: setters go through the base SetProperty, the constructor sets default size and
 * spacing, CloneOverride builds a blank instance that CloneProperties then fills,
 * GetPropertiesForGrid appends property names to the base list, and ToXaml writes one control
 * element. The photo frame also rewrites each Source entry into a resource reference before
 * export.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Linq;
using Newtonsoft.Json;
using Obdenix.Designer.Controls;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Scripting.Mocks;
using Obdenix.Designer.UI.DesignerTemplates;
using Obdenix.Designer.Views;
using Obdenix.Localization;
using Obdenix.Localization;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using ObjectExtensions = Obdenix.Designer.Core.ObjectExtensions;

namespace Obdenix.Designer.DataModels
{
	[DebuggerDisplay("Photo Frame")]
	[LocalizedDisplayName("MainWindow_PhotoFrame")]
	[DisplayIcon("pb_control_photo_frame")]
	[AssociatedMock(typeof(PhotoFrameMock))]
	[AssociatedVisual(typeof(Controls.PhotoFrameItem))]
	[PbControlEditor(typeof(PhotoFrameInfoEditor), typeof(MultiplePhotoFrameInfoEditor))]
	internal class PhotoFrameInfo : ControlInfo
	{
		/// <summary>
		/// Pipe-separated list of entries, each a package resource ID, an already prefixed resource
		/// URI or a relative path; ToXaml resolves each one.
		/// </summary>
		private string _source;

		/// <summary>
		/// Written verbatim as the Interval attribute; the constructor's default is 10.
		/// </summary>
		private int _interval;

		[Display(Name = "_General_DataSource", GroupName = "_General_General", Order = 3, ResourceType = typeof(Resources))]
		[Category("Gen")]
		[Editor(typeof(PhotoFrameSourcePropertyEditor), typeof(PhotoFrameSourcePropertyEditor))]
		public string Source
		{
			get
			{
				return _source;
			}
			set
			{
				SetProperty(value, ref _source, "Source");
			}
		}

		[Display(Name = "_General_ReloadInterval", GroupName = "_General_General", Description = "PhotoFramelnfo_NumberOfSecondsBetweenTwoImages", Order = 4, ResourceType = typeof(Resources))]
		[Category("Gen")]
		[Editor(typeof(UIntegerUpDownEditor), typeof(UIntegerUpDownEditor))]
        [CopyableStyle]
		public int Interval
		{
			get
			{
				return _interval;
			}
			set
			{
				SetProperty(value, ref _interval, "Interval");
			}
		}

		public PhotoFrameInfo()
		{
			// With an empty Source, ToXaml writes nothing for this control until a source is
			// chosen.
			Source = string.Empty;
			Interval = 10;
			Width = 300.0;
			Height = 200.0;
			Margin = new ThicknessInfo(10.0, 10.0);
			Padding = new PaddingInfo();
		}

		/// <summary>
		/// Returns an instance with constructor defaults; CloneProperties then overwrites it with
		/// this control's values.
		/// </summary>
		protected override object CloneOverride()
		{
			return new PhotoFrameInfo();
		}

		protected override object CloneProperties(object clone)
		{
			// Copies only the two properties this type declares; inherited properties are left to
			// the base implementation.
			return base.CloneProperties(global::Obdenix.Designer.Core.ObjectExtensions.As(clone, delegate(PhotoFrameInfo c)
			{
				c.Source = Source;
				c.Interval = Interval;
			}));
		}

		/// <summary>
		/// Title, Subtitle, ShadowDepth, Background and Padding are not declared here, but adding
		/// their names makes the grid show them for this control.
		/// </summary>
		public override IList GetPropertiesForGrid(bool isDragging = false)
		{
			IList propertiesForGrid = base.GetPropertiesForGrid(isDragging);
			propertiesForGrid.Add("Source");
			propertiesForGrid.Add("Interval");
			propertiesForGrid.Add("Title");
			propertiesForGrid.Add("Subtitle");
			propertiesForGrid.Add("ShadowDepth");
			propertiesForGrid.Add("Background");
			propertiesForGrid.Add("Padding");
			return propertiesForGrid;
		}

		public override bool IsResourceElementUsed(ResourceInfo resource)
		{
			// Only Source is checked, and only against image resources.
			return BindingHelper.ContainsResource(Source, resource, ResourceInfoTypes.Image, this);
		}

		public override void ToXaml(System.Xml.XmlTextWriter writer)
		{
			// A blank Source logs a warning and writes no element at all, so the control is
			// missing from the output rather than written empty.
			if (StringExtensions.IsNullOrWhiteSpace(Source))
			{
				LogHelper.Warning("No output, since Source is not defined for Photo Frame.");
				return;
			}
			// May be null; the null-conditional lookup below then sends every entry to the URI
			// branches.
			PackageInfo packageInfo = ObjectContext.Get<PackageInfo>();
			List<string> list = new List<string>();
			try
			{
				// RemoveEmptyEntries drops the gaps, so "a||b|" yields two entries, not four.
				string[] entries = Source.Split(new char[1] { '|' }, StringSplitOptions.RemoveEmptyEntries);
				for (int i = 0; i < entries.Length; i++)
				{
					string id = entries[i];
					ResourceInfo byId = packageInfo?.Resources.GetById(id);
					// A matched resource contributes its ID only if it is a FileResourceInfo;
					// other resource types are dropped without a message.
					if (byId != null)
					{
						if (byId is FileResourceInfo)
						{
							list.Add(byId.ID);
						}
					}
					else if (id.StartsWith("ts-pbmxdata://Resources"))
					{
						list.Add(id);
					}
					else
					{
						list.Add(new Uri(new Uri("ts-pbmxdata://Resources"), id).ToString());
					}
				}
			}
			catch (Exception exception)
			{
				LogHelper.Error(exception);
				return;
			}
			// Rejoined with the same separator used to split, so the attribute keeps the
			// one-string list format.
			string value = string.Join("|", list.ToArray());
			writer.WriteStartElement("controls:ObdenixPhotoFrame");
			// Must come after the start element and before Source and Interval, because attributes
			// can only be written while the element is open.
			base.ToXaml(writer);
			writer.WriteAttributeString("Source", value);
			writer.WriteAttributeString("Interval", Interval.ToString());
			WriteEndElement(writer);
		}
	}

	[DebuggerDisplay("Power BI Tile")]
	[LocalizedDisplayName("_General_PowerBITile")]
	[DisplayIcon("pb_control_power_bi_tile")]
	[AssociatedMock(typeof(PowerBiTileMock))]
	[AssociatedVisual(typeof(Controls.PowerBiTileItem))]
	[PbControlEditor(typeof(PowerBiTileInfoEditor))]
	internal class PowerBiTileInfo : ConnectionControlInfo
	{
		/// <summary>
		/// Same text as the _reportSettings initializer; that default is written verbatim as the
		/// ReportSettings attribute unless changed.
		/// </summary>
		public const string REPORTSETTINGSDEFAULT = "settings:\n{\n\tfilterPaneEnabled: false,\n\tnavContentPaneEnabled: false,\n\tbackground: models.BackgroundType.Transparent\n}";

		private int _refreshInterval;

		private string _reportId;

		private string _reportFilter;

		private string _tileId;

		private string _dashboardId;

		private string _groupId;

		private string _embedUrl;

		private int _reportPage;

		[Display(Name = "_General_RefreshTime", GroupName = "_General_General", Order = 4, ResourceType = typeof(Resources))]
		[Category("Gen")]
		[Editor(typeof(UIntegerUpDownEditor), typeof(UIntegerUpDownEditor))]
		public int RefreshInterval
		{
			get
			{
				return _refreshInterval;
			}
			set
			{
				SetProperty(value, ref _refreshInterval, "RefreshInterval");
			}
		}

		/// <summary>
		/// Narrows the base connection; returns null whenever the base connection is not a Power BI
		/// connection.
		/// </summary>
		[JsonIgnore]
		public MicrosoftPowerBIConnectionInfo Connection
		{
			get
			{
				return base.Connection as MicrosoftPowerBIConnectionInfo;
			}
			set
			{
				base.Connection = value;
			}
		}

		[Display(Name = "_General_ReportPage", GroupName = "_General_General", Order = 6, ResourceType = typeof(Resources))]
		[Category("Gen")]
		[ConditionalFormattingProperty(null, null)]
		public int ReportPage
		{
			get
			{
				return _reportPage;
			}
			set
			{
				SetProperty(value, ref _reportPage, "ReportPage");
			}
		}

		public string TileId
		{
			get
			{
				return _tileId;
			}
			set
			{
				SetProperty(value, ref _tileId, "TileId");
			}
		}

		public string DashboardId
		{
			get
			{
				return _dashboardId;
			}
			set
			{
				SetProperty(value, ref _dashboardId, "DashboardId");
			}
		}

		public string ReportId
		{
			get
			{
				return _reportId;
			}
			set
			{
				SetProperty(value, ref _reportId, "ReportId");
			}
		}

		public string ReportSettings
		{
			get
			{
				return _reportSettings;
			}
			set
			{
				SetProperty(value, ref _reportSettings, "ReportSettings");
			}
		}

		public string ReportFilter
		{
			get
			{
				return _reportFilter;
			}
			set
			{
				SetProperty(value, ref _reportFilter, "ReportFilter");
			}
		}

		public string GroupId
		{
			get
			{
				return _groupId;
			}
			set
			{
				SetProperty(value, ref _groupId, "GroupId");
			}
		}

		public string EmbedUrl
		{
			get
			{
				return _embedUrl;
			}
			set
			{
				// Null is stored as an empty string, so the getter never returns null after a set.
				SetProperty(value ?? string.Empty, ref _embedUrl, "EmbedUrl");
			}
		}

		private string _reportSettings = "settings:\n{\n\tfilterPaneEnabled: false,\n\tnavContentPaneEnabled: false,\n\tbackground: models.BackgroundType.Transparent\n}";

		public PowerBiTileInfo()
		{
			Width = 500.0;
			Height = 400.0;
			Margin = new ThicknessInfo(10.0, 10.0);
			Padding = new PaddingInfo();
			SetUnchanged();
		}

		protected override object CloneOverride()
		{
			return new PowerBiTileInfo();
		}

		protected override object CloneProperties(object clone)
		{
			return base.CloneProperties(global::Obdenix.Designer.Core.ObjectExtensions.As(clone, delegate(PowerBiTileInfo c)
			{
				c.RefreshInterval = RefreshInterval;
				c.ReportId = ReportId;
				c.ReportSettings = ReportSettings;
				c.ReportFilter = ReportFilter;
				c.TileId = TileId;
				c.DashboardId = DashboardId;
				c.GroupId = GroupId;
				c.Connection = Connection;
				c.EmbedUrl = EmbedUrl;
				c.ReportPage = ReportPage;
			}));
		}

		/// <summary>
		/// Adds no checks beyond those of the base class.
		/// </summary>
		public override void Validate(ValidationResultCollection messages)
		{
			base.Validate(messages);
		}

		/// <summary>
		/// TileId, DashboardId, ReportId and the other identifiers are not listed here, so the grid
		/// does not show them.
		/// </summary>
		public override IList GetPropertiesForGrid(bool isDragging = false)
		{
			IList propertiesForGrid = base.GetPropertiesForGrid(isDragging);
			propertiesForGrid.Add("RefreshInterval");
			propertiesForGrid.Add("Padding");
			propertiesForGrid.Add("ReportPage");
			return propertiesForGrid;
		}

		/// <summary>
		/// Unlike the photo frame, this writes its own attributes before the base ones; EmbedUrl
		/// and Connection are not exported here.
		/// </summary>
		public override void ToXaml(System.Xml.XmlTextWriter writer)
		{
			writer.WriteStartElement("controls:ObdenixPowerBiTile");
			writer.WriteAttributeString("DashboardId", DashboardId);
			writer.WriteAttributeString("GroupId", GroupId);
			writer.WriteAttributeString("TileId", TileId);
			writer.WriteAttributeString("ReportId", ReportId);
			writer.WriteAttributeString("ReportSettings", ReportSettings);
			writer.WriteAttributeString("ReportFilter", ReportFilter);
			writer.WriteAttributeString("RefreshInterval", RefreshInterval.ToString());
			writer.WriteAttributeString("ReportPage", ReportPage.ToString());
			base.ToXaml(writer);
			WriteEndElement(writer);
		}
	}
}
