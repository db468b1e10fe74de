/*
 * Models a designer control that holds a collection of tiles and a Duration, and exports itself as
 * a ObdenixLiveTileBox XAML element. The box owns a LiveTileInfoCollection. Cloning, validation,
 * style and data-element lookups and XAML export all walk that collection and hand work to the
 * individual LiveTileInfo objects. Resource lookups and tile export first open an ObjectContext
 * scope, because the tiles read shared context entries (the owning box, the package, the
 * template-designer flag) instead of receiving them as arguments. The Duration setter normalises
 * input, so a stored interval is either 0 or at least 1000.
 */
using System.ComponentModel.DataAnnotations;
using System.Windows;
using System.Xml;
using System.Collections.Generic;
using Obdenix.Designer.Controls;
using System.Collections;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Scripting;
using Obdenix.Designer.Scripting.Mocks;
using Obdenix.Localization;
using PropertyEditor = Obdenix.Designer.Controls.TilesCollectionPropertyEditor;

namespace Obdenix.Designer.DataModels
{
    [System.Diagnostics.DebuggerDisplay("Live Tile Box")]
    [LocalizedDisplayName("MainWindow_LiveTileBox")]
    [DisplayIcon("pb_control_live_tile_box")]
    [AssociatedMock(typeof(LiveTileBoxMock))]
    [AssociatedVisual(typeof(LiveTileBoxItem))]
    [AssociatedEvent("TileChanged", typeof(TileChangedRoutedEventArgsMock))]
    [PbControlEditor(typeof(LiveTileBoxInfoEditor), typeof(MultipleLiveTileBoxInfoEditor))]
    class LiveTileBoxInfo : ControlInfo
    {
        #region Wrapped Properties

        /// <summary>
        /// Held at 0 or at least 1000 by the Duration setter; the constructor's default is 3000.
        /// </summary>
        private int _duration;
        private LiveTileInfoCollection _tiles;

        [Display(Name = "LiveTileBoxInfo_Data_Tiles", GroupName = Constants.ResourceGeneral + "_General", Order = 3, ResourceType = typeof(Resources))]
        [System.ComponentModel.Category("Gen")]
        [System.ComponentModel.Editor(typeof(PropertyEditor), typeof(PropertyEditor))]
        public LiveTileInfoCollection Tiles
        {
            get { return _tiles; }
            set { SetProperty(value, ref _tiles, nameof(Tiles), true); }
        }

        [Display(Name = "_General_ReloadInterval", GroupName = Constants.ResourceGeneral + "_General", Order = 4, ResourceType = typeof(Resources))]
        [System.ComponentModel.Category("Gen")]
        public int Duration
        {
            get { return _duration; }
            // Input from 1 to 999 becomes 1000, a negative becomes 0, and 0 or anything from 1000
            // up is kept. For example 500 stores 1000, -5 stores 0 and 3000 stores 3000.
            set { SetProperty(value > 0 && value < 1000 ? 1000 : value < 0 ? 0 : value, ref _duration, nameof(Duration)); }
        }
        #endregion

        #region Constructors

        public LiveTileBoxInfo()
        {
            Background = "AliceBlue";
            Width = 400;
            Height = 400;
            Margin = new ThicknessInfo(10, 10);
            Duration = 3000; // ms
            // Tiles starts empty, so a new box fails Validate until at least one tile is added.
            Tiles = new LiveTileInfoCollection();
            Padding = new PaddingInfo();
        }

        #endregion

        protected override object CloneOverride()
        {
            return new LiveTileBoxInfo();
        }

        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<LiveTileBoxInfo>(c =>
            {
                c.Duration = Duration;
                // The collection is cloned rather than assigned; LiveTileInfoCollection overrides
                // CloneOverride to add a clone of each tile, so the copy does not share
                // LiveTileInfo objects with the original.
                c.Tiles = Tiles.Clone() as LiveTileInfoCollection;
            }));
        }

        public override void Validate(ValidationResultCollection messages)
        {
            base.Validate(messages);

            if (Duration < 0)
            {
                messages.AddError(ResourcesHelper.GetValue("LiveTileBoxInfo_LiveTileBoxDurationMustNotBeANegativeValue_"));
            }

            // 0 passes both this check and the negative check, so a zero Duration raises no error
            // here, while 999 does.
            if (Duration > 0 && Duration < 1000)
            {
                messages.AddError(ResourcesHelper.GetValue("LiveTileBoxInfo_LiveTileBoxDurationMustBeAtLeast1000Milliseconds_"));
            }

            // Very large intervals only warn: 120000 adds a warning, and 100000 does not.
            if (Duration > 100000)
            {
                messages.AddWarning(ResourcesHelper.GetValue("LiveTileBoxInfo_LiveTileBoxDurationIsVeryHigh_"));
            }

            // An empty collection is an error and the per-tile checks are skipped; otherwise every
            // tile is validated through Tiles.Validate.
            if (Tiles.Count == 0)
            {
                messages.AddError(ResourcesHelper.GetValue("LiveTileBoxInfo_AtLeastOneTileMustBeDefinedInALiveTileBox_"));
            }
            else
            {
                Tiles.Validate(messages);
            }
        }

        public override IList GetPropertiesForGrid(bool isDragging = false)
        {
            // The base list comes first, then this control's own properties, then those shared
            // with other root-based controls.
            IList properties = base.GetPropertiesForGrid(isDragging);

            // our own
            properties.Add("Background");
            properties.Add("Duration");
            properties.Add("Tiles");

            // from rootInfo
            properties.Add("Title");
            properties.Add("Subtitle");
            properties.Add("ShadowDepth");
            properties.Add("Background");
            properties.Add("Padding");
            properties.Add("TileChangedEvent");

            return properties;
        }

        public override bool IsDataElementUsed(DataElementInfo element)
        {
            // Passes both the box and its tiles to BindingHelper, so a data element used on either
            // level counts.
            return BindingHelper.ContainsElementName(element, this, Tiles);
        }

        public override bool IsResourceElementUsed(ResourceInfo resource)
        {
            // The scope publishes this box under LiveTileBoxControl while BindingHelper runs.
            // LiveTileInfo.IsResourceElementUsed reads that entry to find its owning control, and
            // the entry is only present inside this using block.
            using (ObjectContext.BeginScope(true))
            {
                ObjectContext.Set(ObjectContextID.LiveTileBoxControl, this);

                return BindingHelper.ContainsResource(resource, this, Tiles);
            }
        }

        public override IList<string> GetDataElementReferences()
        {
            // Only the tiles are passed here, unlike IsDataElementUsed, which also passes the box
            // itself.
            return BindingHelper.GetDataElementReferences(Tiles);
        }

        public override void UpdateDataElementReferences(string oldName, string newName)
        {
            BindingHelper.UpdateElementName(oldName, newName, Tiles);
        }

        public override bool IsStyleElementUsed(StyleInfo style)
        {
            // Tiles are checked first, and the method returns on the first tile that uses the
            // style. The box's own style and its conditional formatting are checked only when no
            // tile matches.
            foreach (var t in Tiles)
            {
                if (t.IsStyleElementUsed(style))
                    return true;
            }
            return base.IsStyleElementUsed(style) ||
                   BindingHelper.ContainsStyleInConditionalFormatting(style, ConditionalFormatting);
        }

        public override void UpdateStyleReferences(string oldName, string newName)
        {
            // Renames on the box itself first, then on each tile, so both levels refer to the new
            // name.
            base.UpdateStyleReferences(oldName, newName);

            foreach (var tileInfo in Tiles)
            {
                tileInfo.UpdateStyleReferences(oldName, newName);
            }
        }
        
        public override void ToXaml(XmlTextWriter writer)
        {
            // Everything written from here up to the Grid start element must be an attribute.
            // XmlTextWriter accepts no attributes once child content has begun, so the Duration,
            // binder and conditional formatting attributes cannot move below the tile loop.
            writer.WriteStartElement("controls:ObdenixLiveTileBox");
            writer.WriteAttributeString("controls:ObdenixXaml.NameSearch", "All");
            base.ToXaml(writer);

            (writer).WriteAttributeString("Duration", Duration.ToString());

            var binder = new ScriptBinder();
            ToXaml(writer, binder);

            WriteConditionalFormattingAttribute(writer);

            writer.WriteStartElement("Grid"); //PowerBI workaround - wrap an empty Grid control around ObdenixLiveTileGrid since ModelLibrary will replace ':' with '_' in a UIElement name otherwise, and thus messing with the actual control link.

            // Each tile's ToXaml runs while the package and the TemplateDesignerCreate flag are
            // set in ObjectContext. The scope ends before the closing elements are written.
            using (ObjectContext.BeginScope(false))
            {
                ObjectContext.Set(ObdenixProject.Package);
                ObjectContext.Set(ObjectContextID.TemplateDesignerCreate, true);

                foreach (var tile in Tiles)
                {
                    tile.ToXaml(writer);
                }
            }

            writer.WriteEndElement(); //PowerBI workaround - wrap an empty Grid control around ObdenixLiveTileGrid since ModelLibrary will replace ':' with '_' in a UIElement name otherwise, and thus messing with the actual control link.
            writer.WriteEndElement(); //controls:ObdenixLiveTileBox
        }
    }
}
