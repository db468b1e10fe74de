/*
 * Two statement blocks publish a topic and a message over MQTT from generated Lua. The older block
 * is bound at construction to an MQTT list name carried in data and emits a publish call on that
 * list; its type name has no alternative names. The connection-based block offers a dropdown of
 * configured MQTT connections, marks itself invalid when none exist, and emits a publish call on
 * the connection looked up by id. Both offer a DEFAULT/RETAIN choice that switches the emitted
 * method between publish and publishretain, and both substitute an empty Lua string for any
 * unplugged topic or message.
 */
namespace Obdenix.BuildingBlocks
{
    using System;
    using static Obdenix.BuildingBlocks.Blockx;

    using static Constants;

    [TypeName("pb_mqtt_publish", new string[] { })]
    [BlockDescription("Not used anymore - use pb_mqtt_publish_con instead")]
    public class PBMqttPublishBlock : Block
    {
        // MQTT list name, interpolated after "data." in every generated call of this block.
        private string _mqttList;

        public PBMqttPublishBlock(Workspace workspace, string typeName, string id, string data)
            : base(workspace, typeName, id, data)
        {
            // The checked value is kept for code generation, while the raw data string is also
            // shown as a label on the block.
            _mqttList = data.GetOrThrowIfNullOrEmpty("data", "No MQTT list defined for block.");

            AppendValueInput("TOPIC")
                .SetCheck("String")
                .AppendField(Loc("_General_InMQTTList"))
                .AppendField(data)
                .AppendField(Loc("_General_Publish_1"))
                .AppendFieldDropdown(new OptionList { { Loc("_General_Default"), "DEFAULT" }, { Loc("_General_Retain"), "RETAIN" } }, data, "TYPE")
                .AppendField(Loc("_General_WithTopic"));

            AppendValueInput("MESSAGE")
                .SetCheck("String", "Number", "Boolean")
                .AppendField(Loc("_General_AndMessage"));

            SetColour(BlocksHueFunctions, false);
            SetPreviousStatement(true);
            SetNextStatement(true);
            SetToolTip(Loc("_General_PublishMessageOnTheMQTTBroker_"));
        }

        public override CodeInfo GenerateCode()
        {
            var topic = Lua.ValueToCode(this, "TOPIC", Order.Atomic) ?? "''";
            var message = Lua.ValueToCode(this, "MESSAGE", Order.Atomic) ?? "''";
            // Any TYPE other than "RETAIN", including null, gives an empty suffix. For example,
            // RETAIN on list L emits data.L.publishretain(<topic>, <message>).
            var retain = (string)GetFieldValue("TYPE") == "RETAIN" ? "retain" : string.Empty;
            return $"data.{_mqttList}.publish{retain}({topic}, {message})\n";
        }
    }

    [TypeName("pb_mqtt_publish_con", "pb_mqtt_publish_con_2")]
    [BlockDescription(
        "Publish message on the MQTT broker.",
        "Statement",
        "TOPIC:String; CONNECTION:Enum; MESSAGE:String|Number|Boolean",
        "<block type=\"pb_mqtt_publish_con\"><field name=\"CONNECTION\">eIvlc3SHUiw4ZBTKXi0HrWN3jyw=</field><field name=\"TYPE\">DEFAULT</field><value name=\"TOPIC\"><block type=\"text_2\"><field name=\"TEXT\">sampleco/api/v1/msg/alpha</field></block></value><value name=\"MESSAGE\"><block type=\"text_join\" ITEMS=\"5\"><value name=\"ADD0\"><block type=\"text_2\"><field name=\"TEXT\">{\"capCode\": \"</field></block></value><value name=\"ADD1\"><block type=\"text_trim\"><field name=\"MODE\">BOTH</field><value name=\"TEXT\"><block type=\"pb_get_listitem_column_index\" data=\"False~True\"><field name=\"LIST\">List_Receiver</field><field name=\"COLUMN\">ReceiverNumber</field><value name=\"INDEX\"><block type=\"variables_get\" data=\"i~Number\"><field name=\"VAR\" variabletype=\"Number\">r</field></block></value></block></value></block></value><value name=\"ADD2\"><block type=\"text_2\"><field name=\"TEXT\">\",\"msgText\": \"</field></block></value><value name=\"ADD3\"><block type=\"text_join\" ITEMS=\"3\"><value name=\"ADD0\"><block type=\"pb_get_listitem_column_index\" data=\"False~True\"><field name=\"LIST\">List_Buttons</field><field name=\"COLUMN\">Workplace</field><value name=\"INDEX\"><block type=\"variables_get\" data=\"i~Number\"><field name=\"VAR\" variabletype=\"Number\">i</field></block></value></block></value><value name=\"ADD1\"><block type=\"text_2\"><field name=\"TEXT\"> - </field></block></value><value name=\"ADD2\"><block type=\"pb_get_listitem_column\" data=\"true~false\"><field name=\"LIST\">DF_Press</field><field name=\"COLUMN\">StatusText</field><field name=\"INDEX\">FIRST</field></block></value></block></value><value name=\"ADD4\"><block type=\"text_2\"><field name=\"TEXT\">\"}</field></block></value></block></value></block>"
        )]
    public class PBMqttPublishWithConnectionBlock : Block
    {
        // This constructor takes no data and calls the base constructor without it, unlike the
        // other blocks here.
        public PBMqttPublishWithConnectionBlock(Workspace workspace, string typeName, string id)
            : base(workspace, typeName, id)
        {
            // The connection set feeds both the validity flag and the CONNECTION dropdown.
            var connections = ConnectionHelper.GetMqttConnections();
            if (connections == null || connections.Count == 0)
            {
                SetIsValid(false);
            }

            AppendValueInput("TOPIC")
                .SetCheck("String")
                .AppendField(Loc("_General_ForConnection"))
                .AppendFieldDropdown(connections, "CONNECTION")
                .AppendField(Loc("_General_Publish_1"))
                .AppendFieldDropdown(new OptionList { { Loc("_General_Default"), "DEFAULT" }, { Loc("_General_Retain"), "RETAIN" } }, "TYPE")
                .AppendField(Loc("_General_WithTopic"));

            AppendValueInput("MESSAGE")
                .SetCheck("String", "Number", "Boolean")
                .AppendField(Loc("_General_AndMessage"));

            SetColour(BlocksHueFunctions, false);
            SetPreviousStatement(true);
            SetNextStatement(true);
            SetToolTip(Loc("_General_PublishMessageOnTheMQTTBroker_"));
        }

        public override CodeInfo GenerateCode()
        {
            var connectionId = (string)GetFieldValue("CONNECTION");
            // The suffix is computed before the empty-id check but is used only when a connection
            // is set.
            var retain = (string)GetFieldValue("TYPE") == "RETAIN" ? "retain" : string.Empty;
            var topic = Lua.ValueToCode(this, "TOPIC", Order.Atomic) ?? "''";
            var message = Lua.ValueToCode(this, "MESSAGE", Order.Atomic) ?? "''";
            // With connection id X and RETAIN, the output is
            // connections.getfromid('X').publishretain(<topic>, <message>); an empty id yields a
            // Lua comment line instead.
            return connectionId.IsNullOrEmpty() ? "-- !!! The block lacks the connection !!!\n" : $"connections.getfromid('{connectionId}').publish{retain}({topic}, {message})\n";
        }

        protected override bool ValidateCore()
        {
            // Validates the selected id against the MQTT connections, independently of the
            // constructor's check that any connection exists.
            return ValidationHelper.IsMqttConnectionValid((string)GetFieldValue("CONNECTION"));
        }
    }
}
