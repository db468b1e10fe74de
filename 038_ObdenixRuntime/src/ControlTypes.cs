namespace Obdenix.Runtime
{
    internal enum ControlTypes
    {
        /// <summary>
        /// Kinds of simple visual element that a panel can create.
        /// </summary>
        Image,
        TextBlock,
        Rectangle,
    }
}
