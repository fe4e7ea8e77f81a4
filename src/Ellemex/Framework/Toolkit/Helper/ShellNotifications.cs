using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Ellemex.Framework.Toolkit.Helper
{
    /// <summary>
    /// Registers a window for the shell's media notifications. The shell posts them as message
    /// WM_SHNOTIFY (0x0501) with wParam pointing to a SHNOTIFYSTRUCT and the event in lParam.
    /// </summary>
    public class ShellNotifications
    {
        #region native types
        const uint WM_SHNOTIFY = 0x0501;

        /// <summary>
        /// Shell folders a registration can watch.
        /// </summary>
        public enum CSIDL
        {
            CSIDL_DESKTOP = 0
        }

        /// <summary>
        /// Shell change events.
        /// </summary>
        [Flags]
        public enum SHCNE : uint
        {
            SHCNE_MEDIAINSERTED = 0x20,
            SHCNE_MEDIAREMOVED = 0x40
        }

        /// <summary>
        /// The two item id lists a notification carries.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SHNOTIFYSTRUCT
        {
            public IntPtr dwItem1;
            public IntPtr dwItem2;
        }

        [StructLayout(LayoutKind.Sequential)]
        struct SHChangeNotifyEntry
        {
            public IntPtr pIdl;
            [MarshalAs(UnmanagedType.Bool)]
            public bool fRecursive;
        }

        // SHChangeNotifyRegister sources: interrupt level and shell level events
        const int SHCNRF_InterruptLevel = 0x0001;
        const int SHCNRF_ShellLevel = 0x0002;

        [DllImport("shell32.dll")]
        static extern uint SHChangeNotifyRegister(IntPtr hwnd, int fSources, SHCNE fEvents, uint wMsg, int cEntries, ref SHChangeNotifyEntry pfsne);

        [DllImport("shell32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        static extern bool SHChangeNotifyDeregister(uint ulID);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        static extern bool SHGetPathFromIDListW(IntPtr pidl, StringBuilder pszPath);

        [DllImport("shell32.dll")]
        static extern int SHGetSpecialFolderLocation(IntPtr hwndOwner, CSIDL nFolder, out IntPtr ppidl);
        #endregion

        uint _notifyId;
        IntPtr _folderPidl;

        /// <summary>
        /// Registers hWnd for media insertion and removal below the given folder. Returns the
        /// registration id, 0 when the shell refused it.
        /// </summary>
        public ulong RegisterChangeNotify(IntPtr hWnd, CSIDL folder, bool recursively)
        {
            if (SHGetSpecialFolderLocation(hWnd, folder, out _folderPidl) != 0)
            {
                Logger.Error("ShellNotifications.RegisterChangeNotify", "Could not locate folder " + folder);
                return 0;
            }
            var entry = new SHChangeNotifyEntry { pIdl = _folderPidl, fRecursive = recursively };
            _notifyId = SHChangeNotifyRegister(
                hWnd,
                SHCNRF_InterruptLevel | SHCNRF_ShellLevel,
                SHCNE.SHCNE_MEDIAINSERTED | SHCNE.SHCNE_MEDIAREMOVED,
                WM_SHNOTIFY,
                1,
                ref entry);
            return _notifyId;
        }

        /// <summary>
        /// Ends the registration made by RegisterChangeNotify.
        /// </summary>
        public void UnregisterChangeNotify()
        {
            if (_notifyId != 0)
            {
                SHChangeNotifyDeregister(_notifyId);
                _notifyId = 0;
            }
            if (_folderPidl != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(_folderPidl);
                _folderPidl = IntPtr.Zero;
            }
        }

        /// <summary>
        /// The file system path of an item id list, empty when it has none.
        /// </summary>
        public static string GetPathFromPidl(IntPtr pidl)
        {
            var path = new StringBuilder(260);
            if (!SHGetPathFromIDListW(pidl, path))
            {
                return string.Empty;
            }
            return path.ToString();
        }
    }
}
