/*
 * Holds the designer-side settings of a drawing area control and turns them into XAML. Each option
 * is a property whose setter goes through SetProperty on a private field, so grid edits land in
 * the fields that cloning and XAML output read. The constructor fills in size, spacing and
 * background and switches the four Show flags on. Cloning runs in two steps: CloneOverride makes a
 * fresh instance, then CloneProperties copies this type's values onto it before passing it to the
 * base. ToXaml writes one controls:ObdenixDrawingArea element whose attributes mirror these
 * properties.
 */
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Xml;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Scripting.Mocks;
using Obdenix.Localization;
using Obdenix.Designer.DataModels;
using System.Text.Json;

namespace Obdenix.Designer.DataModels
{
    [LocalizedDisplayName("_General_DrawingArea")]
    [DisplayIcon("pb_control_drawing_area")]
    [AssociatedMock(typeof(DrawingAreaMock))]
    [AssociatedVisual(typeof(DrawingAreaItem))]
    [AssociatedDialog(typeof(SelectResourceDialog))]
    [PbControlEditorAttribute(typeof(DrawingAreaInfoEditor), typeof(MultipleDrawingAreaInfoEditor))]
    class DrawingAreaInfo : ControlInfo
    {
        /// <summary>
        /// The four Show flags start false here and are switched on by the constructor; _saveOnBox
        /// stays false.
        /// </summary>
        private bool _showColors;
        private bool _showThickness;
        private bool _showActivate;
        private bool _showClear;
        private bool _saveOnBox;
        

        [Display(Name = "DrawingArea_ShowColors", GroupName = "_General_Appearance", Order = 22, ResourceType = typeof(Resources))]
        [Category("App")]
        [ConditionalFormattingProperty]
        [CopyableStyle]
        public bool ShowColors
        {
            get { return _showColors; }
            set { SetProperty(value, ref _showColors); }
        }

        

        [Display(Name = "DrawingArea_ShowThickness", GroupName = "_General_Appearance", Order = 23, ResourceType = typeof(Resources))]
        [Category("App")]
        [ConditionalFormattingProperty]
        [CopyableStyle]
        public bool ShowThickness
        {
            get { return _showThickness; }
            set { SetProperty(value, ref _showThickness); }
        }

        [Display(Name = "DrawingArea_ShowActiviate", GroupName = "_General_Appearance", Order = 24, ResourceType = typeof(Resources))]
        [Category("App")]
        [ConditionalFormattingProperty]
        [CopyableStyle]
        public bool ShowActivate
        {
            get { return _showActivate; }
            set { SetProperty(value, ref _showActivate); }
        }

        /// <summary>
        /// Starts true from its initializer rather than from the constructor, and shares display
        /// Order 24 with ShowActivate.
        /// </summary>
        private bool _isActive = true;

        [Display(Name = "_General_Active", GroupName = "_General_Appearance", Order = 24, ResourceType = typeof(Resources))]
        [Category("App")]
        [ConditionalFormattingProperty]
        [CopyableStyle]
        public bool IsActive
        {
            get { return _isActive; }
            set { SetProperty(value, ref _isActive); }
        }

        [Display(Name = "DrawingArea_ShowClear", GroupName = "_General_Appearance", Order = 25, ResourceType = typeof(Resources))]
        [Category("App")]
        [ConditionalFormattingProperty]
        [CopyableStyle]
        public bool ShowClear
        {
            get { return _showClear; }
            set { SetProperty(value, ref _showClear); }
        }

        [Display(Name = "DrawingArea_SaveOnDevice", GroupName = "_General_Appearance", Order = 26, ResourceType = typeof(Resources))]
        [Category("App")]
        [ConditionalFormattingProperty]
        [CopyableStyle]
        public bool SaveOnBox 
        { 
            get { return _saveOnBox; }
            set {SetProperty(value, ref _saveOnBox); } 
                
        }

        /// <summary>
        /// Default colour string, written unchanged into the Color attribute by ToXaml.
        /// </summary>
        private string _color = "#201F1F";

        [Display(Name = "DrawingArea_SaveOnDevice", GroupName = "_General_Appearance", Order = 26, ResourceType = typeof(Resources))]
        [Category("App")]
        [ConditionalFormattingProperty]
        [CopyableStyle]
        public string Color
        {
            get { return _color; }
            set { SetProperty(value, ref _color); }
        }

        /// <summary>
        /// Default thickness of 2; ToXaml writes it through int.ToString.
        /// </summary>
        private int _thickness = 2;

        [Display(Name = "DrawingArea_SaveOnDevice", GroupName = "_General_Appearance", Order = 26, ResourceType = typeof(Resources))]
        [Category("App")]
        [ConditionalFormattingProperty]
        [CopyableStyle]
        public int Thickness
        {
            get { return _thickness; }
            set { SetProperty(value, ref _thickness); }
        }



        /// <summary>
        /// Defaults for a newly placed drawing area: a 500 by 400 size, a 10,10 margin, a default
        /// padding, a background string and the four Show flags on; IsActive, SaveOnBox, Color and
        /// Thickness keep their field initializers.
        /// </summary>
        public DrawingAreaInfo()
        {
            Width = 500;
            Height = 400;
            
            Margin = new ThicknessInfo(10, 10);
            Padding = new PaddingInfo();
            Background = "#FFFFFFFF";
            ShowColors = true;
            ShowThickness = true;
            ShowActivate = true;
            ShowClear = true;
        }

        public override void Validate(ValidationResultCollection messages)
        {
            // Adds no checks of its own; every message comes from the base validation.
            base.Validate(messages);
        }

        protected override object CloneOverride()
        {
            
            // Only a blank instance with constructor defaults; CloneProperties then overwrites
            // them with this object's values.
            return new DrawingAreaInfo();
        }

        protected override object CloneProperties(object clone)
        {
            
            // The lambda copies the eight drawing-area values onto the clone, and the result then
            // goes to base.CloneProperties for the inherited ones, so a property added to this
            // type must be added to this list or clones get its default instead.
            return base.CloneProperties(clone.As<DrawingAreaInfo>(c =>
                                                     {
                                                         c.IsActive = IsActive;
                                                         c.ShowActivate = ShowActivate;
                                                         c.ShowClear = ShowClear;
                                                         c.ShowColors = ShowColors;
                                                         c.ShowThickness = ShowThickness;
                                                         c.SaveOnBox = SaveOnBox;
                                                         c.Color = Color;
                                                         c.Thickness= Thickness;
                                                     }));
        }

        public override IList GetPropertiesForGrid(bool isDragging = false)
        {
            // Starts from the base list and appends five more property names, so this control's
            // grid set is the base set plus these.
            IList dict = base.GetPropertiesForGrid(isDragging);
            dict.Add("Title");
            dict.Add("Subtitle");
            dict.Add("ShadowDepth");
            dict.Add("Background");
            dict.Add("Padding");
            return dict;
        }


        public override void ToXaml(XmlTextWriter writer)
        {
            // XmlTextWriter accepts attributes only before an element's content, so this type's
            // attributes are written right after the start tag and before base.ToXaml adds its
            // part.
            writer.WriteStartElement("controls:ObdenixDrawingArea");

            // bool.ToString gives True or False, which is what lands in these attributes.
            writer.WriteAttributeString("ShowColors", ShowColors.ToString());
            writer.WriteAttributeString("ShowThickness", ShowThickness.ToString());
            writer.WriteAttributeString("ShowClear", ShowClear.ToString());
            writer.WriteAttributeString("ShowActivate", ShowActivate.ToString());
            writer.WriteAttributeString("IsActive", IsActive.ToString());
            writer.WriteAttributeString("SaveOnBox", SaveOnBox.ToString());
            writer.WriteAttributeString("Color", Color);
            writer.WriteAttributeString("Thickness", Thickness.ToString());
            

            // Runs after the attributes above, so the inherited output follows them inside the
            // same element.
            base.ToXaml(writer);

            // Closes the element opened above through the base helper.
            WriteEndElement(writer);
        }



    }
    
}
