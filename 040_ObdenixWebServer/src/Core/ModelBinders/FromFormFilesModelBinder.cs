/*
 * Binds the first uploaded form file as a byte array by copying it completely into memory.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Obdenix.WebServer.Core.ModelBinders;

public class FromFormFilesModelBinder : IModelBinder
{
    /// <inheritdoc />
    public async Task BindModelAsync(ModelBindingContext bindingContext)
    {
        // Further files are ignored. With no files, binding still succeeds, with a null model
        // rather than failing.
        var file = bindingContext.HttpContext.Request.Form.Files.Any() ? bindingContext.HttpContext.Request.Form.Files[0] : null;

        byte[] fileBytes = null;

        if (file != null)
        {
            await using var ms = new MemoryStream();
            await file.CopyToAsync(ms);
            fileBytes = ms.ToArray();
        }

        bindingContext.Result = ModelBindingResult.Success(fileBytes);
    }
}
