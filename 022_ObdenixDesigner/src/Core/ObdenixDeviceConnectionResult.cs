
namespace Obdenix.Designer.Core;

/// <summary>
/// Outcome of a connection attempt. Content holds the device description on success, a
/// FailureContent for a known device state, or the exception that stopped the attempt.
/// </summary>
internal class ObdenixDeviceConnectionResult
{
    public bool IsSuccess { get; }
    public object Content { get; }

    public ObdenixDeviceConnectionResult(ObdenixDeviceDescription description)
    {
        // A null description yields a failed result whose Content is null.
        IsSuccess = description != null;
        Content = description;
    }

    public ObdenixDeviceConnectionResult(ObdenixDeviceStates state, string message)
    {
        IsSuccess = false;
        Content = new FailureContent(state, message);
    }

    public ObdenixDeviceConnectionResult(Exception exc)
    {
        IsSuccess = false;
        Content = exc;
    }

    internal class FailureContent
    {
        public ObdenixDeviceStates State { get; }
        public string Message { get; }
        public FailureContent(ObdenixDeviceStates state, string message)
        {
            State = state;
            Message = message;
        }
    }
}
