/*
 * Owns the SIP stack for the runtime: a transport manager, one `SipClient`, an optional STUN
 * client and a registration agent. The constructor wires incoming calls and starts STUN lookup,
 * whose result lands in `PublicIPAddress`. `InitializeAsync` must complete before any call method,
 * because it creates `_sipClient` and starts registration. Client events are forwarded as script
 * global events named "CallIncoming", "CallStarted", "CallEnded" and "VoIPSignalReceived".
 */
using System;
using System.Net;
using SIPSorcery.SIP;
using SIPSorcery.SIP.App;
using System.Threading.Tasks;
using Obdenix.Common.Logging;
using SIPSorceryMedia.Windows;

namespace Obdenix.Runtime.Core.Sip
{
    class SipManager : IDisposable
    {
        private const int _maxConcurrentClients = 1;
        /// <summary>
        /// Registration period in seconds, passed to the registration agent.
        /// </summary>
        private const int _registration_duration = 180;

        private SipTransportManager _sipTransportManager;
        private SipClient _sipClient;
        private StunClient _stunClient;

        private SIPRegistrationUserAgent _sipRegistrationClient;
        public IPAddress PublicIPAddress;

        public string SipUsername { get; }
        public string SipPassword { get; }
        public string SipServer { get; }
        public string SipFromName { get; }
        public string StunServerHostname { get; }

        string _activeCallEndpoint = string.Empty;


        public SipManager(string sipUsername, string sipPassword, string sipServer, string sipFromName, string stunServerHostname)
        {
            SipUsername = sipUsername;
            SipPassword = sipPassword;
            SipServer = sipServer;
            SipFromName = sipFromName;
            StunServerHostname = stunServerHostname;

            _sipTransportManager = new SipTransportManager();
            _sipTransportManager.IncomingCall += OnSipCallIncoming;
            // STUN is only started when a hostname is given; otherwise `PublicIPAddress` stays
            // null.
            if (!StunServerHostname.IsNullOrWhiteSpace())
            {
                _stunClient = new StunClient(StunServerHostname);
                _stunClient.PublicIPAddressDetected += (IPAddress ip) => { PublicIPAddress = ip; };
                _stunClient.Run();
            }
        }

        public async Task InitializeAsync()
        {
            await _sipTransportManager.InitialiseSIP();

            // The client is built on the transport manager's transport, so both share one
            // transport.
            _sipClient = new SipClient(_sipTransportManager.SipTransport, SipUsername, SipPassword, SipServer, SipFromName);
            _sipClient.CallAnswer += OnSipCallAnswered;
            _sipClient.CallEnded += OnSipCallEnded;
            _sipClient.RemotePutOnHold += OnRemotePutOnHold;
            _sipClient.RemoteTookOffHold += OnRemoteTookOffHold;
            _sipClient.DtmfReceived += OnDtmfSignalReceived;

            string listeningEndPoints = null;
            foreach (var sipChannel in _sipTransportManager.SipTransport.GetSIPChannels())
            {
                // A copy is changed so the transport's own endpoint keeps its channel ID; only the
                // logged text loses it.
                var sipEndPoint = sipChannel.ListeningSIPEndPoint.CopyOf();
                sipEndPoint.ChannelID = null;
                // The string starts as null, so the first endpoint is added alone and each later
                // one gets a ", " prefix.
                listeningEndPoints += listeningEndPoints == null ? sipEndPoint.ToString() : $", {sipEndPoint}";
            }
            Log.Verbose($"Listening on: {listeningEndPoints}");

            // Setup a registration agent for SIP providers that support authenticated registration.
            _sipRegistrationClient = new SIPRegistrationUserAgent(
                _sipTransportManager.SipTransport,
                SipUsername,
                SipPassword,
                SipServer,
                _registration_duration);      // Registration period.

            _sipRegistrationClient.Start();
        }

        private bool OnSipCallIncoming(SIPRequest sipRequest)
        {
            Log.Verbose($"Incoming call from {sipRequest.Header.From.FriendlyDescription()}.");
            // The request becomes the client's pending incoming call, which the script can later
            // answer or end through this manager.
            _sipClient.Accept(sipRequest);            

            // The script event gets the caller's full URI and its user part. The task is not
            // awaited, and the method returns true right away.
            RuntimeScriptHelper.EvalGlobalEventFuncAsync("CallIncoming", 
                new Scripting.GlobalEventSipCallIncomingUserData(
                    sipRequest.Header.From.FromURI.ToParameterlessString(), 
                    sipRequest.Header.From.FromURI.UserWithoutParameters)).ConfigureAwait(true);

            return true;
        }

        private async void OnSipCallAnswered(SipClient client)
        {
            Log.Verbose($"Sip call answered.");

            await RuntimeScriptHelper.EvalGlobalEventFuncAsync("CallStarted", 
                new Scripting.GlobalEventSipCallStartedUserData(
                    client.Dialogue.RemoteTarget.ToParameterlessString())).ConfigureAwait(true);
        }

        private async void OnSipCallEnded(SipClient client, string caller)
        {
            Log.Verbose($"Sip call ended.");

            await RuntimeScriptHelper.EvalGlobalEventFuncAsync("CallEnded", 
                new Scripting.GlobalEventSipCallEndedUserData(caller)).ConfigureAwait(true);
        }

        private async void OnDtmfSignalReceived(SipClient client, int signal)
        {
            await RuntimeScriptHelper.EvalGlobalEventFuncAsync("VoIPSignalReceived", 
                new Scripting.GlobalEventSipCallDtmfSignalReceivedUserData(signal)).ConfigureAwait(true);
        }

        public async Task CallAsync(string number)
        {
            if (String.IsNullOrEmpty(number))
            {
                throw new MessageException("No call destination was specified.");
            }

            await _sipClient.Call(number);
        }

        public async Task SendDtmfAsync(byte value)
        {
            // DTMF events carry 0–15 (digits, *, #, A–D); as a byte, only values above 15 need
            // rejecting.
            if (value > 15)
            {
                throw new ArgumentException("Value must be between 0 and 15");
            }

            if (_sipClient != null)
            {
                await _sipClient.SendDtmfAsync(value).ConfigureAwait(false);
            }
        }

        public async Task SendTtsAsync(string text)
        {
            await (_sipClient?.SendTtsAsync(text) ?? Task.CompletedTask).ConfigureAwait(false);
        }

        public void EndCurrentCall()
        {
            _sipClient.EndCall();
        }

        public async Task AnswerCallAsync()
        {
            // The client's `CallAnswer` event is wired only to the user agent's client-side
            // answered event, so an answered incoming call raises "CallStarted" here.
            var answered = await _sipClient.Answer();

            if (answered)
            {
                OnSipCallAnswered(_sipClient);
            }
        }

        private void RejectCall()
        {
            _sipClient.Reject();
        }

        private void OnRemotePutOnHold(SipClient sipClient)
        {
            Log.Verbose("SIP: Remote put on hold.");
        }

        private void OnRemoteTookOffHold(SipClient sipClient)
        {
            Log.Verbose("SIP: Remote put off hold.");
        }

        #region Dispose

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The client shuts down and disposes the shared SIP transport before the transport
                // manager's own `Shutdown` runs.
                _sipClient?.Shutdown();

                _sipTransportManager.Shutdown();

                _stunClient?.Stop();
            }
        }

        #endregion
    }
}
