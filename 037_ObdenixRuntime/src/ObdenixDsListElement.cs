/*
 * Loads rows from a device's HTTP API and posts instruction sets back to it, with its settings
 * read from XML. LoadDataFromXml fills the connection settings and data source names, and Validate
 * checks the required ones. ReloadOverrideAsync sends a Basic-authenticated GET, turns the JSON
 * reply into a table and maps each row onto the configured columns as typed elements. On first use
 * of either network method, SetUseIp probes the IP address once and caches in UseIp whether that
 * device reports the configured BoxId. That cached flag then picks the IP address or the device
 * name as host.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.Common;
using Obdenix.Common.Logging;
using Obdenix.Common.Network.Http;

namespace Obdenix.Runtime;

public class ObdenixDsListElement : ReloadableListElement
{
    private string UserName { get; set; }
    private string Password { get; set; }
    private string BoxId { get; set; }
    private string DeviceName { get; set; }
    private string IpAddress { get; set; }
    /// <summary>
    /// Null means the IP probe has not run yet; once set, nothing here resets it, so the probe
    /// result is reused for the life of the instance.
    /// </summary>
    private bool? UseIp { get; set; }
    /// <summary>
    /// Null or false selects http on port 40404; true selects https on port 40405.
    /// </summary>
    private bool? UnsecureChannelDenied { get; set; }
    internal ObdenixDataSourceType DataSourceType { get; private set; }
    internal ObdenixApiDataSourceCollection DataSources { get; private set; }

    protected override async Task<bool> ReloadOverrideAsync(Guid? flowId = null)
    {
        // Probes only on the first reload, and later reloads reuse the cached host choice.
        if (UseIp == null)
        {
            await SetUseIp();
        }

        // Two sources named "a" and "b" give the query "name=a,b".
        var dataSourcesNames = string.Join(",", DataSources.Select(ds => ds.Name));
        using var request = new HttpRequestMessage(HttpMethod.Get, GetEndpoint()+"/api/data?name=" + dataSourcesNames);
        // The credentials are sent as Base64 of the ASCII text "UserName:Password".
        request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.ASCII.GetBytes(UserName + ":" + Password)));

        using var response = await HttpClientSingleton.Instance.SendAsync(request).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            Exception exception;
            // A 401 reply throws a plain Exception whose message is only the device name. Any
            // other failing status throws a MessageException carrying the status name.
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                exception = new Exception(DeviceName);
            }
            else
            {
                exception = new MessageException(response.StatusCode.ToString());
            }
            throw exception;
        }

        string responseText = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

        var obdenixDataReadResponse = JsonConvert.DeserializeObject<ObdenixApiDataReadResponse>(responseText);

        var dataTable = obdenixDataReadResponse.ToDataTable(MaxItems, DataSourceType);

        var dataCollection = new ObjectElementCollection();

        foreach (System.Data.DataRow row in dataTable.Rows)
        {
            try
            {
                var objectElement = new ObjectElement();
                foreach (var column in Columns)
                {
                    bool isColumnPresent = false;
                    // Presence is tested by comparing each table caption with the column Name,
                    // ignoring case.
                    foreach (System.Data.DataColumn dataColumn in dataTable.Columns)
                    {
                        if (dataColumn.Caption.Equals(column.Name,StringComparison.InvariantCultureIgnoreCase))
                        {
                         isColumnPresent = true;   
                        }
                    }

                    // A column missing from the reply still gets an element, so every kept row has
                    // one entry per configured column.
                    if (isColumnPresent == true)
                    {
                        // set fetched data for columns
                        objectElement.Add(CreateObdenixDsProperty(column, row[column.ElementName]));                        
                    }
                    else
                    {
                        // set empty data for not fetched columns
                        objectElement.Add(CreateObdenixDsProperty(column, column.DataType == ListElementColumnDataType.String ? string.Empty : null));
                    }
                }
                dataCollection.Add(objectElement);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }
        // Items is replaced only after all rows are processed. An HTTP or deserialization failure
        // earlier leaves the previous Items in place.
        Items = dataCollection;
        return true;
    }

    protected override void Validate()
    {
        // Checks run in order and the first failure throws. Password and BoxId are not checked, so
        // either may be empty.
        if (DataSources == null || DataSources.Count == 0)
        {
            throw new ArgumentException("Obdenix data source: Name of the data source is null or empty.");
        }

        if (string.IsNullOrWhiteSpace(DeviceName))
        {
            throw new ArgumentException("Obdenix data source: Name of the device is null or empty.");
        }

        if (string.IsNullOrWhiteSpace(IpAddress))
        {
            throw new ArgumentException("Obdenix data source: IpAddress is null or empty.");
        }

        if (string.IsNullOrWhiteSpace(UserName))
        {
            throw new ArgumentException("Obdenix data source: Username is null or empty.");
        }
    }

    public static ObdenixDsListElement FromXml(XElement element)
    {
        return FromXml<ObdenixDsListElement>(new ObdenixDsListElement(), element, "ObdenixDsList");
    }

    private string GetEndpoint()
    {
        string protocol = (UnsecureChannelDenied != null && (bool)UnsecureChannelDenied == true) ? "https" : "http";
        string port = (UnsecureChannelDenied != null && (bool)UnsecureChannelDenied == true) ? "40405" : "40404";
        // If UseIp is null or false, DeviceName is used as the host.
        var host = UseIp==true?IpAddress:DeviceName;
        return protocol + "://" + host + ":" + port;
    }

    private async Task SetUseIp()
    {
        try
        {
            string protocol = (UnsecureChannelDenied != null && (bool)UnsecureChannelDenied == true) ? "https":"http";
            string port = (UnsecureChannelDenied != null && (bool)UnsecureChannelDenied == true) ? "40405" : "40404";
            // The probe always targets IpAddress, whatever UseIp currently holds.
            var url = protocol+"://"+IpAddress+":"+port+"/api/deviceinfo";
            var authBase64 = Convert.ToBase64String(Encoding.ASCII.GetBytes(($"{UserName}:{Password}")));
            var getRequest = new HttpRequestMessage(HttpMethod.Get, new Uri(url));
            getRequest.Headers.Authorization = new AuthenticationHeaderValue("Basic", authBase64);

            using var client = new HttpClient();
            using var response = await client.SendAsync(getRequest).ConfigureAwait(false);
            // The status code is not checked. A reply that is not a JSON object yields null and
            // falls through to false.
            JObject obj = JsonConvert.DeserializeObject(await response.Content.ReadAsStringAsync()) as JObject;
            if (obj != null)
            {
                // UseIp becomes true only when BoxId matches case-insensitively. A null BoxId or a
                // missing "BoxId" key throws, and the catch turns that into false.
                UseIp = BoxId.Equals(obj["BoxId"].ToString(), StringComparison.InvariantCultureIgnoreCase);
                return;
            }
        }
        catch {}
        // This line is reached when the reply is not an object or when anything in the probe
        // threw.
        UseIp = false;
    }

    public override void LoadDataFromXml(XElement element)
    {
        // The base class reads its own fields first. The loop then matches child elements by exact
        // local name, ignores unknown names, and lets a repeated element overwrite an earlier one.
        base.LoadDataFromXml(element);

        foreach (var item in element.Elements())
        {
            if (item.Name.LocalName.Equals("DeviceName", StringComparison.Ordinal))
            {
                DeviceName = item.Value;
                continue;
            }

            if (item.Name.LocalName.Equals("IpAddress", StringComparison.Ordinal))
            {
                IpAddress = item.Value;
                continue;
            }

            if (item.Name.LocalName.Equals("DataSources", StringComparison.Ordinal))
            {

                // Each DataSources element replaces the whole collection, and only its
                // DataSourceName children are added.
                DataSources = new ObdenixApiDataSourceCollection();
                foreach (var elem in item.Elements())
                {
                    if (elem.Name.LocalName.Equals("DataSourceName", StringComparison.Ordinal))
                    {
                        ObdenixApiDataSource obdenixDataSource = new ObdenixApiDataSource
                        {
                             Name = elem.Value
                        };
                        DataSources.Add(obdenixDataSource);
                    }
                }
                continue;
            }


            if (item.Name.LocalName.Equals("UserName", StringComparison.Ordinal))
            {
                // UserName and Password are stored encrypted in the XML and are decrypted with
                // CryptoBase as they are loaded.
                UserName = CryptoBase.DecryptText(item.Value);
                continue;
            }

            if (item.Name.LocalName.Equals("Password", StringComparison.Ordinal))
            {
                Password = CryptoBase.DecryptText(item.Value);
                continue;
            }

            if (item.Name.LocalName.Equals("BoxId", StringComparison.Ordinal))
            {
                BoxId = item.Value;
                continue;
            }

            if (item.Name.LocalName.Equals("UnsecureChannelDenied", StringComparison.Ordinal))
            {
                // Any text other than "true", ignoring case, gives false rather than leaving the
                // value null.
                UnsecureChannelDenied = item.Value.Equals("true", StringComparison.InvariantCultureIgnoreCase);
                continue;
            }

            if (item.Name.LocalName.Equals("DataSourceType", StringComparison.Ordinal))
            {
                // Only "0" and "1" are accepted. Any other value throws and stops loading the
                // remaining elements.
                DataSourceType = item.Value switch
                {
                    "0" => ObdenixDataSourceType.Variable,
                    "1" => ObdenixDataSourceType.List,
                    _ => throw new ArgumentException("Unknown data source type.")
                };
                continue;
            }
        }
    }

    internal async Task<bool> SendInstructionSetAsync(ObdenixDataInstructionSet instructionSet)
    {
        if (UseIp == null)
        {
            await SetUseIp();
        }
        // When UseIp is false, the URL is fixed to https on port 40405 at DeviceName, ignoring
        // UnsecureChannelDenied. Only the IP path goes through GetEndpoint.
        string url = UseIp == true ? GetEndpoint()+"/api/data" : "https://"+DeviceName+":40405/api/data";
        var authBase64 = Convert.ToBase64String(Encoding.ASCII.GetBytes(($"{UserName}:{Password}")));
        using var request = new HttpRequestMessage(HttpMethod.Post, new Uri(url));
        request.Headers.Authorization = new AuthenticationHeaderValue("Basic", authBase64);
        var json = JsonConvert.SerializeObject(instructionSet);
        request.Content = new StringContent(json);
        using HttpResponseMessage response = await HttpClientSingleton.Instance.SendAsync(request).ConfigureAwait(false);
        // A failing status returns false instead of throwing, but exceptions from sending the
        // request still propagate.
        return response.IsSuccessStatusCode;
    }

    private static DataElement CreateObdenixDsProperty(ListElementColumn column, object value)
    {
        switch (column.DataType)
        {
            case ListElementColumnDataType.Number:
                // A null value converts to 0. Strings are parsed with the invariant culture, so
                // "3.5" gives 3.5, and unparsable text throws.
                double doubleValue = Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture);
                return new ObdenixNumberElement()
                {
                    Name = column.Name,
                    Value = doubleValue
                };
            case ListElementColumnDataType.Boolean:
                // A null value converts to false. Strings such as "True" are parsed, and a nonzero
                // number gives true.
                bool boolValue = Convert.ToBoolean(value, System.Globalization.CultureInfo.InvariantCulture);
                return new ObdenixBooleanElement()
                {
                    Name = column.Name,
                    Value = boolValue
                };
            case ListElementColumnDataType.String:
                // A null value becomes an empty string.
                return new ObdenixStringElement
                {
                    Name = column.Name,
                    Value = value?.ToString() ?? string.Empty
                };
            default:
                // Any other column type throws, and during a reload this causes the row to be
                // logged and skipped.
                throw new NotSupportedException();
        }
    }
}
