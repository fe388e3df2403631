/*
 * String names posted through NotificationCenter; the manager posts DeviceAttached and
 * DeviceDetached.
 */
namespace com.dormetro.iw_driver
{
    public class NOTIFY_TYPE
    {
        public const string DeviceAttached = "DeviceAttached";
        public const string DeviceDetached = "DeviceDetached";

        public const string DeviceConnect = "DeviceConnect";
        public const string DeviceDisconnect = "DeviceDisconnect";
    }
}
