using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Timers;
using com.dormetro.general_lib;

namespace com.dormetro.iw_driver
{
    /// <summary>
    /// The IW2 pen receiver. Its input report is a pen count, then for each pen its number, its
    /// state (PEN_UP, PEN_DRAW or PEN_ERASE) and its raw camera x and y, 16 bits each, low byte
    /// first. It sends reports all the time, with a pen count of 0 when it sees no pen.
    /// </summary>
    public class IS02_USB_DEVICE : IW_DEVICE_with_HIDReport
    {
        public const byte PEN_UP = 0;
        public const byte PEN_DRAW = 1;
        public const byte PEN_ERASE = 2;
        private const int PEN_DATA_LENGTH = 6;

        /// <summary>
        /// A calibration table row: raw x, raw y, screen x and screen y, 16 bits each.
        /// </summary>
        private const int CALI_ROW_LENGTH = 8;
        private const int RAW_X = 0, RAW_Y = 2, SCREEN_X = 4, SCREEN_Y = 6;

        /// <summary>
        /// Reports come many times a second, so a check interval without any means the receiver is
        /// gone.
        /// </summary>
        private const double CHECK_DATA_RECEIVED_INTERVAL = 1000;

        /// <summary>
        /// A second IPC_Client in one process gets no service, so every receiver shares this one.
        /// </summary>
        private static IPC_Client ipc_client = new IPC_Client();

        /// <summary>
        /// The crosses of the screen being calibrated, in its pixels.
        /// </summary>
        internal List<CalibrationPoint> calibration_points;
        private int cross_index;
        private Point[] raw_touch;
        private bool calibration_poor;
        private byte[,] cali_table;

        private Dictionary<int, byte> pen_state = new Dictionary<int, byte>();
        private bool paused;
        private int left_offset;
        private int top_offset;

        private int reports_received;
        private System.Timers.Timer check_data_received_timer;

        public IS02_USB_DEVICE(int vid, int pid, string devicePath)
        {
            usb.VendorId = vid;
            usb.ProductId = pid;
            usb.DevicePath = devicePath;
            usb.OnDataReceived += usb_OnDataReceived;
            usb.Open();

            rewrite_cali_data();
            start_check_data_received_timer();
        }

        public override string device_short_name()
        {
            return "IW2";
        }

        public override void Dispose()
        {
            check_data_received_timer.Stop();
            check_data_received_timer.Dispose();
            usb.Close();
        }

        public override void start_check_data_received_timer()
        {
            check_data_received_timer = new System.Timers.Timer(CHECK_DATA_RECEIVED_INTERVAL);
            check_data_received_timer.Elapsed += check_data_received;
            check_data_received_timer.Start();
        }

        /// <summary>
        /// Posts DeviceDisconnect with 2 when the reports stop, and DeviceConnect with 0 when they
        /// come again.
        /// </summary>
        private void check_data_received(object sender, ElapsedEventArgs e)
        {
            bool received = Interlocked.Exchange(ref reports_received, 0) > 0;
            if (received == receiverAvailable)
                return;

            receiverAvailable = received;
            int receiver_status_flag = received ? 0 : 2;
            NotificationCenter.defaultCenter.postNotification(received ? NOTIFY_TYPE.DeviceConnect : NOTIFY_TYPE.DeviceDisconnect, this, receiver_status_flag);
            if (receiverLost != null)
                receiverLost(!received, receiver_status_flag);
        }

        /// <summary>
        /// A pen touches where it comes down: in a report that has it drawing or erasing after one
        /// that had it up or did not have it.
        /// </summary>
        private void usb_OnDataReceived(object sender, byte[] report)
        {
            Interlocked.Increment(ref reports_received);
            if (paused)
                return;

            Dictionary<int, byte> last_pen_state = pen_state;
            pen_state = new Dictionary<int, byte>();
            List<IPC.MultiPenData> pens = new List<IPC.MultiPenData>();
            for (int i = 0; i < report[0]; i++)
            {
                int offset = 1 + i * PEN_DATA_LENGTH;
                int pen_number = report[offset];
                byte state = report[offset + 1];
                int raw_x = report[offset + 2] | report[offset + 3] << 8;
                int raw_y = report[offset + 4] | report[offset + 5] << 8;
                byte last_state;
                last_pen_state.TryGetValue(pen_number, out last_state);
                pen_state[pen_number] = state;
                if (state == PEN_UP)
                    continue;

                if (data_state == IS02_data_state.calibration_step1 || data_state == IS02_data_state.calibration_step2)
                {
                    if (last_state == PEN_UP)
                        calibration_touch(raw_x, raw_y, pen_number);
                }
                else if (data_state == IS02_data_state.after_calibration_complete)
                {
                    PointF pt = raw_to_screen(raw_x, raw_y);
                    pens.Add(new IPC.MultiPenData { pen_number = pen_number, x = pt.X + left_offset, y = pt.Y + top_offset, draw_or_clean = state == PEN_DRAW });
                }
            }

            if (data_state == IS02_data_state.after_calibration_complete && report[0] > 0)
                ipc_client.remoteInvoke(pens.ToArray());
        }

        /// <summary>
        /// Step 1 keeps the raw position of each cross; step 2 maps each touch through the new
        /// table, and a touch farther from its cross than the cross's size makes the result poor.
        /// </summary>
        private void calibration_touch(int raw_x, int raw_y, int pen_number)
        {
            CalibrationPoint cross = calibration_points[cross_index];
            if (data_state == IS02_data_state.calibration_step1)
            {
                raw_touch[cross_index] = new Point(raw_x, raw_y);
            }
            else
            {
                PointF pt = raw_to_screen(raw_x, raw_y);
                if (draw_should_seen_pt != null)
                    draw_should_seen_pt(pt.X, pt.Y, pen_number, true);
                double dx = pt.X - cross.x, dy = pt.Y - cross.y;
                if (!(Math.Sqrt(dx * dx + dy * dy) <= cross.size))
                    calibration_poor = true;
            }

            cross_index++;
            if (cross_index < calibration_points.Count)
            {
                if (changeCrossHairPoint != null)
                    changeCrossHairPoint(cross_index);
            }
            else if (data_state == IS02_data_state.calibration_step1)
            {
                calibrationWrite(calibration_table(), false);
                go_calibration_step2();
            }
            else
            {
                calibrationWrite(cali_table, true);
                data_state = IS02_data_state.after_calibration_complete;
                if (calibration_result != null)
                    calibration_result(new CalibrationResult { resultQuality = calibration_poor ? "poor" : "good" });
            }
        }

        private byte[,] calibration_table()
        {
            byte[,] table = new byte[calibration_points.Count, CALI_ROW_LENGTH];
            for (int i = 0; i < calibration_points.Count; i++)
            {
                set_table_value(table, i, RAW_X, raw_touch[i].X);
                set_table_value(table, i, RAW_Y, raw_touch[i].Y);
                set_table_value(table, i, SCREEN_X, calibration_points[i].x);
                set_table_value(table, i, SCREEN_Y, calibration_points[i].y);
            }
            return table;
        }

        private static void set_table_value(byte[,] table, int row, int column, int value)
        {
            table[row, column] = (byte)value;
            table[row, column + 1] = (byte)(value >> 8);
        }

        private static int table_value(byte[,] table, int row, int column)
        {
            return table[row, column] | table[row, column + 1] << 8;
        }

        private PointF raw_to_screen(int raw_x, int raw_y)
        {
            return new PointF(fit_axis(raw_x, RAW_X, SCREEN_X), fit_axis(raw_y, RAW_Y, SCREEN_Y));
        }

        /// <summary>
        /// The least-squares straight line through the table's (raw, screen) pairs of one axis.
        /// </summary>
        private float fit_axis(int raw, int raw_column, int screen_column)
        {
            int n = cali_table.GetLength(0);
            double sum_raw = 0, sum_screen = 0, sum_raw2 = 0, sum_raw_screen = 0;
            for (int i = 0; i < n; i++)
            {
                double r = table_value(cali_table, i, raw_column);
                double s = table_value(cali_table, i, screen_column);
                sum_raw += r;
                sum_screen += s;
                sum_raw2 += r * r;
                sum_raw_screen += r * s;
            }
            double slope = (n * sum_raw_screen - sum_raw * sum_screen) / (n * sum_raw2 - sum_raw * sum_raw);
            return (float)((sum_screen + slope * (n * raw - sum_raw)) / n);
        }

        public override void setMouseEventOffset(int left_offset, int top_offset)
        {
            this.left_offset = left_offset;
            this.top_offset = top_offset;
        }

        /// <summary>
        /// Four crosses a tenth of the screen in from its corners, each with a size of a twentieth
        /// of the screen's shorter side.
        /// </summary>
        public override void setCalibrationResolution(Size resolution)
        {
            int w = resolution.Width, h = resolution.Height, size = Math.Min(w, h) / 20;
            calibration_points = new List<CalibrationPoint> {
                new CalibrationPoint(w / 10, h / 10, size),
                new CalibrationPoint(w - w / 10, h / 10, size),
                new CalibrationPoint(w - w / 10, h - h / 10, size),
                new CalibrationPoint(w / 10, h - h / 10, size)
            };
        }

        /// <summary>
        /// Sends each row to the receiver as an output report, its index first; setPercent follows
        /// each row.
        /// </summary>
        public override bool calibrationWrite(byte[,] cali_data, bool writeFile)
        {
            if (!usb.IsOpen)
                return false;

            int rows = cali_data.GetLength(0);
            for (int i = 0; i < rows; i++)
            {
                byte[] report = new byte[1 + CALI_ROW_LENGTH];
                report[0] = (byte)i;
                Buffer.BlockCopy(cali_data, i * CALI_ROW_LENGTH, report, 1, CALI_ROW_LENGTH);
                usb.Write(report);
                if (setPercent != null)
                    setPercent((float)(i + 1) / rows);
            }
            cali_table = cali_data;

            if (writeFile)
            {
                byte[] cali_data_all_byte = new byte[cali_data.Length];
                Buffer.BlockCopy(cali_data, 0, cali_data_all_byte, 0, cali_data_all_byte.Length);
                IW_CONFIG_DATA.add_and_save_config(usb, cali_data_all_byte);
            }
            return true;
        }

        /// <summary>
        /// Without a saved table the receiver's points are not used.
        /// </summary>
        public override void rewrite_cali_data()
        {
            byte[] cali_data_all_byte = IW_CONFIG_DATA.get_cali_data_byte(usb.DevicePath);
            if (cali_data_all_byte == null)
            {
                data_state = IS02_data_state.after_calibration_complete_not_ready;
                return;
            }

            byte[,] table = new byte[cali_data_all_byte.Length / CALI_ROW_LENGTH, CALI_ROW_LENGTH];
            Buffer.BlockCopy(cali_data_all_byte, 0, table, 0, table.Length);
            calibrationWrite(table, false);
            data_state = IS02_data_state.after_calibration_complete;
        }

        public override void go_calibration_step2()
        {
            data_state = IS02_data_state.calibration_step2;
            cross_index = 0;
            calibration_poor = false;
            if (changeCrossHairPoint != null)
                changeCrossHairPoint(0);
        }

        /// <summary>
        /// Step 2 needs a table to map through, so it gives false when there is none.
        /// </summary>
        public override bool reset_device(int step = 1)
        {
            if (step == 2)
            {
                if (cali_table == null)
                    return false;
                go_calibration_step2();
                return true;
            }

            data_state = IS02_data_state.calibration_step1;
            cross_index = 0;
            raw_touch = new Point[calibration_points.Count];
            if (changeCrossHairPoint != null)
                changeCrossHairPoint(0);
            return true;
        }

        public override void pause()
        {
            paused = true;
        }

        public override void resume()
        {
            paused = false;
        }
    }
}
