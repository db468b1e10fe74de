/*
 * Loads list items from an OData query URL through the element's UrlResource. An optional filter
 * expression is prepared once during setup and evaluated on every reload, then appended to the URL
 * as a $filter parameter, so FilterString must be set before setup runs. Each reload reads the
 * whole response as text, logs any error message found in it, and replaces Items with rows parsed
 * against Columns. LoadDataFromXml fills FilterString and ODataQueryUrl from child elements.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Obdenix.Common.Logging;

namespace Obdenix.Runtime
{
    public class ODataListElement : ResourceBasedReloadableListElement
    {
        public string ODataQueryUrl { get; set; }

        public PreparedText PreparedFilterString { get; set; }

        public string FilterString { get; set; }

        protected override async Task SetupOverrideAsync()
        {
            // Preparing here leaves each reload only the evaluation step; without a FilterString,
            // PreparedFilterString stays unset and reloads use the plain URL.
            if (!FilterString.IsNullOrEmpty())
            {
                PreparedFilterString = await ScriptHelper.PrepareEvalTextAsync(FilterString, true);
            }

            await base.SetupOverrideAsync();
        }

        protected override async Task<bool> ReloadOverrideAsync(Guid? flowId = null)
        {
            Stream str = null;
            string content = string.Empty;

            try
            {
                var urlResourceInfo = DataResource as UrlResource;

                if (!FilterString.IsNullOrEmpty())
                {
                    var dynamicFilterString = await ScriptHelper.EvalPreparedTextAsync(PreparedFilterString).ConfigureAwait(true);
                    // The filter is joined with '&', so the query URL must already carry a query
                    // string; e.g. 'Items?$top=10' with filter 'Id gt 5' gives
                    // 'Items?$top=10&$filter=Id gt 5'.
                    str = await urlResourceInfo.GetODataContentAsync(ODataQueryUrl + "&$filter=" + dynamicFilterString).ConfigureAwait(false);
                }
                else
                {
                    str = await urlResourceInfo.GetODataContentAsync(ODataQueryUrl).ConfigureAwait(false);
                }

                if (str == null)
                {
                    Log.Error("No data returned from OData : " + ODataQueryUrl);
                    return false;
                }

                // An empty response never reaches the reader: the stream is swapped for generated
                // text with a Response,Timestamp header and an OK row, and content stays empty for
                // the parsing below.
                if (str.Length == 0 && DataResource is UrlResource)
                {
                    str.Dispose();
                    var date = DateTime.Now;
                    str = new MemoryStream(Encoding.UTF8.GetBytes($"Response,Timestamp\r\nOK," + date.ToString("dd.MM.yyyy HH:mm:ss.fff", CultureInfo.InvariantCulture)));
                }
                else
                {
                    using (var reader = new StreamReader(str))
                    {
                        content = reader.ReadToEnd();
                    }
                }

                // Error text in the payload is only logged; parsing still runs and Items is still
                // replaced.
                var executionErrorText = ODataDataHelper.GetErrorMessage(content);

                if (!executionErrorText.IsNullOrEmpty())
                {
                    Log.Error(executionErrorText);
                }

                Items = ODataDataHelper.GetData(content, Columns);
            }
            catch (Exception exception)
            {
                Log.Error(exception);
                return false;
            }
            finally
            {
                // Covers every exit path, including exceptions thrown before the reader takes over
                // the stream.
                str?.Dispose();
            }

            // A null stream or an exception returns false.
            return true;
        }

        public static ODataListElement FromXml(XElement element)
        {
            return FromXml<ODataListElement>(new ODataListElement(), element, "ODataList");
        }

        public override void LoadDataFromXml(XElement element)
        {
            base.LoadDataFromXml(element);

            foreach (XElement dataElement in element.Elements())
            {
                if (dataElement.Name.LocalName.Equals("FilterString", StringComparison.Ordinal))
                {
                    // A missing child element leaves the property unchanged; one with empty text
                    // sets it to empty.
                    FilterString = dataElement?.Value ?? string.Empty;
                }

                if (dataElement.Name.LocalName.Equals("ODataQueryUrl", StringComparison.Ordinal))
                {
                    ODataQueryUrl = dataElement?.Value ?? string.Empty;
                }
            }
        }
    }
}
