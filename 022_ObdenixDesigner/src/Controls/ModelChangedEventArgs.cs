/*
 * Event data carrying a changed model as an object; Get<T> returns it as that InfoObject type, or
 * null when it is not one.
 */
using System;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls
{
    class ModelChangedEventArgs : EventArgs
    {
        public object Model { get; }

        public ModelChangedEventArgs(object model) {
            Model = model;
        }

        public T? Get<T>() where T : InfoObject  {
            return Model as T;
        }
    }
}
