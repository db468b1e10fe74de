/*
 * Plain data holder for an icon, holding a name, XAML markup, script text and a settable delegate.
 */
using System;
using System.Diagnostics;

namespace Obdenix.Runtime
{
    [DebuggerDisplay("{Name} - {Caption}")]
    internal class IconMetadata
    {
        public string Xaml { get; set; }
        public string Name { get; set; }
        public string Script { get; set; }
        public Delegate ScriptDelegate { get; set; }
    }
}
