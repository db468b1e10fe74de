/*
 * Base for dialogs that edit a model object. The constructor requires a non-null model, takes the
 * current PackageInfo from ObjectContext and hooks Loaded. OK runs the subclass's UpdateModel
 * inside TryRun and closes with DialogResult true only when it returns true. Cancel always closes
 * with false.
 */
using Obdenix.Common.Exceptions;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using System.Windows;

namespace Obdenix.Designer.Views
{
    abstract class ModelDialog : ObdenixWindow
    {
        public object Model { get; }

        public object ModelCopy { get; private set; }

        public PackageInfo Package { get; }

        public bool IsCanceled { get; set; }

        protected ModelDialog(object model)
        {
            Model = model.GetOrThrowIfNull(nameof(model));
            Package = ObjectContext.Get<PackageInfo>();
            IsCanceled = false;
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
            });
            
        }

        public virtual void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                if (UpdateModel())
                {
                    DialogResult = true;
                }
            });
        }

        public virtual void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// Returns false to keep the dialog open, for example after showing a validation error.
        /// </summary>
        protected abstract bool UpdateModel();
    }
}
