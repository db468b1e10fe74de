/*
 * Treats a CodeInfo as empty only when its Text exists and has length zero; a null value or a null
 * Text gives false.
 */
namespace Obdenix.BuildingBlocks
{
    public static class CodeInfoExtensions
    {
        #region Methods

        public static bool IsEmpty(this CodeInfo value)
        {
            return value?.Text?.Length == 0;
        }
        #endregion
    }
}
