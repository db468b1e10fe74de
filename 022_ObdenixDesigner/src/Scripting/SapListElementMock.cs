/*
 * Binds SapListElementInfo list elements into scripts. SapListElementDescriptor ties the element
 * info type to SapListElementUserData for the generic descriptor base. SapListElementUserData,
 * built on ReloadableListElementUserData, exposes connection and query properties to scripts.
 * GetConnection turns the element's connection into a SapConnectionUserData when that connection
 * is a SapDirectRfcConnectionInfo.
 */
using System;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.ViewModels;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;

namespace Obdenix.Designer.Scripting
{
    internal class SapListElementDescriptor : ListElementBaseDescriptor<SapListElementInfo, SapListElementUserData>
    {
        public SapListElementDescriptor(string name)
            : this(name, false)
        {
        }

        public SapListElementDescriptor(string name, bool isReadOnly)
            : base(name, isReadOnly)
        {
        }
    }

    internal class SapListElementUserData : ReloadableListElementUserData<SapListElementInfo>
    {
        [MoonSharpVisible(true)]
        public string Uri
        {
            // The value comes from ResourcesHelper under a fixed key, not from the wrapped
            // element.
            get => ResourcesHelper.GetValue("_General_Https_obdenix_com_en_");
            set { }
        }

        [MoonSharpVisible(true)]
        public string Client
        {
            get => string.Empty;
            set { }
        }

        [MoonSharpVisible(true)]
        public string UserName
        {
            get => string.Empty;
            set { }
        }

        [MoonSharpVisible(true)]
        public string Password
        {
            get => string.Empty;
            set { }
        }

        [MoonSharpVisible(true)]
        public string Language
        {
            get => string.Empty;
            set { }
        }

        [MoonSharpVisible(true)]
        public string EntitySet
        {
            get => string.Empty;
            set { }
        }

        [MoonSharpVisible(true)]
        public string AccessType
        {
            get => string.Empty;
            set { }
        }

        [MoonSharpVisible(true)]
        public string AppServer
        {
            get => string.Empty;
            set { }
        }

        [MoonSharpVisible(true)]
        public string SystemNumber
        {
            get => string.Empty;
            set { }
        }

        [MoonSharpVisible(true)]
        public string BridgeServer
        {
            get => string.Empty;
            set { }
        }

        [MoonSharpVisible(true)]
        public string XqlStatement
        {
            get => string.Empty;
            set { }
        }

        public SapListElementUserData(SapListElementInfo value) : base(value)
        {
        }

        /// <summary>
        /// The method is private, but MoonSharpVisible(true) still makes it callable from scripts.
        /// </summary>
        [MoonSharpVisible(true)]
        private DynValue GetConnection()
        {
            // The pattern match both checks the type and binds the variable. A null Connection or
            // any other connection type fails the match and throws a NullReferenceException with a
            // message instead of returning nil.
            if (Value.Connection is not SapDirectRfcConnectionInfo sapDirectRfcConnection)
            {
                throw new NullReferenceException("Could not access SAP connection.");
            }

            // Each call builds a new wrapper from the six connection fields. The arguments must
            // follow the constructor's order: appServer, systemNo, userName, password, language,
            // client.
            var result = UserData.Create(new SapConnectionUserData(sapDirectRfcConnection.AppServer, sapDirectRfcConnection.SystemNumber,
                sapDirectRfcConnection.UserName, sapDirectRfcConnection.Password, sapDirectRfcConnection.Language,
                sapDirectRfcConnection.Client));

            return result;
        }
    }
}
