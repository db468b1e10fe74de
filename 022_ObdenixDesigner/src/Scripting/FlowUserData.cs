/*
 * Exposes one flow's ID and Name to scripts, together with Start, Load and Reload. Load and Reload
 * both delegate to Start.
 */
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.DataModels;
using ExtensionKit = Obdenix.ExtensionKit;

namespace Obdenix.Designer.Scripting
{
    /// <summary>
    /// FlowUserData to handle Start() of other droplets.
    /// </summary>
    public class FlowUserData : DynamicUserData<FlowInfo>
    {
        [MoonSharpVisible(true)]
        public string ID => Value.ID.ToString();

        [MoonSharpVisible(true)]
        public string Name => Value.Name;

        public FlowUserData(FlowInfo flow) : base(flow)
        {
        }

        [MoonSharpVisible(true)]
        public void Start()
        {
            // A wrapper with no flow makes Start, and through it Load and Reload, raise
            // MessageException.
            if (Value == null)
            {
                throw new MessageException("No flow found to start.");
            }
        }

        [MoonSharpVisible(true)]
        public void Load()
        {
            Start();
        }

        [MoonSharpVisible(true)]
        public void Reload()
        {
            Start();
        }
    }
}
