/*
 * Marks a string or dictionary parameter for ReadBodyContentModelBinder and carries whether the
 * body is parsed as form-urlencoded. Its binding source id, Body, is what the provider checks
 * before choosing that binder.
 */
using System;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Obdenix.WebServer.Core.ModelBinders;

[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
public class ReadBodyContentAttribute : Attribute, IBindingSourceMetadata
{
    /// <inheritdoc />
    public ReadBodyContentAttribute(bool parseFormUrlEncodedContent = false)
    {
        ParseFormUrlEncodedContent = parseFormUrlEncodedContent;
    }

    #region Properties

    /// <inheritdoc />
    public bool ParseFormUrlEncodedContent { get; }

    /// <inheritdoc cref="IBindingSourceMetadata.BindingSource" />
    public BindingSource BindingSource => new BindingSource("Body", "ReadRequestBody", false, true);

    #endregion
}
