namespace Ellemex.Framework.Burn.BurnAPIModel
{
    /// <summary>
    /// Windows constants for the P/Invokes in NativeMethods.
    /// </summary>
    internal static class NativeConstants
    {
        public const int MAX_PATH = 260;

        // SHGetFileInfo flags
        public const uint SHGFI_TYPENAME = 0x400;
        public const uint SHGFI_ICON = 0x100;
        public const uint SHGFI_SMALLICON = 0x1;
    }
}
