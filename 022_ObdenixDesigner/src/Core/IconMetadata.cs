/*
 * A plain, mutable data holder for an icon: its XAML, name, script text and a delegate. No value
 * is validated.
 */
namespace Obdenix.Designer.Core
{
    using System;
    using System.Diagnostics;

    [DebuggerDisplay("{" + nameof(Name) + "} - {Caption}")]
    internal class IconMetadata
    {
        #region Properties

        public string Xaml { get; set; }

        public string Name { get; set; }

        public string Script { get; set; }

        public Delegate ScriptDelegate { get; set; }

        #endregion
    }
}
