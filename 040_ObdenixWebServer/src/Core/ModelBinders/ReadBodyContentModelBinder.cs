/*
 * Reads the whole request body as text and binds it either as the raw string or, in form mode, as
 * a key/value dictionary parsed from the urlencoded body.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Obdenix.WebServer.Core.ModelBinders;

public class ReadBodyContentModelBinder: IModelBinder
{
    #region Constructors

    public ReadBodyContentModelBinder(bool parseFormUrlEncodedContent = false)
    {
        ParseFormUrlEncodedContent = parseFormUrlEncodedContent;
    }

    #endregion

    #region Properties

    public bool ParseFormUrlEncodedContent { get; }

    #endregion

    #region IModelBinder

    /// <summary>
    /// Binding always succeeds; an empty body gives an empty string or an empty dictionary.
    /// </summary>
    public async Task BindModelAsync(ModelBindingContext bindingContext)
    {
        // Disposing the reader also disposes the request body stream, so nothing later in the
        // request can read the body again.
        using var reader = new StreamReader(bindingContext.HttpContext.Request.Body);
        var content = await reader.ReadToEndAsync().ConfigureAwait(false);
        if (ParseFormUrlEncodedContent)
        {
            // Example: "a=1&b=x%20y&c" gives {a:"1", b:"x y", c:""}. A repeated key such as
            // "a=1&a=2" keeps its last value.
            var dictionaryValue = Regex.Matches(content, @"([^?=&]+)(=([^&]*))?").Cast<Match>()
                .GroupBy(x => x.Groups[1].Value)
                .ToDictionary(g => g.Key, g => HttpUtility.UrlDecode(g.Last().Groups[3].Value));
            // Only values are URL-decoded: "x%20y=1" keeps the key "x%20y". A leading "?" is
            // skipped because the key pattern excludes it.
            bindingContext.Result = ModelBindingResult.Success(dictionaryValue);
        }
        else
            bindingContext.Result = ModelBindingResult.Success(content);
    }

    #endregion
}
