using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Ellemex.Framework.Burn.BurnAPIModel
{
    /// <summary>
    /// Constants and native layouts for decoding WM_DEVICECHANGE notifications into drive letters.
    /// </summary>
    static class Win32APIWrapper
    {
        // Windows messages
        public const int WM_DEVICECHANGE = 0x0219; // device plugged or removed

        // WM_DEVICECHANGE message WPARAM values
        public const int DBT_DEVICEARRIVAL = 0x8000; // DBT_DEVICEARRIVAL lParam.DeviceType ( DEV_BROADCAST_HDR.dbcv_devicetype )
        /// <summary>
        /// Sent after a device or medium has been removed. As with arrival, lParam starts with a
        /// DEV_BROADCAST_HDR.
        /// </summary>
        public const int DBT_DEVICEREMOVECOMPLETE = 0x8004; // DBT_DEVICEREMOVECOMPLETE
        public const int DBT_DEVTYP_VOLUME = 0x00000002; // logical volume
        /// <summary>
        /// Bit in dbcv_flags that is set when the change concerns the media in a drive, not the
        /// drive itself.
        /// </summary>
        public const int DBTF_MEDIA = 0x0001;            // media comings and goings only
        public const int WS_POPUP = unchecked((int)0x80000000);

        /// <summary>
        /// Bit 0 maps to 'A' and bit 25 to 'Z'. For example, mask 0x14 (bits 2 and 4) gives 'C' and
        /// 'E'. Higher bits are ignored, and mask 0 gives an empty list.
        /// </summary>
        public static List<char> DriveMaskToLetter(int mask)
        {
            List<char> vcDrives = new List<char>();

            for (int i = 0; i < 26; i++)
            {
                if ((mask & 0x1) == 0x1)
                {
                    int ascii = i + Convert.ToInt32('A');
                    vcDrives.Add(Convert.ToChar(ascii));
                }
                mask >>= 1;
            }

            return vcDrives;
        }

        /// <summary>DEV_BROADCAST_VOLUME</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct DEV_BROADCAST_VOLUME
        {
            /// <summary>
            /// Field order follows the native DEV_BROADCAST_VOLUME. Only read lParam as this struct
            /// after the header's devicetype equals DBT_DEVTYP_VOLUME.
            /// </summary>
            public int dbcv_size;        // Size of this struct
            public int dbcv_devicetype;  // DBT_DEVTYP_VOLUME (set to this by WIN autom.)
            public int dbcv_reserved;    // Reserved
            public int dbcv_unitmask;    // Logical drives bits mask
            public int dbcv_flags;       // Type of media change
        }

        // This structure is sent when the application requests
        // that Windows unload a file system or dismount a device.
        [StructLayout(LayoutKind.Sequential)]
        public struct DEV_BROADCAST_HANDLE
        {
            public int dbch_size;
            public int dbch_devicetype;
            public int dbch_reserved;
            public IntPtr dbch_handle;
            public IntPtr dbch_hdevnotify;
            public Guid dbch_eventguid;
            public int dbch_nameoffset;
            public byte dbch_data;
            public byte dbch_data1;
        }

        /// <summary>
        /// Common header at the start of every device broadcast. Read dbch_devicetype first to
        /// decide which struct lParam points to.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct DEV_BROADCAST_HDR
        {
            public int dbch_size;
            public int dbch_devicetype;
            public int dbch_reserved;
        }
    }
}
