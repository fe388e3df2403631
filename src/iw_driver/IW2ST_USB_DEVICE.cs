namespace com.dormetro.iw_driver
{
    /// <summary>
    /// The IW2S pen receiver, which works as the IW2 does.
    /// </summary>
    public class IW2ST_USB_DEVICE : IS02_USB_DEVICE
    {
        public IW2ST_USB_DEVICE(int vid, int pid, string devicePath)
            : base(vid, pid, devicePath)
        {
        }

        public override string device_short_name()
        {
            return "IW2S";
        }
    }
}
