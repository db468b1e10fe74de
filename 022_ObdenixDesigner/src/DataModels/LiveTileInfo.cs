/*
 * Models one tile inside a live tile box: a root element with a title, a transition effect, a
 * background colour or image, and its own child controls. ToXaml exports the tile as a
 * ObdenixLiveTileGrid element holding its attributes, background settings and children in that
 * order. The resource check relies on the owning box having been placed in ObjectContext under
 * LiveTileBoxControl, which LiveTileBoxInfo.IsResourceElementUsed does before it runs.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Xml;

using Obdenix.Designer.Controls;
using System.Globalization;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Scripting;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// A single tile inside a LiveTileBoxInfo. It is exported as a ObdenixLiveTileGrid along with
    /// its child controls.
    /// </summary>
    [DisplayName("Live Tile")]
    [PbControlEditor(typeof(LiveTileInfoEditor), typeof(MultipleLiveTileInfoEditor))]
    class LiveTileInfo : RootInfo
    {
        #region Wrapped Properties

        private string _title;
        private LiveTileInfoTransitionEffects _transitionEffect;

        [PropertyOrder(1)]
        public string Title
        {
            get { return _title; }
            set { SetProperty(value, ref _title, nameof(Title)); }
        }

        [PropertyOrder(3)]
        [DisplayName("Transition Effect")]
        [ItemsSource(typeof(LiveTileInfoTransitionEffectItemsSource))]
        public LiveTileInfoTransitionEffects TransitionEffect
        {
            get { return _transitionEffect; }
            set { SetProperty(value, ref _transitionEffect, nameof(TransitionEffect)); }
        }
        #endregion

        #region Constructors

        public LiveTileInfo()
        {
            Background = "White";
            Title = "Tile";
            TransitionEffect = LiveTileInfoTransitionEffects.Fade;
            // Called after all defaults are assigned, so those assignments happen before the
            // object is marked unchanged.
            SetUnchanged();
        }

        #endregion

        protected override object CloneOverride()
        {
            return new LiveTileInfo();
        }

        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<LiveTileInfo>(c =>
            {
                c.Title = Title;
                c.TransitionEffect = TransitionEffect;
            }));
        }

        public override void Validate(ValidationResultCollection messages)
        {
            ObjectContext.Set(this);

            // This warning is added for every tile on every validation, whatever its settings.
            messages.AddWarning(ResourcesHelper.GetValue("LiveTileInfo_LiveTilesNotSupportedAnymore"));

            // Opacity must lie in the closed range 0 to 1. 0 and 1 pass, while 1.2 or -0.1 add an
            // error. Base validation runs only after these tile checks.
            if (BackgroundImageOpacity < 0 || BackgroundImageOpacity > 1)
            {
                messages.AddError(ResourcesHelper.GetValue("LiveTileInfo_TileBackgroundImageOpacityMustBeBetween0And1_"));
            }

            base.Validate(messages);
        }

        public override System.Collections.IList GetPropertiesForGrid(bool isDragging = false)
        {
            // A new list rather than the base list, so the grid shows only these six tile
            // properties.
            return new List<string>()
            {
                nameof(Title),
                nameof(TransitionEffect),
                nameof(Background),
                nameof(BackgroundImageResource),
                nameof(BackgroundImageOpacity),
                nameof(BackgroundImageStretch),
            };
        }

        public bool IsResourceElementUsed(ResourceInfo resource)
        {
            // Reads the box that LiveTileBoxInfo.IsResourceElementUsed publishes under
            // LiveTileBoxControl, and passes it along with the background image resource.
            var control = ObjectContext.Get<ControlInfo>(ObjectContextID.LiveTileBoxControl);
            var isUsed = BindingHelper.ContainsResource(BackgroundImageResource, resource, ResourceInfoTypes.Image, control, true);

            // The base check runs only when the background image does not already use the
            // resource.
            if (isUsed == false)
            {
                isUsed = base.IsResourceElementUsed(resource);
            }

            return isUsed;
        }

        public override void ToXml(XmlTextWriter writer)
        {
        }

        public virtual void ToXaml(XmlTextWriter writer)
        {
            writer.WriteStartElement("controls:ObdenixLiveTileGrid");

            var binder = new ScriptBinder();
            // A null, empty or whitespace title is exported as "Tile", the same default the
            // constructor sets.
            writer.WriteAttributeString("Title", Title.IsNullOrWhiteSpace() ? "Tile" : Title);
            writer.WriteAttributeString("TransitionEffect", TransitionEffect.ToString());

            // background
            if (BackgroundImageResource == null || BackgroundImageResource.Path.IsNullOrWhiteSpace())
            {
                // With no image resource or a blank path, the colour is written only when it is
                // not blank; otherwise no Background attribute appears.
                if (!Background.IsNullOrWhiteSpace())
                {
                    writer.WriteAttributeString("Background", Background);
                }
            }
            else
            {
                // Invariant culture keeps the decimal point fixed, so 0.5 is written as "0.5" even
                // where the current culture uses a comma.
                writer.WriteAttributeString("BackgroundImageOpacity", BackgroundImageOpacity.ToString(System.Globalization.CultureInfo.InvariantCulture));
                writer.WriteAttributeString("BackgroundImageStretch", BackgroundImageStretch.ToString());

                if (BackgroundImageResource != null)
                {
                    // A path holding a script becomes a BackgroundImageSource binding collected in
                    // the binder; a plain path is written by the resource itself.
                    if (binder.IsScriptDefined(BackgroundImageResource.Path))
                    {
                        binder.BindToProperty("BackgroundImageSource", BackgroundImageResource.Path);
                    }
                    else
                    {
                        BackgroundImageResource.ToXml(writer);
                    }
                }
            }

            // The binder's attribute comes after all other attributes and before the children,
            // since XmlTextWriter accepts no attributes once child content has started.
            writer.WriteAttributeString(binder);

            foreach (var child in Controls)
            {
                child.ToXaml(writer);
            }

            writer.WriteEndElement();
        }
    }
}
