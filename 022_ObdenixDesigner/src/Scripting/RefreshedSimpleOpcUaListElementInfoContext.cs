/*
 * Extends the refresh event with an array of titles, empty when created, and a check for a single
 * title; the base constructor runs first, so ArgName is also "e" here.
 */
using MoonSharp.Interpreter.Interop;
using System.ComponentModel;

namespace Obdenix.Designer.Scripting
{
    internal class RefreshedSimpleOpcUaListElementInfoContext : RefreshedOpcUaListElementInfoContext
    {
        [MoonSharpVisible(true)]
        [Description("An array of all refreshed titles (use index \"i\" to select a title)")]
        public string[] Titles { get; }

        public RefreshedSimpleOpcUaListElementInfoContext()
        {
            this.Titles = [];
        }

        [MoonSharpVisible(true)]
        [Description("A method to check if a specific title is refreshed")]
        public bool IsTitleRefreshed(string topic)
        {
            return true;
        }
    }
}
