/*
 * Gives designer button items a shared double-click behaviour. When the model has a tapped-event
 * script, the double-click opens that script in an editor dialog. The double-click is reported as
 * handled only if the dialog was shown.
 */
using Obdenix.Controls;
using Obdenix.Controls.Helpers;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TextBlock = System.Windows.Controls.TextBlock;

namespace Obdenix.Designer.Controls
{
    internal abstract class ButtonBaseItem<TBaseControl, TModel> : FontBasedDesignerControl<TBaseControl, TModel> where TBaseControl :
        FrameworkElement
        where TModel : ControlInfo
    {

        protected ButtonBaseItem(TModel model) : base(model)
        {

        }

        public override bool CustomAction()
        {
            bool result = false;

            var model = this.Model as ControlInfo;

            // The pattern match leaves the result false when the model is null or its tapped event
            // is not a script info.
            if (model?.TappedEvent is ControlEventScriptInfo evt)
            {
                var dlgDesign = new EditScriptDataDialog(evt, null, Model, true) { Owner = MainWindow.Current };

                dlgDesign.ShowDialog();

                result = true;
            }

            return result;
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            // The event is marked handled only if a dialog was opened, but the base handler still
            // runs afterwards in both cases.
            e.Handled = CustomAction();

            base.OnMouseDoubleClick(e);
        }
    }
}
