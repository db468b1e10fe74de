/*
 * Describes a Beckhoff TwinCAT 3 PLC connection. It holds the target AMS Net ID and ADS port, plus
 * optional router settings (remote IPv4 and local AMS Net ID), and it validates, clones and
 * connects with them. When UseRouter is set, ConnectToPlc first starts an in-process
 * AmsTcpIpRouter whose local branch uses the evaluated LocalAMSNetID and which has one route to
 * the PLC over RemoteIPv4. That router is kept in a field so StopRouter can stop it later. The
 * client returned by ConnectToPlc is then passed to GetAllSymbolsAsync and
 * GetValueOfVariableAsync, and StopRouter is called when the work is done.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.DataModels.ConnectionManager;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.JSON;
using Obdenix.Designer.Views.ConnectionManager;

namespace Obdenix.Designer.ConnectionManager;

[AssociatedDialog(typeof(EditBeckhoffConnectionInfo))]
[DisplayName("Beckhoff TwinCAT 3")]
[DisplayIcon("pb_datasource_beckhoff")]
internal class BeckhoffConnectionInfo : ConnectionInfo
{
    /// <summary>
    /// Set only by ConnectToPlc when UseRouter is true. StopRouter calls Stop on it whenever
    /// UseRouter is true, so ConnectToPlc must have run with the flag set before StopRouter is
    /// called.
    /// </summary>
    private TwinCAT.Ads.TcpRouter.AmsTcpIpRouter router;
    
    private string _amsNetID;

    public string AMSNetID
    {
        get
        {
            return _amsNetID;
        }
        // Null is stored as an empty string, so Validate's whitespace check sees "" rather than
        // null.
        set { this.SetProperty(value ?? string.Empty, ref _amsNetID); }
    }
    
    private int _adsPort;
    public int ADSPort
    {
        get
        {
            return _adsPort;
        }
        set { this.SetProperty(value, ref _adsPort); }
    }
    
    // remote ipv4
    private string _remoteIPv4;
    public string RemoteIPv4
    {
        get
        {
            return _remoteIPv4;
        }
        set { this.SetProperty(value, ref _remoteIPv4); }
    }

    // local amsnetid
    private string _localAmsNetID;
    public string LocalAMSNetID
    {
        get
        {
            return _localAmsNetID;
        }
        set { this.SetProperty(value, ref _localAmsNetID); }
    }

    // use router
    private bool _useRouter;
    public bool UseRouter
    {
        get
        {
            return _useRouter;
        }
        set { this.SetProperty(value, ref _useRouter); }
    }
    
    
    public BeckhoffConnectionInfo()
    {
    }
    
    protected override object CloneOverride()
    {
        return new BeckhoffConnectionInfo();
    }

    protected override object CloneProperties(object clone)
    {
        // CloneOverride supplies an empty instance, this copies the five Beckhoff settings onto
        // it, and the base call then copies Id, Name, ConnectionType and the hub flag.
        return base.CloneProperties(clone.As<BeckhoffConnectionInfo>(c =>
        {
            c.AMSNetID = AMSNetID;
            c.ADSPort = ADSPort;
            c.RemoteIPv4 = RemoteIPv4;
            c.LocalAMSNetID = LocalAMSNetID;
            c.UseRouter = UseRouter;
        }));
    }

    public override void Validate(ValidationResultCollection messages)
    {
        base.Validate(messages);

        // A missing AMSNetID is always an error; the two router fields are checked only when
        // UseRouter is set.
        if (AMSNetID.IsNullOrWhiteSpace())
        {
            messages.AddError(ResourcesHelper.GetValue("EditBeckhoffDataDialog_AMSNetIDIsEmpty"));
        }

        var ads = ADSPort;

        var usesrouter = UseRouter;

        if (usesrouter)
        {
            if (RemoteIPv4.IsNullOrWhiteSpace())
            {
                messages.AddError(ResourcesHelper.GetValue("EditBeckhoffDataDialog_RemoteIpv4IsEmpty"));
            }
        
            // LocalAMSNetID is checked after script evaluation, the same way ConnectToPlc uses it,
            // so text that evaluates to an empty result fails even though the raw value is not
            // empty.
            if (ScriptHelper.EvalText(LocalAMSNetID, null).IsNullOrWhiteSpace())
            {
                messages.AddError(ResourcesHelper.GetValue("EditBeckhoffDataDialog_LocalAMSNetIDIsEmpty"));
            }
        }
    }

    public async Task<TwinCAT.Ads.AdsClient> ConnectToPlc()
    {
        if (UseRouter)
        {
            //connect using a tcp/ip router - we cannot rely on a local router since we may want to connect to multiple plcs
            
            //start a tcp/ip router where the local branch has the given addess 
            var amsnetid = new TwinCAT.Ads.AmsNetId(ScriptHelper.EvalText(LocalAMSNetID, null));
            // The router is created with the evaluated local AMS Net ID as its own address; an
            // unparsable id fails inside the AmsNetId constructor.
            router = new TwinCAT.Ads.TcpRouter.AmsTcpIpRouter(amsnetid);

            // add a new route and optionally its default ip adresses:
            // basically we need an ip adress for the connection between the AmsTcpIpRouter and the PLC
            router.AddRoute(new TwinCAT.Ads.TcpRouter.Route("Route_" + AMSNetID,
                new TwinCAT.Ads.AmsNetId(AMSNetID),
                new[] { System.Net.IPAddress.Parse(RemoteIPv4) }));

            // Started with no cancellation token, so the router keeps running until StopRouter is
            // called.
            router.StartAsync(System.Threading.CancellationToken.None);
        }

        var client = new TwinCAT.Ads.AdsClient();
        // The client connects to the same AMSNetID and ADSPort whether or not a router was
        // started; the route added above names that AMSNetID.
        client.Connect(AMSNetID, ADSPort);
        return client;
    }

    public void StopRouter()
    {
        if (UseRouter)
            router.Stop();
    }

    public async Task<TwinCAT.TypeSystem.ResultSymbols> GetAllSymbolsAsync(TwinCAT.Ads.AdsClient client)
    {
        // Loads every symbol with default loader settings; a null Value is turned into an
        // exception whose message is the ADS error code.
        var symbols = await TwinCAT.Ads.TypeSystem.SymbolLoaderFactory.Create(client, TwinCAT.SymbolLoaderSettings.Default).GetSymbolsAsync(System.Threading.CancellationToken.None);

        if (symbols.Value == null)
            throw new Exception(symbols.ErrorCode.ToString());

        return symbols;
    }

    public async Task<Object> GetValueOfVariableAsync(TwinCAT.Ads.AdsClient client, BeckhoffVariableInfo variable)
    {
        // The symbol is first resolved by its path, and its value is read in a second call; a
        // resolve failure throws with the error code.
        var result = await client.ReadSymbolAsync(variable.Path, System.Threading.CancellationToken.None);

        if (result.Value == null)
            throw new Exception(result.ErrorCode.ToString());

        return client.ReadValue(result.Value);
    }
}
