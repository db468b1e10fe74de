using Obdenix.Controls.Designer.Core;
using Obdenix.Runtime.Scripting;

namespace Obdenix.Runtime.Controls
{
}
