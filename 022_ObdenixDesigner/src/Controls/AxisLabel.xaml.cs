/*
 * Code-behind for the axis label editor. After its template is applied, it shows the label-width
 * panel only when the bound data is numerical axis info. It also passes label format strings on to
 * its embedded format editor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using Obdenix.Designer.DataModels;
using Clipboard = System.Windows.Clipboard;
using DragDropEffects = System.Windows.DragDropEffects;
using DragEventArgs = System.Windows.DragEventArgs;
using IDataObject = System.Windows.IDataObject;

namespace Obdenix.Designer.Controls
{
    public partial class AxisLabel
    {
        public AxisLabel()
        {
            InitializeComponent();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            
            var dataContext = DataContext;
            // Any other DataContext, null included, collapses the panel, so the panel takes no
            // layout space.
            if (dataContext is SfChartNumericalAxisInfo)
            {
                LabelWidthPanel.Visibility = Visibility.Visible;
            }
            else
            {
                LabelWidthPanel.Visibility = Visibility.Collapsed;
            }
        }


        /// <summary>
        /// Callers such as the axis info editors use this after changing a LabelFormat in code, so
        /// the format editor shows the new value.
        /// </summary>
        public void UpdateLabelFormat(string format)
        {
            LabelFormatEditor.UpdateFormat(format);
        }
    }
}
