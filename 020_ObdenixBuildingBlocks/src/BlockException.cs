/*
 * Exception raised by block operations, such as BlockDragger finding its marker still connected.
 */
using System;

namespace Obdenix.BuildingBlocks 
{
    [Serializable]
    public class BlockException : Exception
    {
        public BlockException() { }
        public BlockException(string message) : base(message) { }
        public BlockException(string message, Exception innerException) : base(message, innerException) { }
    }
}
