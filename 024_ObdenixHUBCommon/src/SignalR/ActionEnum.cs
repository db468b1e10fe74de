/*
 * Five change kinds with explicit values 0 to 4; Delete is 1 and Add is 2.
 */
namespace Obdenix.HUB.Common.SignalR;

public enum ActionEnum
{
    Update = 0,
    Delete = 1,
    Add = 2,
    Clear = 3,
    StructureChanged = 4
}
