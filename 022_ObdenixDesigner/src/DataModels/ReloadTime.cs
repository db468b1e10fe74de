/*
 * Holds one time of day as hour, minute and second.
 */
namespace Obdenix.Designer.DataModels
{
    internal class ReloadTime
    {
        public int Hour { get; set; }

        public int Minute { get; set; }

        public int Second { get; set; }
    }
}
