using Obdenix.ViewElementLib.ViewElement.Cache;

namespace Obdenix.Runtime.Controls
{
    namespace Obdenix.Runtime.Controls
    {
        public partial class RecorderControl
        {

        }
    }
}
