/*
 * Defines the four severity levels passed to message dialogs and confirmations.
 */
using System.Windows;
using Obdenix.Configurator.Services;
using Swm = System.Windows.Media;
using Swmi = System.Windows.Media.Imaging;

namespace Obdenix.Configurator.Windows
{
    public enum MessageSeverity { Info, Warning, Error, Success }
}
