
namespace Obdenix.Runtime.Controls
{
        public partial class RecorderControl
        {

        }
    }
