/*
 * Drives IS02_USB_DEVICE with HID input reports sent to a plugged test path, and checks the
 * calibration flow, pausing, writing to an unplugged receiver, and connect and disconnect posts.
 * Each test gets its receiver from Receiver, which sends the crosshair, seen-point and result
 * callbacks into this object's lists and field and sets an 800-pixel-high calibration resolution.
 * The constructor plugs a new path and Dispose disposes every receiver made and unplugs it. Report
 * encodes one pen report, Touch sends a whole touch, and TouchCross aims a touch at a cross.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using com.dormetro.general_lib;
using com.dormetro.iw_driver;
using UsbLibrary;
using Xunit;

namespace com.dormetro.tests
{
    /// <summary>
    /// The tests play the receiver through the UsbLibrary stand-in: a camera that sees screen
    /// point (x, y) at raw (2x + 1000, 3y + 500).
    /// </summary>
    public class ReceiverTests : IDisposable
    {
        const int VID = 0x1774, PID = 0x1202;
        /// <summary>
        /// A new Guid per test object keeps calibration saved by earlier runs or tests from
        /// matching this path.
        /// </summary>
        readonly string path = "test-receiver-" + Guid.NewGuid();
        readonly List<IW_DEVICE> devices = new List<IW_DEVICE>();
        readonly List<int> crosses = new List<int>();
        readonly List<PointF> seen = new List<PointF>();
        /// <summary>
        /// Set by the calibration_result callback and read after the last step-2 touch.
        /// </summary>
        CalibrationResult result;

        public ReceiverTests()
        {
            HIDDevice.Plug(path, VID, PID);
        }

        public void Dispose()
        {
            foreach (IW_DEVICE x in devices)
                x.Dispose();
            HIDDevice.Unplug(path);
        }

        IS02_USB_DEVICE Receiver()
        {
            IS02_USB_DEVICE device = new IS02_USB_DEVICE(VID, PID, path);
            devices.Add(device);
            device.changeCrossHairPoint = i => crosses.Add(i);
            device.draw_should_seen_pt = (x, y, pen, draw) => seen.Add(new PointF((float)x, (float)y));
            device.calibration_result = r => result = (CalibrationResult)r;
            device.setCalibrationResolution(new Size(1000, 800));
            return device;
        }

        static byte[] Report(byte state, int raw_x, int raw_y)
        {
            // Raw x and y go in as 16-bit little-endian values after the state byte: raw x 1030
            // becomes bytes 6 and 4, since 4 * 256 + 6 = 1030.
            return new byte[] { 1, 0, state, (byte)raw_x, (byte)(raw_x >> 8), (byte)raw_y, (byte)(raw_y >> 8) };
        }

        void Touch(int raw_x, int raw_y)
        {
            // A touch is two draw reports 30 raw units apart, closed by a one-byte report.
            HIDDevice.SendInputReport(path, Report(IS02_USB_DEVICE.PEN_DRAW, raw_x, raw_y));
            HIDDevice.SendInputReport(path, Report(IS02_USB_DEVICE.PEN_DRAW, raw_x + 30, raw_y + 30));
            HIDDevice.SendInputReport(path, new byte[] { 0 });
        }

        void TouchCross(IS02_USB_DEVICE device, int i, int error = 0)
        {
            CalibrationPoint cross = device.calibration_points[i];
            // Places the touch where the camera sees the cross, with error raw units added on both
            // axes: error 6 puts it 3 pixels right and 2 pixels down.
            Touch(2 * cross.x + 1000 + error, 3 * cross.y + 500 + error);
        }

        [Fact]
        public void A_whole_calibration_is_good_and_saved_for_the_same_path()
        {
            IS02_USB_DEVICE device = Receiver();
            // reset_device(1) shows cross 0, and the first four touches make up step 1.
            Assert.True(device.reset_device(1));
            for (int i = 0; i < 4; i++)
                TouchCross(device, i);
            Assert.Equal(IW_DEVICE_with_HIDReport.IS02_data_state.calibration_step2, device.data_state);
            for (int i = 0; i < 4; i++)
                TouchCross(device, i, 6);

            // The reset shows cross 0 and each touch but the last shows the next cross, wrapping
            // to 0 for step 2, which gives these eight entries.
            Assert.Equal(new[] { 0, 1, 2, 3, 0, 1, 2, 3 }, crosses);
            // Only the step-2 touches report a seen point, one per cross.
            Assert.Equal(4, seen.Count);
            for (int i = 0; i < 4; i++)
            {
                // With error 6 the first draw report is at raw (2x + 1006, 3y + 506), which maps
                // back to (x + 3, y + 2).
                Assert.Equal(device.calibration_points[i].x + 3, seen[i].X, 2);
                Assert.Equal(device.calibration_points[i].y + 2, seen[i].Y, 2);
            }
            Assert.Equal("good", result.resultQuality);
            Assert.Equal(IW_DEVICE_with_HIDReport.IS02_data_state.after_calibration_complete, device.data_state);

            device.Dispose();
            // A new receiver on the same path loads the saved calibration, so it starts complete
            // and accepts reset_device(2).
            IS02_USB_DEVICE again = Receiver();
            Assert.Equal(IW_DEVICE_with_HIDReport.IS02_data_state.after_calibration_complete, again.data_state);
            Assert.True(again.reset_device(2));
            TouchCross(again, 0, 6);
            // With the loaded calibration, the same touch gives the same seen point as the first
            // step-2 touch.
            Assert.Equal(seen[0], seen[4]);
        }

        [Fact]
        public void A_touch_farther_from_its_cross_than_its_size_makes_the_result_poor()
        {
            IS02_USB_DEVICE device = Receiver();
            // No calibration is saved for this new path, so reset_device(2) is refused.
            Assert.False(device.reset_device(2));
            device.reset_device(1);
            for (int i = 0; i < 4; i++)
                TouchCross(device, i);
            // The cross size is 800 / 20 = 40 pixels: 41 pixels off in x is 82 raw units.
            TouchCross(device, 0);
            TouchCross(device, 1, 82);
            TouchCross(device, 2);
            TouchCross(device, 3);

            Assert.Equal("poor", result.resultQuality);
        }

        [Fact]
        public void Pen_reports_are_dropped_while_paused()
        {
            IS02_USB_DEVICE device = Receiver();
            device.reset_device(1);
            device.pause();
            TouchCross(device, 0);
            // Only the reset's cross 0 is recorded; the touch sent while paused moves nothing.
            Assert.Equal(new[] { 0 }, crosses);

            device.resume();
            TouchCross(device, 0);
            // After resume the same touch is taken and moves on to cross 1.
            Assert.Equal(new[] { 0, 1 }, crosses);
        }

        [Fact]
        public void A_calibration_is_not_written_to_a_receiver_that_is_not_plugged_in()
        {
            IS02_USB_DEVICE device = new IS02_USB_DEVICE(VID, PID, "test-unplugged-" + Guid.NewGuid());
            devices.Add(device);

            // The path was never plugged, so the write fails and data_state is left at
            // after_calibration_complete_not_ready.
            Assert.False(device.calibrationWrite(new byte[4, 8], true));
            Assert.Equal(IW_DEVICE_with_HIDReport.IS02_data_state.after_calibration_complete_not_ready, device.data_state);
        }

        [Fact]
        public void Reports_stopping_and_coming_back_post_disconnect_and_connect()
        {
            List<string> posts = new List<string>();
            List<string> lost = new List<string>();
            IS02_USB_DEVICE device = Receiver();
            // These callbacks can come while WaitFor reads the lists, so each list is locked when
            // written and read.
            device.receiverLost = (isLost, flag) => { lock (lost) lost.Add(isLost + " " + flag); };
            NotificationCenter.NotificationObserver observer = (name, sender, userInfo) =>
            {
                if (sender == device)
                    lock (posts) posts.Add(name + " " + userInfo);
            };
            NotificationCenter.defaultCenter.addNotificationObserver(NOTIFY_TYPE.DeviceConnect, observer);
            NotificationCenter.defaultCenter.addNotificationObserver(NOTIFY_TYPE.DeviceDisconnect, observer);
            try
            {
                // Sending one-byte reports makes the receiver available; stopping them until the
                // disconnect post, then sending again, brings DeviceConnect back.
                WaitFor(posts, 1, true);
                Assert.True(device.receiverAvailable);
                WaitFor(posts, 2, false);
                Assert.False(device.receiverAvailable);
                WaitFor(posts, 3, true);

                Assert.Equal(new[] { "DeviceConnect 0", "DeviceDisconnect 2", "DeviceConnect 0" }, posts);
                Assert.Equal(new[] { "False 0", "True 2", "False 0" }, lost);
            }
            finally
            {
                NotificationCenter.defaultCenter.removeNotificationObserver(NOTIFY_TYPE.DeviceConnect, observer);
                NotificationCenter.defaultCenter.removeNotificationObserver(NOTIFY_TYPE.DeviceDisconnect, observer);
            }
        }

        /// <summary>
        /// Sends empty reports, or none, until the posts reach count.
        /// </summary>
        void WaitFor(List<string> posts, int count, bool sending)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (true)
            {
                lock (posts)
                {
                    if (posts.Count >= count)
                        return;
                }
                // Fails the test if the post does not come within 10 seconds instead of looping
                // forever.
                Assert.True(watch.ElapsedMilliseconds < 10000, "no post " + count);
                if (sending)
                    HIDDevice.SendInputReport(path, new byte[] { 0 });
                Thread.Sleep(50);
            }
        }
    }
}
