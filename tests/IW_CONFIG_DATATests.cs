/*
 * Checks that IW_CONFIG_DATA keeps calibration bytes per device path: a second save for one path
 * replaces its first, another path keeps its own bytes, and a never-saved path reads back as null.
 */
using System;
using com.dormetro.iw_driver;
using UsbLibrary;
using Xunit;

namespace com.dormetro.tests
{
    public class IW_CONFIG_DATATests
    {
        // The settings files stay between runs, so each run uses new device paths.
        static UsbHidPort Port()
        {
            return new UsbHidPort { VendorId = 0x1774, ProductId = 0x1202, DevicePath = "test-config-" + Guid.NewGuid() };
        }

        [Fact]
        public void Each_device_path_gets_back_its_last_saved_calibration()
        {
            UsbHidPort a = Port(), b = Port();
            IW_CONFIG_DATA.add_and_save_config(a, new byte[] { 1, 2, 3 });
            IW_CONFIG_DATA.add_and_save_config(b, new byte[] { 0x0A, 0xFF });
            // Saving a again after b shows that the later save replaces the earlier one for that
            // path.
            IW_CONFIG_DATA.add_and_save_config(a, new byte[] { 0xAB, 0 });

            Assert.Equal(new byte[] { 0xAB, 0 }, IW_CONFIG_DATA.get_cali_data_byte(a.DevicePath));
            Assert.Equal(new byte[] { 0x0A, 0xFF }, IW_CONFIG_DATA.get_cali_data_byte(b.DevicePath));
            Assert.Null(IW_CONFIG_DATA.get_cali_data_byte(Port().DevicePath));
        }
    }
}
