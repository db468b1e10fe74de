using Obdenix.Designer.Core;

namespace Obdenix.Designer.Scripting.Mocks
{
    abstract class FrameworkElementMock
    {
        /// <summary>
        /// Gets or sets the unique ID of this Obdenix control
        /// </summary>
        [MockBlockPropertyOrder(1000)]
        [MockDisplay("Loc _General_Name")]
        [MockMemberIgnore]
        public string Name { get; }

        /// <summary>
        /// Gets or sets the width of the control
        /// </summary>
        [MockDisplay("Loc _General_Width")]
        public double Width { get; set; }

        /// <summary>
        /// Gets or sets the height of the control
        /// </summary>
        [MockDisplay("Loc _General_Height")]
        public double Height { get; set; }

        /// <summary>
        /// Gets or sets the control's Y coordinate in the parent container
        /// </summary>
        [MockDisplay("Loc _General_Top")]
        public double Top { get; set; }

        /// <summary>
        /// Gets or sets the control's X coordinate in the parent container
        /// </summary>
        [MockDisplay("Loc _General_Left")]
        public double Left { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the control is set to visible
        /// </summary>
        [MockMemberIgnore, MockBlockMemberIgnore]
        public VisibilityMock Visibility { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the control is visible
        /// </summary>
        [MockDisplay("Loc _General_IsVisible")]
        public bool IsVisible { get; set; }

        /// <summary>
        /// Name has no setter, so this constructor is the only place it is set; it starts as an
        /// empty string, never null.
        /// </summary>
        public FrameworkElementMock()
        {
            Name = string.Empty;
        }

        /// <summary>
        /// Default for index lookups from MoonSharp scripts: any name a derived class does not
        /// handle ends in a script runtime error naming the missing field or function.
        /// </summary>
        public virtual MoonSharp.Interpreter.DynValue GetDirectIndex(MoonSharp.Interpreter.Script script, string index)
        {
            throw new MoonSharp.Interpreter.ScriptRuntimeException($"The field or function '{index}' does not exist.");
        }

        /// <summary>
        /// Show an animation - If you have multiple animations step1.Animate(), step2.Animate() only the last step1.Animate() is shown.
        /// After that the slide animation from step1 to step2 is shown
        /// </summary>
        [MockMemberOrder(9000)]
        [MockMethodSnippet()]
        public void Animate()
        {
        }
    }
}
