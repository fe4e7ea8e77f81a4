using Ellemex.Library.Extensions;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace Ellemex.Framework.Burn.BurnAPIModel
{
    /// <summary>
    /// Holds a frozen 16x16 icon and the shell type name for a path. Instances come only from
    /// Create, because the constructor is private.
    /// </summary>
    class ShellItemInfo
    {
        #region .ctor

        /// <summary>
        /// Constructor with the icon and the filetype of a file 
        /// </summary>
        /// <param name="icon">BitmapSource containing the icon of the file</param>
        /// <param name="fileType">Filetype of the file</param>
        ShellItemInfo(System.Windows.Media.Imaging.BitmapSource icon, string fileType)
        {
            this.Icon = icon;
            this.FileType = fileType;
        }
        #endregion

        #region Data

        /// <summary>
        /// Constructs a ShellItemInfo instance with all the information of the DriveInfo
        /// </summary>
        /// <param name="path">The path to the drive</param>
        /// <returns>A ShellItemInfo instance containing the information of the drive</returns>
        public static ShellItemInfo Create(string path)
        {
            // The size passed below is the marshalled size of this struct, so the native call
            // writes only within it.
            NativeMethods.SHFILEINFO fileInfo = new NativeMethods.SHFILEINFO();

            //get the file infos (Filetype and icon of the file)
            IntPtr hSuccess = NativeMethods.SHGetFileInfo(
                       path,
                       0,
                       ref fileInfo,
                       (uint)Marshal.SizeOf(fileInfo),
                       NativeConstants.SHGFI_TYPENAME |
                       NativeConstants.SHGFI_ICON |
                       NativeConstants.SHGFI_SMALLICON);

            //if something went wrong, no icon and filetype returned
            if (hSuccess == IntPtr.Zero)
            {
                // Callers must handle null here: a failed lookup gives no instance, not one with
                // empty fields.
                return null;
            }

            //create the BitmapSource out of the IntPtr
            BitmapSource icon = Imaging.CreateBitmapSourceFromHIcon(
                fileInfo.hIcon,
                System.Windows.Int32Rect.Empty,
                BitmapSizeOptions.FromWidthAndHeight(16, 16));

            //freeze the bitmapsource, for better performance (http://msdn.microsoft.com/en-us/library/system.windows.media.imaging.bitmapsource.freeze.aspx)
            icon.Freeze();
            // The bitmap holds its own copy, so the shell's icon handle is freed here.
            NativeMethods.DestroyIcon(fileInfo.hIcon);

            // szTypeName holds the type name as the shell shows it, because SHGFI_TYPENAME was
            // requested.
            return new ShellItemInfo(icon, fileInfo.szTypeName);
        }
        #endregion

        #region DataProperties
        /// <summary>
        /// BitmapSource containing the icon of the file
        /// </summary>
        public BitmapSource Icon { get; private set; }

        /// <summary>
        /// Filetype of the file
        /// </summary>
        public string FileType { get; private set; }
        #endregion

        #region default folder info for motion picture dvd layout settings view

        /// <summary>
        /// Built lazily from the temp directory, which gives a generic folder icon and type name.
        /// </summary>
        public static ShellItemInfo FolderItemInfo
        {
            get
            {
                // A null result from Create is not remembered, so every access retries the shell
                // lookup until one succeeds.
                if (folderItemInfo == null)
                {
                    folderItemInfo = ShellItemInfo.Create(System.IO.Path.GetTempPath());
                }

                return folderItemInfo;
            }
        }
        private static ShellItemInfo folderItemInfo = null;

        #endregion
    }
}
