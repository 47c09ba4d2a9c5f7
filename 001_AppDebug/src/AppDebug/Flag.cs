/*
 * Compile-time constant switches for debug output, both set to false.
 */
namespace AppDebug
{
    /// <summary>
    /// DebugLog出力フラグ
    /// </summary>
    public static class Flag
    {
        /// <summary>
        /// Const, so callers embed this value when they are compiled.
        /// </summary>
        public const bool IsDebug = false;
        public const bool Window = false;
    }
}
