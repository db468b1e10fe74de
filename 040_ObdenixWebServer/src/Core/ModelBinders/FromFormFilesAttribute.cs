using System;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Obdenix.WebServer.Core.ModelBinders;

/// <inheritdoc />
[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
public class FromFormFilesAttribute : Attribute, IBindingSourceMetadata
{
    /// <inheritdoc />
    public BindingSource BindingSource => new("FromFormFiles", "FromFormFiles", false, true);
}
