/*
 * Keeps a list of connected USB HID devices that match one vendor id and two product ids, wrapping
 * each in a device class chosen by product id. initialIW_DEVICE rebuilds the list from a fresh
 * scan. WMI watchers started in the constructor then rescan on each arrival event and prune on
 * each removal event, posting DeviceAttached or DeviceDetached through NotificationCenter for each
 * change. The constructor also stores the screen's horizontal DPI relative to 96 in scaleFactor.
 * sharedManager creates the single instance lazily.
 */
using System;

using System.Runtime.InteropServices;
using System.Threading;
using System.Management;

using UsbLibrary;
using com.dormetro.general_lib;
using System.Collections.Generic;

namespace com.dormetro.iw_driver
{
    public class IW_DEVICE_MANAGER
    {
		/// <summary>
		/// Serializes USBAdded, USBRemoved and initialIW_DEVICE; WMI raises the first two on its
		/// own threads. iw_device_list does not take this lock.
		/// </summary>
		private object obj = new object();
		/// <summary>
		/// Index 0 creates IS02_USB_DEVICE and index 1 creates IW2ST_USB_DEVICE in the switch
		/// statements of USBAdded and initialIW_DEVICE, so this order and those cases must stay in
		/// step.
		/// </summary>
		private int[] device_enum = {DORMETRO_IS02_PID, DORMETRO_IW2ST_PID};
		private ManagementEventWatcher watcherAttach;
		private ManagementEventWatcher watcherRemove;
		
		private const double DEFAULT_DPI = 96;
		/// <summary>
		/// Static and overwritten by each constructor call; e.g. a horizontal DPI of 144 gives 144
		/// / 96 = 1.5.
		/// </summary>
		public static double scaleFactor = 1;
		public static int calibrationAtScreenIndex = 0;
		
        [DllImport("gdi32.dll", EntryPoint = "GetDeviceCaps")]
		private static extern int GetDeviceCaps(IntPtr hdc, int Index);
		[DllImport("user32.dll", EntryPoint = "GetDC")]
		private static extern IntPtr GetDC(IntPtr Hwnd);
		[DllImport("user32.dll", EntryPoint = "ReleaseDC")]
		private static extern int ReleaseDC(IntPtr Hwnd, IntPtr hdc);

		private List<IW_DEVICE> m_IW_device_list = new List<IW_DEVICE>();
		const int DORMETRO_IS02_VID = 0x1774;
		const int DORMETRO_IS02_PID = 0x1202;
		const int DORMETRO_IW2ST_PID = 0x1204;
		
		/// <summary>
		/// These counts hold the number of paths found per product id in the latest scan; in
		/// USBAdded, a product id with no paths leaves its count unchanged.
		/// </summary>
		int IW2_Found_count = 0;
		int IW2ST_Found_count = 0;
		
        public IW_DEVICE_MANAGER()
        {
			double dpiX = 0;
			double dpiY = 0;
			GetDpiSetting(out dpiX, out dpiY);
			// If the DPI query throws, GetDpiSetting falls back to 96, which gives a factor of 1.
			scaleFactor = (dpiX/DEFAULT_DPI);
			
            AddUSBInsertionHandler();
            AddUSBRemovalHandler();
        }

        private void AddUSBRemovalHandler()
        {
            watcherRemove = new ManagementEventWatcher();
            watcherRemove.EventArrived += new EventArrivedEventHandler(USBRemoved);
            
            // Win32_DeviceChangeEvent type 3 is device removal; the handler ignores the event
            // arguments and instead checks every tracked path.
            watcherRemove.Query = new WqlEventQuery("SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 3");

            // Start listening for events
            watcherRemove.Start();
        }

        private void AddUSBInsertionHandler()
        {
            watcherAttach = new ManagementEventWatcher();
            watcherAttach.EventArrived += new EventArrivedEventHandler(USBAdded);
            

            // Type 2 is device arrival, which USBAdded answers with a full rescan.
            watcherAttach.Query = new WqlEventQuery("SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 2");

            // Start listening for events
            watcherAttach.Start();
        }

        private void USBRemoved(object sender, EventArgs e)
        {
            lock (this.obj)
            {
                // Iterates over a copy so that entries can be removed from the list inside the
                // loop.
                foreach (IW_DEVICE x in m_IW_device_list.ToArray())
                {
                    if (HIDDevice.FindDevicePathInHID((x as IW_DEVICE_with_HIDReport).usb.DevicePath) == false)
                    {
                        m_IW_device_list.Remove(x);
                        // Posted while the lock is held, so observers run on the WMI thread inside
                        // the lock.
                        NotificationCenter.defaultCenter.postNotification(NOTIFY_TYPE.DeviceDetached, x, null);
                    }
                }
                
            }
        }
        private void USBAdded(object sender, EventArgs e)
        {
            lock (this.obj)
            {
                for (int i=0; i<device_enum.Length; i++){
                    List <string> FindDeviceVidPid_DevicePath_list = HIDDevice.FindDeviceVidPid_DevicePath(DORMETRO_IS02_VID,  device_enum[i]);
                    if (FindDeviceVidPid_DevicePath_list.Count >0){

                        switch(i){
							case 0:{

								IW2_Found_count  = FindDeviceVidPid_DevicePath_list.Count;

							for (int j=0; j<FindDeviceVidPid_DevicePath_list.Count; j++){
								// Already tracked paths are skipped, so repeated arrival events
								// add nothing and post no duplicate DeviceAttached.
								if (IW_device_list_contain_devicePath(FindDeviceVidPid_DevicePath_list[j]) == false){
									IW_DEVICE tmpIW_DEVICE = new IS02_USB_DEVICE(DORMETRO_IS02_VID, DORMETRO_IS02_PID, FindDeviceVidPid_DevicePath_list[j]);
									m_IW_device_list.Add(tmpIW_DEVICE);
									NotificationCenter.defaultCenter.postNotification(NOTIFY_TYPE.DeviceAttached, tmpIW_DEVICE, null);
								}
							}
								};break;
								
							case 1:{
								
								IW2ST_Found_count = FindDeviceVidPid_DevicePath_list.Count;

							for (int j=0; j<FindDeviceVidPid_DevicePath_list.Count; j++){
								if (IW_device_list_contain_devicePath(FindDeviceVidPid_DevicePath_list[j]) == false){
									IW_DEVICE tmpIW_DEVICE = new IW2ST_USB_DEVICE(DORMETRO_IS02_VID, DORMETRO_IW2ST_PID, FindDeviceVidPid_DevicePath_list[j]);
									m_IW_device_list.Add(tmpIW_DEVICE);
									NotificationCenter.defaultCenter.postNotification(NOTIFY_TYPE.DeviceAttached, tmpIW_DEVICE, null);
								}
							}
								};break;
							
						}
                    }

                }
                
            }
        }
		
		/// <summary>
		/// Compares the given path against every tracked device; its caller, USBAdded, holds the
		/// lock.
		/// </summary>
		private bool IW_device_list_contain_devicePath(String devicePath)
		{
           foreach (IW_DEVICE x in m_IW_device_list)
		   {
				if ((x as IW_DEVICE_with_HIDReport).usb.DevicePath == devicePath)
				{
					return true;
				}
           }
		   return false;
		}

        static private IW_DEVICE_MANAGER m_manager = null;
        /// <summary>
        /// The first access runs the constructor, which starts both watchers, so events can arrive
        /// before initialIW_DEVICE is called.
        /// </summary>
        static public IW_DEVICE_MANAGER sharedManager {
            get{
                if (m_manager == null)
                {
                    m_manager = new IW_DEVICE_MANAGER();
                }
                return m_manager;
            }
        }
		
		private void GetDpiSetting(out double DpiX, out double DpiY)
		{
			try
			{
				IntPtr hdc = GetDC(IntPtr.Zero);
				DpiX = GetDeviceCaps(hdc, 88); // measured in logical inches
				DpiY = GetDeviceCaps(hdc, 90); // measured in logical inches
				ReleaseDC(IntPtr.Zero, hdc);
			}
			catch (Exception e)
			{
				DpiX = DEFAULT_DPI;
				DpiY = DEFAULT_DPI;
			}

		}


        /// <summary>
        /// Clears and rebuilds the list without posting notifications. Returns true when either
        /// product id yields at least one path; the counts are reset first so an empty scan reports
        /// zero.
        /// </summary>
        public bool initialIW_DEVICE()
        {
            bool return_boolean = false;
			
			IW2_Found_count  = 0;
			IW2ST_Found_count = 0;
			
			lock (this.obj)
			{
				m_IW_device_list.Clear();
				for (int i=0; i<device_enum.Length; i++){
					List <string> FindDeviceVidPid_DevicePath_list = HIDDevice.FindDeviceVidPid_DevicePath(DORMETRO_IS02_VID,  device_enum[i]);
					if (FindDeviceVidPid_DevicePath_list.Count >0){

						switch(i){
							case 0:{
								IW2_Found_count  = FindDeviceVidPid_DevicePath_list.Count;
									return_boolean = true;

								for (int j=0; j<FindDeviceVidPid_DevicePath_list.Count; j++){
									m_IW_device_list.Add(new IS02_USB_DEVICE(DORMETRO_IS02_VID, DORMETRO_IS02_PID,  FindDeviceVidPid_DevicePath_list[j]));
								}
								};break;
							
							case 1:{
								IW2ST_Found_count = FindDeviceVidPid_DevicePath_list.Count;
									return_boolean = true;

								for (int j=0; j<FindDeviceVidPid_DevicePath_list.Count; j++){
									m_IW_device_list.Add(new IW2ST_USB_DEVICE(DORMETRO_IS02_VID, DORMETRO_IW2ST_PID,  FindDeviceVidPid_DevicePath_list[j]));
								}
								};break;
							
						}
						
					}

				
				}			
			}
			
            
            return return_boolean;
        }
        /// <summary>
        /// Returns the live list rather than a copy, so callers see additions and removals made on
        /// the watcher threads.
        /// </summary>
        public List<IW_DEVICE> iw_device_list{
            get{
                return m_IW_device_list;
            }
        }				
    }
}
