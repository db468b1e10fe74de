using Obdenix.Common;

namespace Obdenix.Runtime
{
}
