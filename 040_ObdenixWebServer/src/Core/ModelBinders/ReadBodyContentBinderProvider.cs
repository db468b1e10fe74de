/*
 * Chooses ReadBodyContentModelBinder when a parameter's first attribute is
 * ReadBodyContentAttribute, its type fits the parse mode and its binding source id is Body.
 * Otherwise it returns null so that other providers are tried.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.ModelBinding.Metadata;

namespace Obdenix.WebServer.Core.ModelBinders;

public class ReadBodyContentBinderProvider : IModelBinderProvider
{
    #region Methods

    /// <inheritdoc />
    public IModelBinder GetBinder(ModelBinderProviderContext context)
    {
        // Only the first parameter attribute is inspected, so ReadBodyContentAttribute must be
        // listed first on the parameter.
        var attributes = (context.Metadata as DefaultModelMetadata)?.Attributes.ParameterAttributes;
        if (attributes?.Count > 0) 
         if(attributes[0] is ReadBodyContentAttribute attribute)
         {
             // Raw mode needs string and form mode needs Dictionary<string, string>. For example,
             // a string parameter with parsing on gets no binder here.
             if ((!attribute.ParseFormUrlEncodedContent && context.Metadata.ModelType == typeof(string)) ||
                 (attribute.ParseFormUrlEncodedContent && context.Metadata.ModelType == typeof(Dictionary<string, string>)) )
             {
                 if (context.Metadata.BindingSource.Id == "Body")
                     return new ReadBodyContentModelBinder(attribute.ParseFormUrlEncodedContent);
             }
         }

        return null;
    }

    #endregion
}
