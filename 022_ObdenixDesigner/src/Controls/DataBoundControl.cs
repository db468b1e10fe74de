/*
 * Gives template controls a model object. When the model is replaced, the control moves its
 * PropertyChanged subscription to the new model and raises ModelChanging and ModelChanged. Model
 * property changes reach UpdateVisualOnModelChanged only while NotifyOnModelUpdated is true. That
 * flag is cleared during template application and during full visual refreshes, so changes raised
 * then are ignored. Unloading sets the model to null, and it stays null until SetModel or
 * UpdateVisualFromModel supplies one again. The generic subclass exposes Model typed as TModel.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Obdenix.Controls;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls
{
    internal abstract class DataBoundControl<TModel> : DataBoundControl
        where TModel : InfoObject
    {
        /// <summary>
        /// The getter yields null when the stored model is not a TModel.
        /// </summary>
        public new TModel Model
        {
            get
            {
                return base.Model as TModel;
            }
            private set
            {
                base.Model = value;
            }
        }

        protected DataBoundControl(TModel model)
            : base(model)
        {
        }

        /// <summary>
        /// Accepts only a TModel and forwards it to the untyped overload, which stores the model
        /// and refreshes the visuals.
        /// </summary>
        public void UpdateVisualFromModel(TModel model)
        {
            base.UpdateVisualFromModel(model);
        }
    }

    internal abstract class DataBoundControl :
        TemplateControl
    {
        public event EventHandler<ModelChangingEventArgs> ModelChanging;
        public event EventHandler<ModelChangedEventArgs> ModelChanged;

        public object Model { get; protected set; }

        /// <summary>
        /// False while the template is applied or the visuals are fully refreshed, so property
        /// changes raised then do not trigger partial updates.
        /// </summary>
        protected bool NotifyOnModelUpdated { get; set; }

        protected DataBoundControl(object model)
        {
            this.Loaded += OnLoaded;
            this.Unloaded += OnUnloaded;
            this.SetModel(model);
        }

        public override void OnApplyTemplate()
        {
            NotifyOnModelUpdated = false;

            base.OnApplyTemplate();

            NotifyOnModelUpdated = true;
        }

        /// <summary>
        /// The order is: unsubscribe the old model, raise ModelChanging with the old model, store
        /// the new one, subscribe, and raise ModelChanged with the new model.
        /// </summary>
        protected void SetModel(object model)
        {
            var oldModel = Model as INotifyPropertyChanged;

            if (oldModel != null)
            {
                oldModel.PropertyChanged -= OnModelPropertyChanged;
            }

            this.OnModelChanging(new ModelChangingEventArgs(Model));
            Model = model;
            
            var newModel = model as INotifyPropertyChanged;

            if (newModel != null)
            {
                newModel.PropertyChanged += OnModelPropertyChanged;
            }

            this.OnModelChanged(new ModelChangedEventArgs(Model));
        }

        public void UpdateVisualFromModel(object model)
        {
            SetModel(model);
            UpdateVisualFromModelInternal();
        }

        public void UpdateVisualFromModel()
        {
            UpdateVisualFromModelInternal();
        }

        protected virtual void UpdateVisualFromModelInternal()
        {
            NotifyOnModelUpdated = false;
            UpdateVisual();
            NotifyOnModelUpdated = true;
        }

        private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (NotifyOnModelUpdated)
            {
                UpdateVisualOnModelChanged(e.PropertyName);
            }
        }

        protected virtual void UpdateVisualOnModelChanged(string propertyName)
        {
        }

        protected virtual void OnLoaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Clearing the model also detaches the PropertyChanged handler. OnLoaded does nothing by
        /// default, so a reloaded control has no model until one is set again.
        /// </summary>
        protected virtual void OnUnloaded(object sender, RoutedEventArgs e)
        {
            SetModel(null);
        }

        protected virtual void OnModelChanging(ModelChangingEventArgs e)
        {
            ModelChanging?.Invoke(this, e);
        }

        protected virtual void OnModelChanged(ModelChangedEventArgs e)
        {
            ModelChanged?.Invoke(this, e);
        }
    }
}
