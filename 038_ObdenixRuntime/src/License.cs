using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Newtonsoft.Json.Linq;
using NLog;
using Obdenix.Common;
using Obdenix.ExtensionKit;
using Obdenix.Runtime.Controls;
using System.Collections.Concurrent;
using System.IO.Compression;
using System.IO.Ports;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using System.Windows;

namespace Obdenix.Runtime
{
    /// <summary>
    /// BadLicense is -1 and None is 0, so any value above zero is an actual licence type. The
    /// members after None are numbered 1 to 5 in the order written, so reordering them changes the
    /// stored values.
    /// </summary>
    public enum License { BadLicense = -1, None = 0, Professional, Enterprise, Temporary, Basic, Community };
}
