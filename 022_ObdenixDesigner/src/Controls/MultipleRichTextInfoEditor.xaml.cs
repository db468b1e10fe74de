/*
 * Code-behind for the rich-text editor panel used when several controls are selected. The class
 * declares only a constructor, which loads the XAML layout. Any other behaviour comes from
 * MultipleControlEditorBase or the markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Obdenix.Common;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using System.Windows.Markup;
using Obdenix.Controls;
using Microsoft.Win32;
using System.Xml.Serialization;
using System.Windows.Media.TextFormatting;
using Syncfusion.Windows.Controls.RichTextBoxAdv;


namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Interaction logic for MultipleRichTextInfoEditor.xaml
    /// </summary>
    public partial class MultipleRichTextInfoEditor : MultipleControlEditorBase
    {

        public MultipleRichTextInfoEditor()
        {
            // InitializeComponent builds the element tree described by the markup.
            InitializeComponent();

        }


    }
}
