/*
 * Declares the shell32 and user32 calls for reading a path's type name and icon, and for freeing
 * that icon. SHGetFileInfo fills a caller-supplied SHFILEINFO passed by ref, and any icon handle
 * it returns must later go to DestroyIcon.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using Microsoft.Win32.SafeHandles;

namespace Ellemex.Framework.Burn.BurnAPIModel
{
    /// <summary>
    /// Class containing the P/Invokes from the NativeMethods class
    /// </summary>
    internal static class NativeMethods
    {
        #region Structure
        /// <summary>
        /// The Unicode CharSet here and on SHGetFileInfo must agree, so the inline string buffers
        /// marshal as UTF-16 at the sizes the native function expects.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct SHFILEINFO
        {
            /// <summary>
            /// Filled only when an icon flag is requested, and the caller then owns the handle.
            /// </summary>
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            /// <summary>
            /// ByValTStr with SizeConst gives fixed inline character arrays, which keeps the struct
            /// size equal to the native layout.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = NativeConstants.MAX_PATH)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        };

        #endregion

        #region Functions

        /// <summary>
        /// A zero return means failure, and cbFileInfo must be the marshalled size of sfi.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr SHGetFileInfo(
            string pszPath,
            uint dwFileAttributes,
            ref SHFILEINFO sfi,
            uint cbFileInfo,
            uint uFlags);

        /// <summary>
        /// Frees an icon handle, such as the one SHGetFileInfo hands back with SHGFI_ICON.
        /// </summary>
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool DestroyIcon(IntPtr hIcon);
        #endregion
    }
}
