namespace Obdenix.Designer.SyntaxEditor.Generated
{
    using System.CodeDom.Compiler;
    using ActiproSoftware.Text;

    /// <summary>
    /// Represents a provider responsible for retrieving example text for a language.
    /// </summary>
    [GeneratedCode("LanguageDesigner", "23.1.4.0")]
    public class LuaExampleTextProvider : IExampleTextProvider
    {
        /// <summary>
        /// Gets the example text for the language, or <c>null</c> if none is available.
        /// </summary>
        public string ExampleText
        {
            get
            {
                return "function test()\r\nend";
            }
        }
    }
}
