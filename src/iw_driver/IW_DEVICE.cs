/*
 * Declares a minimal device base and an abstract HID-backed device whose calibration, pause,
 * resume, reset and mouse-offset operations derived drivers supply. The HID base builds a
 * UsbHidPort in its constructor and subscribes four arrival and removal handlers. The generic
 * handlers only write to the console, and the specified-device handlers are empty. Public delegate
 * fields and properties let callers receive calibration results, crosshair changes, receiver loss
 * and point-drawing requests.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using UsbLibrary;
using System.Management;

using System.Security.Policy;

using System.Security;
using System.Security.Permissions;

using System.Timers;



namespace com.dormetro.iw_driver
{
    public  class IW_DEVICE 
    {

    
        

        public virtual string device_short_name()
        {
           
            return "";
        }

        public virtual void Dispose()
        {

        }

    }

    public abstract class IW_DEVICE_with_HIDReport : IW_DEVICE {

        /// <summary>
        /// Calibration phase held in data_state; its default value is calibration_step1, the first
        /// member.
        /// </summary>
        public enum IS02_data_state
        {
            calibration_step1,
            calibration_step2,
            after_calibration_complete,
            after_calibration_complete_not_ready
        }




        public UsbHidPort usb;



        public delegate void delegateDrawShouldSeenPt(double should_seen_x, double should_seen_y,int pen_number,bool draw_or_clean);


        public delegate void delegateCalibrationResult(object result_str);
        public delegate void delegateChangeCrossHairPoint(int calibration_point_count);
        public delegate void delegateReCalibration();
        public delegate void delegateReceiverLost(bool isLost, int receiver_status_flag);


        /// <summary>
        /// Delegate fields start null until a caller assigns them, so invoking one unassigned
        /// throws NullReferenceException.
        /// </summary>
        public delegateDrawShouldSeenPt draw_should_seen_pt;

        public delegateChangeCrossHairPoint changeCrossHairPoint;
        public delegateCalibrationResult calibration_result;
        public delegateReCalibration re_calibration;
        public delegateReceiverLost receiverLost;

        public delegate void dele_setPercent(float percent);
        public dele_setPercent setPercent;

        /// <summary>
        /// Auto-property, false until set.
        /// </summary>
        public bool receiverAvailable
        {
            get;
            set;
        }

        public IS02_data_state data_state;
     
        /// <summary>
        /// Virtual with an empty body, so derived types without an override do nothing here.
        /// </summary>
        public virtual void rewrite_cali_data() {
        }

        


        public abstract void start_check_data_received_timer();
       
        public abstract void setMouseEventOffset(int left_offset, int top_offset);
        public abstract void setCalibrationResolution(Size resolution);
        public abstract bool calibrationWrite(byte[,] cali_data, bool writeFile);

        public abstract void go_calibration_step2();
        public abstract void pause();
        /// <summary>
        /// The default step of 1 is bound at the call site from the declared type, so calls through
        /// this type pass 1 even when an override declares another default.
        /// </summary>
        public abstract bool reset_device(int step = 1);
        public abstract void resume();

        /// <summary>
        /// Handlers are attached here in the base constructor, so they are in place before any
        /// derived constructor body runs.
        /// </summary>
        public IW_DEVICE_with_HIDReport()
            : base()
        {
            usb = new UsbHidPort();


            usb.OnDeviceArrived += new EventHandler(usb_OnDeviceArrived);
            usb.OnDeviceRemoved += new EventHandler(usb_OnDeviceRemoved);

            usb.OnSpecifiedDeviceArrived += new EventHandler(usb_OnSpecifiedDeviceArrived);
            usb.OnSpecifiedDeviceRemoved += new EventHandler(usb_OnSpecifiedDeviceRemoved);

        }


        private void usb_OnDeviceArrived(object sender, System.EventArgs e)
        {
            Console.WriteLine("Found a Device");



            
        }

        private void usb_OnDeviceRemoved(object sender, System.EventArgs e)
        {
            Console.WriteLine("Device was removed");
        }

        /// <summary>
        /// Empty, so specified-device arrival has no effect at this level.
        /// </summary>
        private void usb_OnSpecifiedDeviceArrived(object sender, EventArgs e)
        {
        }

        private void usb_OnSpecifiedDeviceRemoved(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Integer property, 0 until assigned.
        /// </summary>
        public int use_iw_driver_in_screen
        {set; get;}


      









    }





}
