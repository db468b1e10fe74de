using Obdenix.Runtime.Scripting;

namespace Obdenix.Runtime.Controls
{
}
