/*
 * Converts an edge ADC change event into a read-only snapshot that scripts can query.
 * CreateFromPropertyChangedEventArgs copies the event's port array and connection state into a
 * context object, then wraps it in user data whose Name and Port1 to Port4 members MoonSharp
 * exposes. Missing ports fall back to one shared default port, and missing connection data leaves
 * the context's connected-but-unchanged default in place.
 */
using MoonSharp.Interpreter.Interop;

namespace Obdenix.Runtime.Scripting
{
    public class RefreshedEdgeAdcListElementContext
    {
        public string Name { get; set; }
        public RefreshedEdgeConnectionData Connection { get; set; }
        public RefreshedEdgeAdcPortData[] Ports { get; set; }

        public RefreshedEdgeAdcListElementContext(string name)
        {
            Name = name;
            // Default kept when the event carries no connection data: reported as connected, with
            // no change.
            Connection = new RefreshedEdgeConnectionData(true, false);
            Ports = null;

        }
    }
    public class RefreshedEdgeAdcListElementUserData : ComplexElementUserData<RefreshedEdgeAdcListElementContext>
    {
        /// <summary>
        /// Shared by every user data instance; its null voltage makes IsEnabled true, and Changed
        /// is false.
        /// </summary>
        private static RefreshedEdgeAdcPortData _defaultPort = new RefreshedEdgeAdcPortData(null, null, false);

        public static RefreshedEdgeAdcListElementUserData CreateFromPropertyChangedEventArgs(string name,
            EdgeAdcPropertyChangedEventArgs args)
        {
            var context = new RefreshedEdgeAdcListElementContext(name);

            // The connection-only event constructor sets EdgePorts to null, so Ports stays null
            // and every PortN getter returns the default.
            if (args.EdgePorts != null)
            {
                context.Ports = new RefreshedEdgeAdcPortData[args.EdgePorts.Length];
                for (var i = 0; i < args.EdgePorts.Length; ++i)
                {
                    context.Ports[i] =
                        new RefreshedEdgeAdcPortData(
                            args.EdgePorts[i].Voltage,
                            args.EdgePorts[i].Value, 
                            args.EdgePorts[i].Changed);
                }
            }

            if (Equals(args.Connection, null) == false)
            {
                context.Connection = new RefreshedEdgeConnectionData(
                    args.Connection.IsConnected,
                    args.Connection.StateChanged);
            }


            return new RefreshedEdgeAdcListElementUserData(context);
        }

        [MoonSharpVisible(true)] public string Name => Value.Name;

        public RefreshedEdgeConnectionData Connection => Value.Connection;

        [MoonSharpVisible(true)]
        public RefreshedEdgeAdcPortData Port1 => Value.Ports?[0] ?? _defaultPort;

        [MoonSharpVisible(true)]
        public RefreshedEdgeAdcPortData Port2 => Value.Ports?[1] ?? _defaultPort;

        [MoonSharpVisible(true)]
        public RefreshedEdgeAdcPortData Port3 => Value.Ports?[2] ?? _defaultPort;

        [MoonSharpVisible(true)]
        public RefreshedEdgeAdcPortData Port4 => Value.Ports?[3] ?? _defaultPort;

        private RefreshedEdgeAdcListElementUserData(RefreshedEdgeAdcListElementContext context) : base(context)
        {
            // The member cache refresh is skipped when CachedMembersUsed is already set; the cache
            // key below is the type name, so it does not vary per instance.
            if (CachedMembersUsed == false)
                UpdateMemberCache();
        }

        protected override string GetCacheKey() => GetType().Name ?? "";

    }
    public class RefreshedEdgeAdcPortData
    {
        [MoonSharpVisible(true)] public double? Voltage { get; }
        [MoonSharpVisible(true)] public double? Value { get; }
        [MoonSharpVisible(true)] public bool Changed { get; }
        /// <summary>
        /// A port counts as enabled unless its voltage is negative: null or 0.0 gives true, and
        /// -1.0 gives false.
        /// </summary>
        [MoonSharpVisible(true)] public bool IsEnabled => Voltage == null || Voltage >= 0;

        public RefreshedEdgeAdcPortData(double? voltage, double? value, bool changed)
        {
            Voltage = voltage;
            Value = value;
            Changed = changed;
        }
    }
    
    public class RefreshedEdgeConnectionData
    {
        [MoonSharpVisible(true)] public bool Connected { get; }
        [MoonSharpVisible(true)] public bool Changed { get; }

        public RefreshedEdgeConnectionData(bool connected, bool changed)
        {
            Connected = connected;
            Changed = changed;
        }
    }
}
