/*
 * Variable change kinds, values 0 to 3; unlike ActionEnum, Add is 3 and Delete is 2.
 */
namespace Obdenix.HUB.Common.SignalR;

public enum VariableActionEnum
{
    ValueUpdate = 0,
    Update = 1,
    Delete = 2,
    Add = 3
}
