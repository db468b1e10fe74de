/*
 * A ValueCollection of Block that converts implicitly to a Block array, giving null for a null
 * collection.
 */
using System.Runtime.CompilerServices;

namespace Obdenix.BuildingBlocks;

public class BlockCollection : ValueCollection<Block>
{
    public static implicit operator Block[](BlockCollection blocks) => blocks?.ToArray();
}
