/*
 * A list element that is configured from XML with an address, a port and variables. Each reload
 * reads one word per variable over a new Plc connection and publishes a single row whose columns
 * are looked up by variable name. WriteValueAsync opens its own connection for a one-word write.
 * Validate requires an address and at least one variable.
 */
using Obdenix.Common;
using Obdenix.Common.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Net;
using System.Threading.Tasks;
using System.Xml.Linq;
using Obdenix.Slmp;
using Obdenix.SlmpNet462;

namespace Obdenix.Runtime.Mitsubishi
{
    public class MitsubishiListElement : ReloadableListElement
    {
        public IPAddress IpAddress { get; set; }

        public ushort Port { get; set; }

        public MitsubishiVariableElementCollection Variables { get; set; }


        /// <summary>
        /// Each reload opens and disposes its own connection; nothing is kept between calls.
        /// </summary>
        protected override async Task<bool> ReloadOverrideAsync(Guid? flowId = null)
        {
            using (Plc plc = new Plc())
            {
                await plc.InitAsync(IpAddress, Port).ConfigureAwait(false);

                var results = new Dictionary<string, ushort>();

                foreach (var variable in Variables)
                {
                    try
                    {
                        // Requests one word at the variable's location and address, and only
                        // values[0] is used.
                        var request = Request.CreateReadRequest(variable.MemLocation, variable.Address, 1);

                        var values = await plc.SendRequestAsync(request).ConfigureAwait(false);

                        // Results are keyed by variable name. A duplicate name makes Add throw,
                        // and the catch turns that into a false return, the same as a read
                        // failure.
                        results.Add(variable.Name, values[0]);
                    }
                    catch (Exception)
                    {
                        // Returning here leaves Items as it was, so a failed read keeps the
                        // previous rows.
                        return false;
                    }
                }

                var newObjectCollection = new ObjectElementCollection();


                try
                {
                    // overtake variables
                    var objEle = new ObjectElement();
                    foreach (var column in Columns)
                    {
                        // Each column's ElementName must equal a variable Name. A missing one
                        // throws KeyNotFoundException, which is caught below; Items then becomes
                        // an empty collection while the method still returns true.
                        objEle.Add(column.CreateProperty(results[column.ElementName]));
                    }

                    newObjectCollection.Add(objEle);
                }
                catch (System.Exception ex)
                {
                    Log.Error(ex);
                }

                Items = newObjectCollection;
            }

            return true;
        }

        protected override void Validate()
        {
            if (IpAddress == null)
            {
                throw new InvalidOperationException("No IpAddress found.");
            }

            if (Variables.Count <= 0)
            {
                throw new InvalidOperationException("No Variables to read.");
            }
        }

        public override void LoadDataFromXml(XElement element)
        {
            base.LoadDataFromXml(element);

            foreach (var elementSibling in element.Elements())
            {
                // Child names are matched case-sensitively and unknown children are ignored;
                // without a Port child, Port stays 0.
                if (elementSibling.Name.LocalName.Equals("IpAddress"))
                {
                    IpAddress = IPAddress.Parse(elementSibling.Value);
                }
                else if (elementSibling.Name.LocalName.Equals("Port"))
                {
                    // The Port text must be an integer from 0 to 65535, or ushort.Parse throws.
                    Port = ushort.Parse(elementSibling.Value, NumberStyles.Integer, CultureInfo.InvariantCulture);
                }
                else if (elementSibling.Name.LocalName.Equals("Variables"))
                {
                    Variables = MitsubishiVariableElementCollection.FromXml(elementSibling);
                }
            }
        }

        public static MitsubishiListElement FromXml(XElement element)
        {
            return FromXml<MitsubishiListElement>(new MitsubishiListElement(), element, "MitsubishiList");
        }

        public async Task WriteValueAsync(MemLocation loc, uint address, ushort value)
        {
            using (Plc plc = new Plc())
            {
                // The request is built before connecting, and failures in InitAsync or
                // SendRequestAsync propagate to the caller.
                var request = Request.CreateWriteRequest(loc, address, 1, new List<ushort>() {value});
                await plc.InitAsync(IpAddress, Port).ConfigureAwait(false);
                await plc.SendRequestAsync(request).ConfigureAwait(false);
            }
        }
    }
}
