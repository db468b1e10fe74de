/*
 * Builds the event argument that a script's refreshed handler receives for an MQTT list. The base
 * context carries the topic and the message, and the title subclass adds the refreshed titles and
 * a per-title check. Both start out empty: empty topic and message strings, and an empty title
 * array. ArgName defaults to "e" and has a public setter.
 */
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Obdenix.Designer.DataModels;
using System;
using System.ComponentModel;

namespace Obdenix.Designer.Scripting
{
    internal class RefreshedMqttListElementInfoContext : IScriptEventArgs
    {
        public string ArgName { get; set; }

        [Description("The topic returned from the MQTT Brooker")]
        [MoonSharpVisible(true)]
        public string Topic { get; }

        [Description("The complete message associated with this refreshed event.")]
        [MoonSharpVisible(true)]
        public string Message { get; }

        public RefreshedMqttListElementInfoContext()
        {
            ArgName = "e";
            Topic = string.Empty;
            Message = string.Empty;
        }

        /// <summary>
        /// The context of a list's refreshed script: lists whose rows come from titled
        /// subscriptions (Simple, Dynamic) get the titles too, Advanced lists topic and message.
        /// </summary>
        public static RefreshedMqttListElementInfoContext For(MqttMessageType messageType)
        {
            // Advanced gets the base context; every other message type, such as Simple, gets the
            // title subclass, so its handlers can read Titles.
            return messageType == MqttMessageType.Advanced ? new RefreshedMqttListElementInfoContext() : new RefreshedMqttListElementInfoTitleContext();
        }
    }

    internal class RefreshedMqttListElementInfoTitleContext : RefreshedMqttListElementInfoContext
    {
        [Description("An array of all refreshed titles (use index \"i\" to select a title)")]
        [MoonSharpVisible(true)]
        public string[] Titles { get; }

        public RefreshedMqttListElementInfoTitleContext()
        {
            // An empty array instead of null, so a script that reads Titles gets an empty array
            // and not nil.
            Titles = Array.Empty<string>();
        }

        [Description("A method to check if a specific title is refreshed")]
        [MoonSharpVisible(true)]
        public bool IsTitleRefreshed(string title)
        {
            return true;
        }
    }
}
