/*
 * Defines the abstract root of every pipe message, together with the JSON discriminators that map
 * each concrete message class to a number, and a formatting chain that dumps a message as indented
 * lines for logs. Each subclass overrides WriteMessageAsFormattedString to write its own fields
 * and then calls the base, so the fields of the most derived class come first and the root adds
 * none. PipeMessageUnionFormatterContext plugs into the MessagePack union handling for
 * PipeMessage, with both of its hooks left empty.
 */
using System.Text;

using MessagePack;

using System.Text.Json.Serialization;

namespace Obdenix.ExtensionKit.Hosting.Core
{
    #region PipeMessageUnionFormatterContext

    /// <summary>
    /// Both overrides do nothing, so extra array entries and any extra setup of a created message
    /// get no handling at this level.
    /// </summary>
    internal class PipeMessageUnionFormatterContext : UnionFormatterContextBase<PipeMessage>
    {
        protected override void HandleExtraData(ref MessagePackReader reader,
                                                MessagePackSerializerOptions options,
                                                int arrayCount)
        {
            // noop
        }

        protected override void HandleExtraObjectInitialization(ref MessagePackReader reader,
                                                                MessagePackSerializerOptions options,
                                                                int arrayCount,
                                                                PipeMessage obj)
        {
            // noop
        }
    }
    #endregion

    #region PipeMessage

    // Each concrete message needs its own discriminator number here. Requests and their responses
    // use neighbouring numbers such as 30 and 31, and reusing or changing a number breaks reading
    // messages written with the old one.
    [MessagePackObject]
    [JsonPolymorphic(TypeDiscriminatorPropertyName = "$t")]
    [JsonDerivedType(typeof(LogMessage),      typeDiscriminator: 10)]
    [JsonDerivedType(typeof(ErrorMessage),    typeDiscriminator: 11)]
    [JsonDerivedType(typeof(CommandMessage),  typeDiscriminator: 15)]
    [JsonDerivedType(typeof(HostInformationMessage),       typeDiscriminator: 20)]
    [JsonDerivedType(typeof(LoadExtensionRequestMessage),  typeDiscriminator: 30)]
    [JsonDerivedType(typeof(LoadExtensionResponseMessage), typeDiscriminator: 31)]
    [JsonDerivedType(typeof(SetupExtensionRequestMessage),   typeDiscriminator: 35)]
    [JsonDerivedType(typeof(SetupExtensionResponseMessage),  typeDiscriminator: 36)]
    [JsonDerivedType(typeof(CleanupExtensionRequestMessage),   typeDiscriminator: 37)]
    [JsonDerivedType(typeof(CleanupExtensionResponseMessage),  typeDiscriminator: 38)]
    [JsonDerivedType(typeof(CustomListSetupRequestMessage),    typeDiscriminator: 55)]
    [JsonDerivedType(typeof(CustomListSetupResponseMessage),   typeDiscriminator: 56)]
    [JsonDerivedType(typeof(CustomListCleanupRequestMessage),  typeDiscriminator: 57)]
    [JsonDerivedType(typeof(CustomListCleanupResponseMessage), typeDiscriminator: 58)]
    [JsonDerivedType(typeof(CustomListCheckDataRequestMessage),  typeDiscriminator: 60)]
    [JsonDerivedType(typeof(CustomListCheckDataResponseMessage), typeDiscriminator: 61)]
    [JsonDerivedType(typeof(CustomListColumnsRequestMessage),  typeDiscriminator: 62)]
    [JsonDerivedType(typeof(CustomListColumnsResponseMessage), typeDiscriminator: 63)]
    [JsonDerivedType(typeof(CustomListItemsRequestMessage),  typeDiscriminator: 64)]
    [JsonDerivedType(typeof(CustomListItemsResponseMessage), typeDiscriminator: 65)]
    [JsonDerivedType(typeof(CustomListDynamicFunctionsRequestMessage),  typeDiscriminator: 70)]
    [JsonDerivedType(typeof(CustomListDynamicFunctionsResponseMessage), typeDiscriminator: 71)]
    [JsonDerivedType(typeof(CustomListExecuteFunctionRequestMessage),  typeDiscriminator: 80)]
    [JsonDerivedType(typeof(CustomListExecuteFunctionResponseMessage), typeDiscriminator: 81)]
    [JsonDerivedType(typeof(CustomListPushDataMessage), typeDiscriminator: 90)]
    public abstract class PipeMessage
    {
        #region Methods

        // Builds the dump as the class name, an optional suffix and a colon, then lets
        // FormatExtensions.Wrap fill in the body through the override chain. ExtensionPipeClient
        // passes " sent" or " received", giving a header such as "LogMessage sent:".
        public string ToFormattedString(int level = 0, string suffixText = null)
        {
            return $"{GetType().Name}{suffixText}:{FormatExtensions.Wrap(level, WriteMessageAsFormattedString)}";
        }

        protected virtual void WriteMessageAsFormattedString(StringBuilder sb, int level = 0)
        {
            // noop
        }

        protected static string LevelIndent(int level)
        {
            return FormatExtensions.LevelIndent(level);
        }
        #endregion
    }
    #endregion
}
