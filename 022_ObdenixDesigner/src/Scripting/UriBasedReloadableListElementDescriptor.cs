/*
 * Binds URI-based reloadable list elements to Lua. The descriptor passes a name and a read-only
 * flag, false unless given, to its base. The concrete user data only fixes the generic type
 * argument. The generic base adds Uri, UserName and Password properties that scripts can see: Uri
 * reads a localized resource string, the other two read empty strings, and every setter discards
 * what scripts assign.
 */
using Obdenix.Localization;
using Obdenix.Designer.DataModels;
using System;
using System.Net.Http;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using MoonSharp.Interpreter.Interop.StandardDescriptors.HardwiredDescriptors;

namespace Obdenix.Designer.Scripting
{
    internal class UriBasedReloadableListElementDescriptor
        : ListElementBaseDescriptor<UriBasedReloadableListElementInfo, UriBasedReloadableListElementUserData>
    {
        public UriBasedReloadableListElementDescriptor(string name)
            : this(name, false)
        {
        }

        public UriBasedReloadableListElementDescriptor(string name, bool isReadOnly)
            : base(name, isReadOnly)
        {
        }
    }

    /// <summary>
    /// Class that provides access to URI based reloadable list elements.
    /// </summary>
    [MoonSharpUserData]
    internal class UriBasedReloadableListElementUserData : UriBasedReloadableListElementUserData<UriBasedReloadableListElementInfo>
    {
        public UriBasedReloadableListElementUserData(UriBasedReloadableListElementInfo value) : base(value)
        {
        }
    }

    /// <summary>
    /// Class that provides access to uri based <code>DataListElement</code> by providing <code>reload</code> function.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    internal abstract class UriBasedReloadableListElementUserData<T> : ReloadableListElementUserData<T>
        where T : UriBasedReloadableListElementInfo
    {
        [MoonSharpVisible(true)]
        public string Uri
        {
            get => ResourcesHelper.GetValue("_General_Https_obdenix_com_en_");
            // Because a setter exists, scripts can assign to the property; the assignment succeeds
            // but leaves the value read back unchanged.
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

        public UriBasedReloadableListElementUserData(T value)
            : base(value)
        {
        }
    }
}
