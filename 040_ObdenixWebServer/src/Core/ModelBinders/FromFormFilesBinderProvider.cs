/*
 * Hands out FromFormFilesModelBinder only for byte[] targets whose binding source id is
 * FromFormFiles; returning null lets MVC try the next provider.
 */
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Obdenix.WebServer.Core.ModelBinders;

public class FromFormFilesBinderProvider : IModelBinderProvider
{
    /// <inheritdoc />
    public IModelBinder GetBinder(ModelBinderProviderContext context)
    {
        if (context.Metadata.ModelType == typeof(byte[]) && context.Metadata.BindingSource.Id == "FromFormFiles")
            return new FromFormFilesModelBinder();

        return null;
    }
}
