/*
 * Wraps one SIP user agent so the application can place, receive, hold, transfer and end a single
 * call, and raises its own events for answer, end, DTMF and remote hold. Outgoing calls go from
 * `Call` through `ParseSipUri`, DNS resolution and a new media session into `InitiateCallAsync`.
 * Incoming calls are stored by `Accept` in `_pendingIncomingCall`, which `Answer`, `Reject`,
 * `RejectBusy` and `Redirect` then act on, so `Accept` must run first. `CallFinished` clears that
 * pending call and raises `CallEnded` on every path that ends a call. Each call gets a fresh media
 * session built on the Windows audio endpoint and limited to PCMU and PCMA.
 */
using Obdenix.Common.Logging;
using SIPSorcery.Media;
using SIPSorcery.Net;
using SIPSorcery.SIP;
using SIPSorcery.SIP.App;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Obdenix.Common.Logging;
using SIPSorceryMedia.Windows;
using SIPSorceryMedia.Abstractions;
using System.Linq;
using System.Speech.Synthesis;
using System.IO;

namespace Obdenix.Runtime.Core.Sip
{
    class SipClient : IDisposable
    {
        /// <summary>
        /// Every group is optional except `user`, so a bare extension such as "101" matches with
        /// empty scheme, domain and port groups.
        /// </summary>
        private const string _sipUriRegexPattern = @"^(?<scheme>sip|sips|urn|tel)?(?::)?(?<user>[a-zA-Z0-9._%+*-]+)(?:@(?<domain>[a-zA-Z0-9.-]+))?(?::(?<port>[0-9]+))?(?:;(?<params>.*?))?(?:\?(?<headers>.*))?$";

        private string _sipUsername;
        private string _sipPassword;
        private string _sipServer;
        private string _sipFromName;

        private SIPTransport _sipTransport;
        private SIPUserAgent _userAgent;
        /// <summary>
        /// Holds the server-side user agent for an incoming call between `Accept` and `Answer`,
        /// `Reject` or `CallFinished`; null means no incoming call is waiting.
        /// </summary>
        private SIPServerUserAgent _pendingIncomingCall;

        /// <summary>
        /// Compared against upper-cased format names, both when restricting the audio endpoint and
        /// when choosing the send format after negotiation.
        /// </summary>
        private static string[] _allowedAudioFormats = { "PCMU", "PCMA" };

        private static string _sdpMimeContentType = "application/sdp";
        /// <summary>
        /// Converted to a 10-second TimeSpan for both blind and attended transfers.
        /// </summary>
        static int _transfer_response_timeout_seconds = 10;

        public event Action<SipClient> CallAnswer;
        public event Action<SipClient, string> CallEnded;
        public event Action<SipClient, int> DtmfReceived;
        public event Action<SipClient> RemotePutOnHold;
        public event Action<SipClient> RemoteTookOffHold;
        public SIPDialogue Dialogue => _userAgent.Dialogue;
        public VoIPMediaSession MediaSession { get; private set; }
        public WindowsAudioEndPoint WindowsAudio { get; private set; }
        public bool IsCallActive => _userAgent.IsCallActive;
        public bool IsOnHold => _userAgent.IsOnLocalHold || _userAgent.IsOnRemoteHold;

        public bool IsCalling => _userAgent.IsCalling;

        /// <summary>
        /// Its token is passed to DNS resolution and to both transfer calls, and it is disposed
        /// with the client.
        /// </summary>
        private CancellationTokenSource _cts = new CancellationTokenSource();
        public SipClient(SIPTransport sipTransport, string sipUsername, string sipPassword, string sipServer, string sipFromName)
        {
            _sipTransport = sipTransport;
            _sipUsername = sipUsername;
            _sipPassword = sipPassword;
            _sipServer = sipServer;
            _sipFromName = sipFromName;

            // Create a client user agent to place a call to a remote SIP endpoint.
            _userAgent = new SIPUserAgent(_sipTransport, null);
            _userAgent.ClientCallTrying += CallTrying;
            _userAgent.ClientCallRinging += CallRinging;
            _userAgent.ClientCallAnswered += CallAnswered;
            _userAgent.ClientCallFailed += CallFailed;
            _userAgent.OnCallHungup += CallFinished;
            _userAgent.ServerCallCancelled += IncomingCallCancelled;
            _userAgent.OnTransferNotify += OnTransferNotify;
            _userAgent.OnDtmfTone += OnDtmfTone;
        }

        public async Task Call(string destination)
        {
            if (string.IsNullOrEmpty(destination))
            {
                throw new ArgumentNullException(nameof(destination));
            }

            // Parse destination and convert to SIP URI
            var callUri = ParseSipUri(destination);

            string fromHeader =new SIPFromHeader(_sipFromName, new SIPURI(_sipUsername, _sipServer, null), null).ToString();

            Log.Verbose($"Starting call to {callUri}."); 

            // Resolve destination SIP server
            var serverEndPoint = await SIPDns.ResolveAsync(callUri, false, _cts.Token);
            if (serverEndPoint == null)
            {
                Log.Error($"Call failed, could not resolve {callUri}.");
                return;
            }
            Log.Verbose($"Call progressing, resolved {callUri} to {serverEndPoint}.");

            var callDescriptor = new SIPCallDescriptor(
                _sipUsername,
                _sipPassword,
                callUri.ToString(),
                fromHeader,
                null, null, null,
                null,
                SIPCallDirection.Out,
                _sdpMimeContentType,
                null, null);

            // Create a media session to exchange audio
            MediaSession = CreateMediaSession();
            // Removing the hold handlers before adding them keeps exactly one subscription each,
            // however many calls this client places or answers.
            _userAgent.RemotePutOnHold -= OnRemotePutOnHold;
            _userAgent.RemoteTookOffHold -= OnRemoteTookOffHold;
            _userAgent.RemotePutOnHold += OnRemotePutOnHold;
            _userAgent.RemoteTookOffHold += OnRemoteTookOffHold;

            // End exsisting calls
            EndCall();

            // Initiate the call
            await _userAgent.InitiateCallAsync(callDescriptor, MediaSession);
        }

        /// <summary>
        /// Parses a string input that can contain a scheme into a SIP URI.
        /// </summary>
        /// <remarks>
        /// Some valid sample inputs:
        /// "+493012345 "
        /// "101"
        /// "sip:101"
        /// "101@localhost:7060"
        /// "sip:101@localhost:7060"
        /// "101@192.168.178.194:7060"
        /// "sip:101@192.168.178.194:7060"
        /// </remarks>
        public SIPURI ParseSipUri(string input)
        {
            // The groups are mapped straight onto a SIPURI. For "sip:101@localhost:7060" the
            // scheme is sip, the user 101 and the domain "localhost:7060". For "101" the domain is
            // empty, so `_sipServer` is used and no scheme is set. Input the pattern does not
            // match goes to the relaxed parser instead.
            var regex = new Regex(_sipUriRegexPattern);
            var match = regex.Match(input);
            if(match.Success)
            {
                string schemeValue = match.Groups["scheme"].Value ?? "sip";
                string user = match.Groups["user"].Value;
                string domainValue = match.Groups["domain"].Value;
                string portValue = match.Groups["port"].Value;
                string paramsValue = match.Groups["params"].Value;
                string headersValue = match.Groups["headers"].Value;

                domainValue = String.IsNullOrEmpty(domainValue) ? _sipServer : domainValue;
                if (!String.IsNullOrEmpty(portValue))
                {
                    domainValue = domainValue + ":" + portValue;
                }
                // An empty scheme group gives a null scheme, so the SIPURI keeps the scheme it was
                // constructed with.
                var scheme = !string.IsNullOrWhiteSpace(schemeValue) ? Enum.Parse(typeof(SIPSchemesEnum), schemeValue) as SIPSchemesEnum? : null;
                var sipURI = new SIPURI(user, domainValue, paramsValue + "?" + headersValue);

                if(scheme != null)
                {
                    sipURI.Scheme = (SIPSchemesEnum)scheme;
                }

                return sipURI;
            }
            else
            {
                return SIPURI.ParseSIPURIRelaxed(input);
            }
        }

        public void EndCall()
        {
            // Tried in order: decline a waiting incoming call, else hang up an active call, else
            // cancel whatever outgoing attempt the user agent has.
            if (Reject())
            {
                Log.Verbose("Incoming call rejected");
            }
            else if (Hangup())
            {
                Log.Verbose("Active call hung up");
            }
            else
            {
                _userAgent.Cancel();
                Log.Verbose("Call canceled");
            }
        }

        private bool Hangup()
        {
            if (_userAgent.IsCallActive)
            {
                _userAgent.Hangup();
                // Passes no dialogue, so `CallEnded` reports the remote party as "unknown".
                CallFinished(null);

                return true;
            }

            return false;
        }

        public void Accept(SIPRequest sipRequest)
        {
            _pendingIncomingCall = _userAgent.AcceptCall(sipRequest);            
        }

        public async Task<bool> Answer()
        {
            if (_pendingIncomingCall == null)
            {
                return false;
            }

            var sipRequest = _pendingIncomingCall.ClientTransaction.TransactionRequest;
            if (sipRequest.Body != null)
            {
                SDP offerSdp = SDP.ParseSDPDescription(sipRequest.Body);
                bool hasAudio = offerSdp.Media.Any(x => x.Media == SDPMediaTypesEnum.audio && x.MediaStreamStatus != MediaStreamStatusEnum.Inactive);
                bool hasVideo = offerSdp.Media.Any(x => x.Media == SDPMediaTypesEnum.video && x.MediaStreamStatus != MediaStreamStatusEnum.Inactive);
            }

            MediaSession = CreateMediaSession();
            _userAgent.RemotePutOnHold -= OnRemotePutOnHold;
            _userAgent.RemoteTookOffHold -= OnRemoteTookOffHold;
            _userAgent.RemotePutOnHold += OnRemotePutOnHold;
            _userAgent.RemoteTookOffHold += OnRemoteTookOffHold;

            // The returned flag is passed back to the caller, and the pending call is cleared
            // whatever that flag is.
            var sendSdp = await _userAgent.Answer(_pendingIncomingCall, MediaSession);
            _pendingIncomingCall = null;
            return sendSdp;
        }

        public void Redirect(string destination)
        {
            // Sends a 302 Moved Temporarily pointing at the destination; without a pending
            // incoming call nothing happens.
            _pendingIncomingCall?.Redirect(SIPResponseStatusCodesEnum.MovedTemporarily, SIPURI.ParseSIPURIRelaxed(destination));
        }

        public async Task PutOnHold()
        {
            // The media session is held before the SIP user agent, and it is also released first
            // in `TakeOffHold`.
            await MediaSession.PutOnHold();
            _userAgent.PutOnHold();
            Log.Verbose("Local party put on hold");
        }

        public void TakeOffHold()
        {
            MediaSession.TakeOffHold();
            _userAgent.TakeOffHold();
            Log.Verbose("Local party taken off on hold");
        }

        public bool Reject()
        {
            if (_pendingIncomingCall != null)
            {
                // Answers with 603 Decline and reports true; `EndCall` uses that result to skip
                // the hang-up and cancel branches.
                _pendingIncomingCall.Reject(SIPResponseStatusCodesEnum.Decline, null, null);
                return true;
            }
            return false;
        }

        public void RejectBusy()
        {
            _pendingIncomingCall?.Reject(SIPResponseStatusCodesEnum.BusyHere, null, null);
        }

        public Task<bool> BlindTransfer(string destination)
        {
            // A destination that is not a strict SIP URI is logged and gives a completed false
            // task without contacting the user agent.
            if (SIPURI.TryParse(destination, out var sipUri))
            {
                return _userAgent.BlindTransfer(sipUri, TimeSpan.FromSeconds(_transfer_response_timeout_seconds), _cts.Token);
            }
            
            Log.Error("The transfer destination was not a valid SIP URI.");
            return Task.FromResult(false);
        }

        public Task<bool> AttendedTransfer(SIPDialogue transferee)
        {
            return _userAgent.AttendedTransfer(transferee, TimeSpan.FromSeconds(_transfer_response_timeout_seconds), _cts.Token);
        }

        public void Shutdown()
        {
            Dispose();
        }

        private VoIPMediaSession CreateMediaSession()
        {
            // Opus is left out of the encoder, and the restriction below leaves only G.711 PCMU
            // and PCMA for the SDP offer or answer.
            WindowsAudio = new WindowsAudioEndPoint(new AudioEncoder(includeOpus: false, includeOpusStereo: false), audioInDeviceIndex: -1, audioOutDeviceIndex: -1, useHalfDuplexAudio: false, audio16BitPcm: false);
            WindowsAudio.RestrictFormats(format => _allowedAudioFormats.Contains(format.FormatName.ToUpperInvariant()));
            var mediaSession = new VoIPMediaSession(WindowsAudio.ToMediaEndPoints());

            // Lets RTP from any remote address be accepted by the session.
            mediaSession.AcceptRtpFromAny = true;
            mediaSession.OnAudioFormatsNegotiated += (List<AudioFormat> formats) =>
            {
                // After negotiation, the extras source used for text-to-speech is set to the first
                // allowed format in the negotiated list. `First` throws InvalidOperationException
                // if that list contains neither PCMU nor PCMA.
                mediaSession.AudioExtrasSource.SetAudioSourceFormat(formats.Where(f => _allowedAudioFormats.Contains(f.FormatName.ToUpperInvariant())).First());
            };
            return mediaSession;
        }

        public async Task SendTtsAsync(string text)
        {
            // Without an active call the text is not synthesized at all.
            if (!IsCallActive)
                return;

            using (var synth = new SpeechSynthesizer())
            using (var mem = new MemoryStream())
            {
                // Synthesizes raw PCM at 16 kHz, 16-bit and mono into memory. This matches the
                // `Rate16KHz` passed when the stream is sent below.
                synth.SetOutputToAudioStream(mem,
                    new System.Speech.AudioFormat.SpeechAudioFormatInfo(
                        16000, System.Speech.AudioFormat.AudioBitsPerSample.Sixteen, System.Speech.AudioFormat.AudioChannel.Mono));

                synth.Speak(text);

                // Rewinds the stream, which the synthesizer left at its end, so sending starts at
                // the first sample.
                mem.Position = 0;

                // The Windows audio endpoint is paused while the speech is streamed and resumed
                // afterwards, so the synthesized audio is sent on its own.
                await WindowsAudio.PauseAudio();
                await MediaSession.AudioExtrasSource.SendAudioFromStream(mem, AudioSamplingRatesEnum.Rate16KHz);
                await WindowsAudio.ResumeAudio();
            }
        }

        private void CallTrying(ISIPClientUserAgent uac, SIPResponse sipResponse)
        {
            Log.Verbose($"Call trying: {sipResponse.StatusCode} {sipResponse.ReasonPhrase}.");
        }

        private void CallRinging(ISIPClientUserAgent uac, SIPResponse sipResponse)
        {
            Log.Verbose($"Call ringing: {sipResponse.StatusCode} {sipResponse.ReasonPhrase}.");
        }

        private void CallFailed(ISIPClientUserAgent uac, string errorMessage, SIPResponse failureResponse)
        {
            Log.Verbose($"Call failed: {errorMessage}.");
            // A failed outgoing call goes through the same end path as a hang-up, so listeners get
            // `CallEnded` with "unknown".
            CallFinished(null);
        }

        private void CallAnswered(ISIPClientUserAgent uac, SIPResponse sipResponse)
        {
            Log.Verbose($"Call answered: {sipResponse.StatusCode} {sipResponse.ReasonPhrase}.");
            CallAnswer?.Invoke(this);
        }

        private void CallFinished(SIPDialogue dialogue)
        {
            _pendingIncomingCall = null;
            // Reports the remote user without URI parameters, or "unknown" when no dialogue or
            // remote user is available.
            CallEnded?.Invoke(this, dialogue?.RemoteUserField?.ToParameterlessString() ?? "unknown");
        }

        private void IncomingCallCancelled(ISIPServerUserAgent uas, SIPRequest cancelRequest)
        {
            CallFinished(null);
        }

        private void OnTransferNotify(string sipFrag)
        {
            // A sipfrag containing a 200 status means the transfer target accepted, so the local
            // leg is hung up.
            if (sipFrag?.Contains("SIP/2.0 200") == true)
            {
                Hangup();
            }
            else
            {
                // Otherwise the three-digit status at the start of the fragment is logged. For
                // example, "SIP/2.0 486 Busy Here" is logged with code 486.
                var match = Regex.Match(sipFrag, @"^SIP/2\.0 (?<statusCode>\d{3})");

                if (match.Success)
                {
                    var statusCode = (SIPResponseStatusCodesEnum)int.Parse(match.Result("${statusCode}"));

                    Log.Error($"Transfer failed {statusCode}");
                }
            }
        }

        private void OnDtmfTone(byte dtmfKey, int duration)
        {
            // The byte key is widened to int for subscribers; the tone duration is not passed on.
            DtmfReceived?.Invoke(this, dtmfKey);
        }

        private void OnRemotePutOnHold()
        {
            RemotePutOnHold?.Invoke(this);
        }

        private void OnRemoteTookOffHold()
        {
            RemoteTookOffHold?.Invoke(this);
        }

        public async Task SendDtmfAsync(byte tone)
        {
            if (_userAgent != null)
            {
                await _userAgent.SendDtmf(tone).ConfigureAwait(false);
            }
        }

        public void Dispose()
        {
            // Ends any call or pending invitation before the user agent, the SIP transport, the
            // token source and the media session are disposed. The transport was passed in by the
            // caller, yet this client shuts it down.
            Reject();
            EndCall();

            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void Dispose(bool disposing)
        {
            if (disposing)
            {
                _userAgent?.Dispose();
                _sipTransport?.Shutdown();
                _sipTransport?.Dispose();
                _cts?.Dispose();
                MediaSession?.Dispose();
            }
        }
    }
}
