/*
 * Base type for every connection kind. It carries a runtime Id and records its concrete type name,
 * so the serialized JSON names the subclass.
 */
using Newtonsoft.Json;

using System.Threading.Tasks;

namespace Obdenix.Runtime.ConnectionManager
{
    public class Connection : DataElement
    {
        private string _id;
        [JsonIgnore]
        public string Id
        {
            get { return _id; }
            set { SetProperty(value ?? string.Empty, ref _id, nameof(Id)); }
        }

        [JsonProperty]
        public string ElementTypeName { get; private set; }

        public Connection()
        {
            // GetType gives the runtime subclass, so a ModbusConnection stores
            // "Obdenix.Runtime.ConnectionManager.ModbusConnection". The private setter still lets
            // Json.NET fill the property through JsonProperty.
            ElementTypeName = GetType().FullName;
            Id = string.Empty;
        }

        protected override async Task SetupOverrideAsync()
        {
            await base.SetupOverrideAsync().ConfigureAwait(false);
        }

        protected override async Task CleanupOverrideAsync()
        {
            await base.CleanupOverrideAsync().ConfigureAwait(false);
        }
    }
}
