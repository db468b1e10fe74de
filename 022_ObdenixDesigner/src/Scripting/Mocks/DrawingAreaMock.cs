using Obdenix.Designer.Core;

namespace Obdenix.Designer.Scripting.Mocks;

internal class DrawingAreaMock : FrameworkElementMock
{
    [MockDisplay("Loc _General_Active")]
    public bool IsActive { get; set; }
    
    [MockDisplay("Loc DrawingArea_ShowColors")]
    public bool ShowColors { get; set; }

    
    [MockDisplay("Loc DrawingArea_ShowThickness")]
    public bool ShowThickness { get; set; }
    
    [MockDisplay("Loc DrawingArea_ShowActiviate")]
    public bool ShowActivate { get; set; }
    
    [MockDisplay("Loc DrawingArea_ShowClear")]
    public bool ShowClear { get; set; }

    [MockDisplay("Loc DrawingArea_Thickness")]
    public int Thickness { get; set; }
    
    [MockDisplay("Loc _General_Color_1")]
    [MockListValues(ValueList = new[]{ "Black", "White", "Red", "Green", "Blue", "Orange" })]
    public string Color { get; set; }

    /// <summary>
    /// The snippet inserts clear(), and the method body does nothing.
    /// </summary>
    [MockMethodSnippet("Loc _General_Clear", "Loc _General_Clear", "clear()")]
    public void Clear()
    {
    }
}
