// Stand-in for the UsbLibrary HID library and, behind it, the IW2 and IW2S receivers, which can't
// be had here. Receivers are simulated in memory: HIDDevice.Plug, Unplug and SendInputReport play
// the device's part.
using System;
using System.Collections.Generic;

namespace UsbLibrary
{
    /// <summary>
    /// A port to one HID device, found by its DevicePath.
    /// </summary>
    public class UsbHidPort
    {
        public int VendorId { get; set; }
        public int ProductId { get; set; }
        public string DevicePath { get; set; }

        /// <summary>
        /// Any HID device plugged in or out while this port is open.
        /// </summary>
        public event EventHandler OnDeviceArrived;
        public event EventHandler OnDeviceRemoved;
        /// <summary>
        /// The device at DevicePath plugged in or out while this port is open.
        /// </summary>
        public event EventHandler OnSpecifiedDeviceArrived;
        public event EventHandler OnSpecifiedDeviceRemoved;
        /// <summary>
        /// Each input report of the device at DevicePath, on the device's thread.
        /// </summary>
        public event EventHandler<byte[]> OnDataReceived;

        public bool IsOpen { get; private set; }

        /// <summary>
        /// Opens the port to the device at DevicePath; false when no such device is plugged.
        /// </summary>
        public bool Open()
        {
            IsOpen = HIDDevice.Open(this);
            return IsOpen;
        }

        public void Close()
        {
            HIDDevice.Close(this);
            IsOpen = false;
        }

        /// <summary>
        /// Sends an output report to the device; false when the port is closed or the device gone.
        /// </summary>
        public bool Write(byte[] report)
        {
            // The simulated receiver takes any report while it is plugged in.
            return IsOpen && HIDDevice.FindDevicePathInHID(DevicePath);
        }

        internal void DeviceChanged(string devicePath, bool arrived)
        {
            EventHandler handler = arrived ? OnDeviceArrived : OnDeviceRemoved;
            handler?.Invoke(this, EventArgs.Empty);
            if (devicePath == DevicePath)
            {
                handler = arrived ? OnSpecifiedDeviceArrived : OnSpecifiedDeviceRemoved;
                handler?.Invoke(this, EventArgs.Empty);
            }
        }

        internal void DataReceived(byte[] report)
        {
            OnDataReceived?.Invoke(this, report);
        }
    }

    /// <summary>
    /// The HID devices plugged in, by path, each with its vendor id and product id.
    /// </summary>
    public static class HIDDevice
    {
        class Device
        {
            public int vid;
            public int pid;
        }

        static readonly object sync = new object();
        static readonly Dictionary<string, Device> plugged = new Dictionary<string, Device>();
        static readonly List<UsbHidPort> openPorts = new List<UsbHidPort>();

        /// <summary>
        /// The paths of the plugged devices with this vendor and product id.
        /// </summary>
        public static List<string> FindDeviceVidPid_DevicePath(int vid, int pid)
        {
            lock (sync)
            {
                List<string> paths = new List<string>();
                foreach (KeyValuePair<string, Device> x in plugged)
                {
                    if (x.Value.vid == vid && x.Value.pid == pid)
                        paths.Add(x.Key);
                }
                return paths;
            }
        }

        public static bool FindDevicePathInHID(string devicePath)
        {
            lock (sync)
            {
                return plugged.ContainsKey(devicePath);
            }
        }

        public static void Plug(string devicePath, int vid, int pid)
        {
            lock (sync)
            {
                plugged[devicePath] = new Device { vid = vid, pid = pid };
            }
            DeviceChanged(devicePath, true);
        }

        public static void Unplug(string devicePath)
        {
            lock (sync)
            {
                plugged.Remove(devicePath);
            }
            DeviceChanged(devicePath, false);
        }

        /// <summary>
        /// The device at devicePath sends an input report to every port open on it.
        /// </summary>
        public static void SendInputReport(string devicePath, byte[] report)
        {
            foreach (UsbHidPort port in PortsOpen())
            {
                if (port.DevicePath == devicePath)
                    port.DataReceived(report);
            }
        }

        internal static bool Open(UsbHidPort port)
        {
            lock (sync)
            {
                if (!plugged.ContainsKey(port.DevicePath))
                    return false;
                if (!openPorts.Contains(port))
                    openPorts.Add(port);
                return true;
            }
        }

        internal static void Close(UsbHidPort port)
        {
            lock (sync)
            {
                openPorts.Remove(port);
            }
        }

        static void DeviceChanged(string devicePath, bool arrived)
        {
            foreach (UsbHidPort port in PortsOpen())
            {
                port.DeviceChanged(devicePath, arrived);
            }
        }

        static UsbHidPort[] PortsOpen()
        {
            lock (sync)
            {
                return openPorts.ToArray();
            }
        }
    }
}
