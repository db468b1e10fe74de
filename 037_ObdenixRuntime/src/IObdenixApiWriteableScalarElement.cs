/*
 * Applies a data instruction set to a writeable scalar element asynchronously, with support for
 * cancellation.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Obdenix.Runtime
{
    public interface IObdenixApiWriteableScalarElement
    {
        Task ExecuteInstructionSetAsync(ObdenixDataInstructionSet instructionSet, CancellationToken cancellationToken);
    }
}
