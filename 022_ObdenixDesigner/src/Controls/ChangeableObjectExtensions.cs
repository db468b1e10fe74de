using System;
using Obdenix.Common.Core;

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// Scoped form of <see cref="IChangeableObject.SuppressChangeEvents"/>: a model is built or
    /// changed in bulk without each step raising change events, and they are on again after.
    /// </summary>
    internal static class ChangeableObjectExtensions
    {
        public static IDisposable BeginScopeToSuppressChangeEvents(this IChangeableObject value)
        {
            value.SuppressChangeEvents();
            return new DisposableAction(value.ActivateChangeEvents);
        }
    }
}
