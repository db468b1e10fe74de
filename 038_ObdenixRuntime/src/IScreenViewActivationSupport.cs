using NLog;
using Obdenix.Common;
using Obdenix.Runtime.Controls;
using System.Windows.Controls;

namespace Obdenix.Runtime
{
    /// <summary>
    /// Signal and SignalEnd come as a pair that marks the start and end of an activation.
    /// </summary>
    internal interface IScreenViewActivationSupport
    {
        void Signal();
        void SignalEnd();
    }
}
