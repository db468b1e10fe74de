// Stand-in for the SIPSorcery.SIP.App namespace: the user agents that place, take and register
// calls. No SIP server or phone is reachable here and none is rebuilt: the agents keep their call
// state as the caller drives it, an outgoing call fails at once with "no SIP peer", answering an
// incoming call reaches no caller (it returns false), and the registration agent records that it
// was started.
using System;
using System.Threading;
using System.Threading.Tasks;
using SIPSorcery.Media;

namespace SIPSorcery.SIP.App
{
    public interface ISIPClientUserAgent { }

    public interface ISIPServerUserAgent { }

    public class UACInviteTransaction
    {
        public UACInviteTransaction(SIPRequest request) => TransactionRequest = request;

        public SIPRequest TransactionRequest { get; }
    }

    /// <summary>An incoming call that waits to be answered, redirected or rejected.</summary>
    public class SIPServerUserAgent : ISIPServerUserAgent
    {
        public SIPServerUserAgent(SIPRequest inviteRequest) => ClientTransaction = new UACInviteTransaction(inviteRequest);

        public UACInviteTransaction ClientTransaction { get; }
        public SIPResponseStatusCodesEnum? FinalStatus { get; private set; }
        public SIPURI RedirectURI { get; private set; }

        public void Redirect(SIPResponseStatusCodesEnum redirectCode, SIPURI redirectURI)
        {
            FinalStatus = redirectCode;
            RedirectURI = redirectURI;
        }

        public void Reject(SIPResponseStatusCodesEnum failureStatus, string reasonPhrase, string[] customHeaders) =>
            FinalStatus = failureStatus;
    }

    public class SIPUserAgent : ISIPClientUserAgent, IDisposable
    {
        private readonly SIPTransport _transport;

        public SIPUserAgent(SIPTransport transport, SIPEndPoint outboundProxy)
        {
            _transport = transport;
        }

        public event Action<ISIPClientUserAgent, SIPResponse> ClientCallTrying;
        public event Action<ISIPClientUserAgent, SIPResponse> ClientCallRinging;
        public event Action<ISIPClientUserAgent, SIPResponse> ClientCallAnswered;
        public event Action<ISIPClientUserAgent, string, SIPResponse> ClientCallFailed;
        public event Action<SIPDialogue> OnCallHungup;
        public event Action<ISIPServerUserAgent, SIPRequest> ServerCallCancelled;
        public event Action<string> OnTransferNotify;
        public event Action<byte, int> OnDtmfTone;
        public event Action RemotePutOnHold;
        public event Action RemoteTookOffHold;

        public SIPDialogue Dialogue { get; private set; }
        public bool IsCallActive => Dialogue != null;
        public bool IsCalling { get; private set; }
        public bool IsOnLocalHold { get; private set; }
        public bool IsOnRemoteHold { get; private set; }

        /// <summary>Places a call. No SIP peer can be reached here, so it fails.</summary>
        public Task<bool> InitiateCallAsync(SIPCallDescriptor descriptor, IMediaSession mediaSession)
        {
            IsCalling = true;
            ClientCallTrying?.Invoke(this, new SIPResponse(SIPResponseStatusCodesEnum.Trying, "Trying"));
            IsCalling = false;
            ClientCallFailed?.Invoke(this, $"no SIP peer answered {descriptor.Uri}",
                new SIPResponse(SIPResponseStatusCodesEnum.RequestTimeout, "Request Timeout"));
            return Task.FromResult(false);
        }

        public SIPServerUserAgent AcceptCall(SIPRequest inviteRequest) => new SIPServerUserAgent(inviteRequest);

        /// <summary>
        /// Answers a pending incoming call. The transport sends nothing, so the answer reaches no
        /// caller and no dialogue is set up.
        /// </summary>
        public Task<bool> Answer(SIPServerUserAgent uas, IMediaSession mediaSession) => Task.FromResult(false);

        public void Cancel() => IsCalling = false;

        public void Hangup()
        {
            var dialogue = Dialogue;
            Dialogue = null;
            IsOnLocalHold = false;
            if (dialogue != null)
            {
                OnCallHungup?.Invoke(dialogue);
            }
        }

        public void PutOnHold() => IsOnLocalHold = IsCallActive;

        public void TakeOffHold() => IsOnLocalHold = false;

        public Task<bool> BlindTransfer(SIPURI destination, TimeSpan timeout, CancellationToken ct) => Task.FromResult(false);

        public Task<bool> AttendedTransfer(SIPDialogue transferee, TimeSpan timeout, CancellationToken ct) => Task.FromResult(false);

        public Task SendDtmf(byte key) => Task.CompletedTask;

        public void Dispose() => Hangup();
    }

    public class SIPRegistrationUserAgent
    {
        public SIPRegistrationUserAgent(SIPTransport sipTransport, string username, string password, string server, int expiry)
        {
        }

        public bool IsRegistering { get; private set; }

        public void Start() => IsRegistering = true;
    }
}
