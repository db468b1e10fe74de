/*
 * Event data carrying a model about to change; Get<T> returns it as that InfoObject type, or null
 * when it is not one.
 */
using System;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls
{
    class ModelChangingEventArgs : EventArgs
    {
        public object Model { get; }

        public ModelChangingEventArgs(object model) {
            Model = model;
        }

        public T? Get<T>() where T : InfoObject  {
            return Model as T;
        }

    }
}
