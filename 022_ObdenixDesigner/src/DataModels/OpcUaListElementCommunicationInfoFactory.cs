namespace Obdenix.Designer.DataModels
{
  using System;



  /// <summary>
  /// The factory for creating OPC UA list element communication information.
  /// </summary>
  internal static class OpcUaListElementCommunicationInfoFactory
  {
    /// <summary>
    /// Creates the default OPC UA list element communication info.
    /// </summary>
    /// <returns>The default OPC UA list element communication info.</returns>
    public static OpcUaListElementCommunicationInfo CreateDefault()
    {
      // Subscription is the default communication type.
      return CreateFromCommunicationType(OpcUaCommunicationType.Subscription);
    }

    /// <summary>
    /// Creates OPC UA list element communication info from the given communication type.
    /// </summary>
    /// <param name="communicationType">Type of the communication.</param>
    /// <returns>OPC UA list element communication info.</returns>
    public static OpcUaListElementCommunicationInfo CreateFromCommunicationType(OpcUaCommunicationType communicationType)
    {
      switch (communicationType)
      {
        case OpcUaCommunicationType.Subscription:
          return new OpcUaListElementSubscriptionInfo();

        case OpcUaCommunicationType.Variables:
          return new OpcUaListElementVariablesInfo();

        default:
          // Any value other than Subscription or Variables throws, so a new communication type
          // also needs a case here.
          throw new ArgumentOutOfRangeException(nameof(communicationType));
      }
    }
  }
}
