/*
 * Holds the network address of a PLC (IP, rack and slot) as a connection entry and reads a list of
 * variables from it in one session. Every setter goes through SetProperty, so the base class sees
 * each change. CloneOverride creates an empty instance and CloneProperties copies the three
 * address values onto it. ReadVariables connects, reads the variables in order and disconnects in
 * its finally block, even when connecting or a read throws. Validate reports a blank IP, then runs
 * the base checks.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using System;
using System.ComponentModel;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.DataModels.Data;
using Obdenix.Designer.Views.ConnectionManager;

namespace Obdenix.Designer.ConnectionManager
{
    [DisplayName("Siemens S7")]
    [AssociatedDialog(typeof(EditS7ConnectionInfo))]
    [DisplayIcon("pb_datasource_siemens_s7")]
    class S7ConnectionInfo : ConnectionInfo
    {
        private string _ip;
        public string Ip
        {
            get => _ip;
            // A null IP is stored as empty, so ReadVariables and Validate never receive null from
            // this property.
            set => SetProperty(value ?? string.Empty, ref _ip);
        }

        private short _rack;
        public short Rack
        {
            get => _rack;
            set => SetProperty(value, ref _rack);
        }

        private short _slot;
        public short Slot
        {
            get => _slot;
            set => SetProperty(value, ref _slot);
        }

        /// <summary>
        /// A new entry uses rack 0 and slot 1. Its empty IP is what Validate flags until the user
        /// enters one.
        /// </summary>
        public S7ConnectionInfo()
        {
            Ip = string.Empty;
            Rack = 0;
            Slot = 1;
        }

        /// <summary>
        /// Returns each variable mapped to the value ReadVar gave for it. An item that compares
        /// equal to an earlier one makes Dictionary.Add throw ArgumentException, which also ends
        /// the session.
        /// </summary>
        public async Task<Dictionary<S7ListElementPrimitiveVariableInfo, object>> ReadVariables(S7ListElementPrimitiveVariableInfoCollection variables)
        {
            var results = new Dictionary<S7ListElementPrimitiveVariableInfo, object>();

            var plc = new S7.S7Control(Ip, Rack, Slot);
            try
            {
                await plc.ConnectOrThrowAsync();

                foreach (var item in variables)
                {
                    var datatype = item.Datatype;
                    var dbNum = item.DbNum;
                    var vartype = item.Vartype;
                    // Offset is text such as "12.3", and the part before the dot is the byte
                    // offset, so "12.3" gives 12. Non-numeric text makes int.Parse throw
                    // FormatException, which leaves the loop and still disconnects.
                    var offsetStr = item.Offset.Split('.')[0];
                    int offset = int.Parse(offsetStr);
                    // The bit part is read only for Bit; for any other type it is ignored and
                    // bit stays 0.
                    int bit = vartype == S7.VarType.Bit && item.Offset.Contains(".") ? int.Parse(item.Offset.Split('.')[1]) : 0;

                    var result = plc.ReadVar(datatype, vartype, dbNum, offset, bit);
                    // ReadVar returns either a value or an ErrorCode. Any code other than NoError
                    // aborts the whole read and names the variable. NoError itself is not an error
                    // here and is stored as that variable's result.
                    if (result is S7.ErrorCode)
                    {
                        var error = (S7.ErrorCode)result;
                        if (error != S7.ErrorCode.NoError)
                            throw new Common.Exceptions.MessageException($"Error for variable '{item.Name}' encountered: {Enum.GetName(typeof(S7.ErrorCode), error)}");
                    }

                    results.Add(item, result);
                }
            }
            finally
            {
                plc.Disconnect();
            }

            return results;
        }



        protected override object CloneOverride()
        {
            return new S7ConnectionInfo();
        }

        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<S7ConnectionInfo>(c =>
            {
                c.Ip = Ip;
                c.Rack = Rack;
                c.Slot = Slot;
            }));
        }

        public override void Validate(ValidationResultCollection messages)
        {
            // Only a blank IP is checked here. Rack and slot accept any short value.
            if (Ip.IsNullOrWhiteSpace())
            {
                messages.AddError(ResourcesHelper.GetValue("S7ConnectionInfo_IPEmpty"));
            }
            base.Validate(messages);
        }
    }
}
