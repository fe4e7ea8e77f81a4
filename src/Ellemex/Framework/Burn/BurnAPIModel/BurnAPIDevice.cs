/*
 * Wraps a BurnAPI engine device handle as an OpticalDevice and forwards drive-status queries and
 * tray locking to it, turning engine results into framework types.
 * AssosiatedBurnEngineDeviceHandle must be assigned before either method is called, since both use
 * it directly.
 */
using System.Collections.Generic;
using Ellemex.Framework.Burn.ViewModel;
using Ellemex.Framework.Toolkit;
using BurnAPILib;

namespace Ellemex.Framework.Burn.BurnAPIModel
{
	internal class BurnAPIDevice : OpticalDevice
	{
		#region properties
		internal IOpticalDevice AssosiatedBurnEngineDeviceHandle
		{
			get;
			set;
		}
		#endregion
		#region public methods
		/// <summary>
		/// The engine's status value is cast numerically to DriveStatus, so the two enumerations
		/// must use matching values.
		/// </summary>
		public DriveStatus GetDriveState()
		{
			// call burnengine
			return (DriveStatus)this.AssosiatedBurnEngineDeviceHandle.GetDriveStatus();
		}
		public override bool LockTray(bool _lock) {			
			// Any engine result other than BurnAPI_NoError is reported as false, not only one
			// specific failure code.
			BurnAPILib_BurnError bapiResult = this.AssosiatedBurnEngineDeviceHandle.LockTray(_lock);
			if (bapiResult == BurnAPILib_BurnError.BurnAPI_NoError){
				return true;
			}
			return false;
		}
		#endregion
		
		#region struct definitions
		internal struct DeviceInfos
		{
			// use string as string is more safe. strings can contain 0 bytes. char not.
			public string productName;
			public string vendorName;
			public string busName;
			public string deviceID;
			public char driveLetter;
			public string mountPoint;
			public string uniqueMountID;
			public string firmwareRevision;
			public string firmwareRevisionDate;
			public DriveStatus currentDriveStatus;
			public HashSet<Ellemex.Framework.Burn.ViewModel.MediaType> mediaWriteSupport;
			public HashSet<Ellemex.Framework.Burn.ViewModel.MediaType> mediaReadSupport;
			public float sortIndex;
			public IOpticalDevice assosiatedBurnAPIDevice;
		}
		#endregion
	}

}
