/*
 * Holds the settings shared by accumulation chart series: the Y binding path, the index of the
 * slice to explode and an explode-all flag. Every assignment to YBindingPath also sets Label to
 * the same text. The three values are copied into clones, appended to the property grid list, and
 * written as attributes of the series start element after the base attributes. Validate adds an
 * error when no Y path is set.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using System.Xml;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.DataModels
{
	internal abstract class SfChartAccumulationSeriesInfo : SfChartSeriesInfo
	{
		#region Properties

		private string _yBindingPath;
		[Display(Name = "_General_YAxis", GroupName = "_General_General", Order = 2, ResourceType = typeof(Resources))]
		[Category("Gen")]
		[Editor(typeof(ChartsYAxisListSourceEditor), typeof(ChartsYAxisListSourceEditor))]
		public string YBindingPath
		{
			get { return _yBindingPath; }
			set 
			{
				SetProperty(value, ref _yBindingPath);
				// Label is overwritten on every assignment, so any label set before the Y path
				// changes is replaced by the path text.
				Label = value;
			}
		}

		private int? _explodeIndex;
		[Display(Name = "SfChartAccumulationSeriesInfo_ExplodeIndex", GroupName = "_General_General", Order = 1, ResourceType = typeof(Resources))]
		[Category("Gen")]
		public int? ExplodeIndex
		{
			get { return _explodeIndex; }
			set { SetProperty(value, ref _explodeIndex); }
		}

		private bool _explodeAll;
		[Display(Name = "SfChartAccumulationSeriesInfo_ExplodeAll", GroupName = "_General_General", Order = 0, ResourceType = typeof(Resources))]
		[Category("Gen")]
		[ShowInGrid(false)]
		public bool ExplodeAll
		{
			get { return _explodeAll; }
			set { SetProperty(value, ref _explodeAll); }
		}
		#endregion

		#region Constructor

		/// <summary>
		/// Constructor for SfChartAccumulationSeriesInfo
		/// </summary>
		public SfChartAccumulationSeriesInfo()
		{
			ExplodeAll = false;
		}
		#endregion

		#region Obsolete Properties

		/// <summary>
		/// Runs before the serializer fills the members, so ExplodeAll ends up false unless the
		/// stream itself sets it to true.
		/// </summary>
		[OnDeserializing]
		internal void OnDeserializingMethod(StreamingContext context)
		{
			if (ExplodeAll)
				ExplodeAll = false;
		}
		#endregion

		#region Overrides

		protected override object CloneProperties(object clone)
		{
			return base.CloneProperties(clone.As<SfChartAccumulationSeriesInfo>(c =>
			{
				c.YBindingPath = YBindingPath;
				c.ExplodeIndex = ExplodeIndex;
				c.ExplodeAll = ExplodeAll;
			}));
		}

		public override void Validate(ValidationResultCollection messages)
		{
			base.Validate(messages);
			// Both null and empty paths count as missing; base validation messages are added
			// first, so this error follows them.
			if (YBindingPath.IsNullOrEmpty())
			{
				messages.AddError(ResourcesHelper.GetValue("SfChartAccumulationSeriesInfo_YAxisIsNotValid_"));
			}
		}

		public override IList GetPropertiesForGrid(bool isDragging = false)
		{
			IList props = base.GetPropertiesForGrid(isDragging);
			props.Add("YBindingPath");
			props.Add("ExplodeIndex");
			props.Add("ExplodeAll");
			return props;
		}

		protected override void WriteXmlAttributesForStartElement(XmlTextWriter writer)
		{
			base.WriteXmlAttributesForStartElement(writer);

			writer.WriteAttributeString("YBindingPath", YBindingPath);
			// bool.ToString writes "True" or "False".
			writer.WriteAttributeString("ExplodeAll", ExplodeAll.ToString());

			// A null index writes no attribute at all, so "no exploded slice" is shown by leaving
			// the attribute out.
			if (ExplodeIndex != null)
			{
				writer.WriteAttributeString("ExplodeIndex", ExplodeIndex.Value.ToString());
			}
		}
		#endregion      
	}
}
