/*
 * Typed layer restricting the model to ControlInfo and exposing Model as T.
 */
using Obdenix.Designer.DataModels;
using System.Windows;

namespace Obdenix.Designer.Views
{
    abstract class ModelDialog<T> : ModelDialog where T : ControlInfo
    {
        public new T Model => base.Model as T;

        protected ModelDialog(T model) : base(model)
        {
        }
    }
}
