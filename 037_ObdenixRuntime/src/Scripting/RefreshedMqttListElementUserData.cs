using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using MQTTnet;
using Newtonsoft.Json.Linq;
using Obdenix.Common.Logging;
using System;
using System.Linq;

namespace Obdenix.Runtime.Scripting
{
    /// <summary>
    /// Context class for user data of refreshed MQTT items.
    /// </summary>
    public class RefreshedMqttListElementContext
    {
        /// <summary>
        /// Gets the titles referring items.
        /// </summary>
        /// <value>
        /// The titles.
        /// </value>
        public string[] Titles { get; }

        /// <summary>
        /// Gets the topic.
        /// </summary>
        /// <value>
        /// The topic.
        /// </value>
        public string Topic { get; }

        /// <summary>
        /// Gets the message.
        /// </summary>
        /// <value>
        /// The message.
        /// </value>
        public string Message { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="RefreshedMqttListElementContext"/> class.
        /// </summary>
        /// <param name="titles">The titles.</param>
        /// <param name="topic">The topic.</param>
        /// <param name="message">The message.</param>
        public RefreshedMqttListElementContext(string[] titles, string topic, string message)
        {
            // The arrays and strings are stored as given without checks, so any of them may be
            // null.
            Titles = titles;
            Topic = topic;
            Message = message;
        }
    }

    /// <summary>
    /// Encapsulates refreshed MQTT items in a user data class.
    /// </summary>
    public class RefreshedMqttListElementUserData : ComplexElementUserData<RefreshedMqttListElementContext>
    {
        /// <summary>
        /// Gets the titles referring items.
        /// </summary>
        /// <value>
        /// The titles.
        /// </value>
        [MoonSharpVisible(true)]
        public string[] Titles => Value.Titles;

        /// <summary>
        /// Gets the topic.
        /// </summary>
        /// <value>
        /// The topic.
        /// </value>
        [MoonSharpVisible(true)]
        public string Topic => Value.Topic;

        /// <summary>
        /// Gets the message.
        /// </summary>
        /// <value>
        /// The message.
        /// </value>
        [MoonSharpVisible(true)]
        public string Message => Value.Message;

        /// <summary>
        /// Initializes a new instance of the <see cref="RefreshedMqttListElementUserData"/> class.
        /// </summary>
        /// <param name="titles">The titles.</param>
        /// <param name="topic">The topic.</param>
        /// <param name="message">The message.</param>
        public RefreshedMqttListElementUserData(string[] titles, string topic, string message) 
            : this(new RefreshedMqttListElementContext(titles, topic, message))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RefreshedMqttListElementUserData"/> class.
        /// </summary>
        /// <param name="context">The context.</param>
        public RefreshedMqttListElementUserData(RefreshedMqttListElementContext context) : base(context)
        {
            // Members are built only for the first instance; later instances reuse the cached set
            // under the same key.
            if (!CachedMembersUsed)
                UpdateMemberCache();
        }

        /// <summary>
        /// Returns a key for caching the member descriptors of this type (which is always equal for all
        /// instances since the type descriptor is always equal).
        /// </summary>
        /// <returns>
        /// Returns a key for caching the member descriptors of this type.
        /// </returns>
        protected override string GetCacheKey()
        {
            // All instances share one cache key because the members do not depend on the context.
            return GetType().Name ?? "";
        }

        /// <summary>
        /// Determines whether the specified <paramref name="title"/> is contained in <see cref="Titles"/>.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <returns>
        ///   <c>true</c> if titles contains the specified title; otherwise, <c>false</c>.
        /// </returns>
        [MoonSharpVisible(true)]
        public bool IsTitleRefreshed(string title)
        {
            // A null Titles array counts as no refreshed titles and returns false; the comparison
            // is exact and case-sensitive.
            return Titles?.Contains(title) == true;
        }
    }
}
