namespace Obdenix.Common.AzureServiceBus.Exceptions
{
    /// <summary>
    /// Raised when the message broker (Azure Service Bus) used for the data exchange with the cloud
    /// cannot be reached or used.
    /// </summary>
    public class CloudConnectionException : Exception
    {
        public CloudConnectionException(string message) : base(message) { }

        public CloudConnectionException(string message, Exception innerException) : base(message, innerException) { }
    }
}
