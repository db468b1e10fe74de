/*
 * Linear gauge model that adds a layout and an orientation to the shared gauge settings. Cloning
 * starts from a fresh LinearGaugeInfo and copies the two extra values alongside the base copy. The
 * property grid drops the outer tick color, and XAML output writes Layout and Orientation onto the
 * element that GaugeInfo.ToXaml has opened.
 */
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Scripting;
using Obdenix.Designer.Views;
using Obdenix.Localization;
using System.Diagnostics;
using System.Xml;

namespace Obdenix.Designer.DataModels
{
    [DebuggerDisplay("LinearGauge")]
    [DisplayIcon("pb_control_linear_gauge")]
    [LocalizedDisplayName("_General_LinearGauge")]
	[AssociatedVisual(typeof(LinearGaugeItem))]
	[AssociatedDialog(typeof(ControlPropertiesDialog))]
	internal class LinearGaugeInfo : GaugeInfo
	{
		public LinearGaugeInfo()
		{
			Layout		= LinearGaugeLayouts.Legacy;
			Orientation = LinearGaugeOrientation.Horizontal;
			
			ValueFont = DefaultFonts.Small;

			// Called again because the base constructor's call ran before Layout and Orientation
			// were set.
			SetUnchanged();
		}


        private LinearGaugeLayouts _layout;
		private LinearGaugeOrientation _orientation;



		/// <summary>
		/// Gibt den linearen Gauge-Typ an.
		/// </summary>
		[Display(Name = "_General_Type", GroupName = "_General_General", Order = 18, ResourceType = typeof(Resources))]
		[Category("Gen")]
		public LinearGaugeLayouts Layout
		{
			get { return _layout; }

			set { SetProperty(value, ref _layout, "Layout"); }
		}
		
		/// <summary>
		/// Gibt die Ausrichtung des linearen Gauge-Steuerelements an.
		/// </summary>
		[Display(Name = "_General_Orientation", GroupName = "_General_General", Order = 19, ResourceType = typeof(Resources))]
		[Category("Gen")]
		public LinearGaugeOrientation Orientation
		{
			get { return _orientation; }
			
			set { SetProperty(value, ref _orientation, "Orientation"); }
		}


        /// <summary>
        /// Returns a fresh instance of this concrete type, carrying only constructor defaults.
        /// </summary>
        override protected object CloneOverride()
        {
            return new LinearGaugeInfo(); 
        }


		override protected object CloneProperties(object clone)
		{
			return base.CloneProperties(clone.As<LinearGaugeInfo>(clone =>
			{
				clone.Layout = Layout;
				clone.Orientation = Orientation;
			})); 
		}


		public override IList GetPropertiesForGrid(bool isDragging = false)
		{
			var properties = base.GetPropertiesForGrid(isDragging);

            // TickBrush is added by the base list, so it can only be removed after that call.
            if (properties.Contains("TickBrush"))
            {
                properties.Remove("TickBrush");
            }
			properties.Add(nameof(Layout));
			properties.Add(nameof(Orientation));

			return properties;
		}


		public override void ToXaml(XmlTextWriter writer, ScriptBinder scriptBinder)
		{
			// Enum names are written as text, for example Legacy and Horizontal for the defaults.
			writer.WriteAttributeString("Layout",		Layout.ToString());
			writer.WriteAttributeString("Orientation",	Orientation.ToString());

			base.ToXaml(writer, scriptBinder);
		}
	}
}
