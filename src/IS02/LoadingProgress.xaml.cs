/*
 * Draws a circular loading indicator. setPercent turns a fraction into the end point of an arc on
 * a circle of radius 23 centred at (23,23), using Utils to turn a clockwise angle from the top
 * into x/y, and hides the control once the fraction equals 1.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace com.dormetro.IS02
{
    /// <summary>
    /// LoadingProgress.xaml 的互動邏輯
    /// </summary>
    public partial class LoadingProgress : UserControl
    {
        public static class Utils
        {
            public static Point ComputeCartesianCoordinate(double angle, double radius)
            {
                // convert to radians
                double angleRad = (Math.PI / 180.0) * (angle - 90);

                double x = radius * Math.Cos(angleRad);
                double y = radius * Math.Sin(angleRad);

                return new Point(x, y);
            }
        }

        public delegate void dele_setPercent(float percent);

        public LoadingProgress()
        {
            InitializeComponent();
            setPercent(0);
        }
        public void setPercent(float percent)
        {
            // Calls from other threads are re-run synchronously on the UI thread, then this call
            // returns.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(new dele_setPercent(setPercent), percent);
                return;
            }
            if (percent == 1)
            {
                this.Visibility = Visibility.Hidden;
            }
            else
            {
                this.Visibility = Visibility.Visible;
            }


            double startAngle = 0;
            double arcAngle = percent * 360;
            double arcRadius = 23;
            double desiredLength = 23;
            Point centerPoint = new Point(desiredLength, desiredLength);

            Point endPoint = Utils.ComputeCartesianCoordinate(startAngle + arcAngle, arcRadius);
            endPoint.Offset(centerPoint.X, centerPoint.Y);
            // Example: 0.75 gives 270 degrees and end point (-23,0)+(23,23) = (0,23), so the
            // large-arc flag is set.
            arc.IsLargeArc = arcAngle > 180;
            arc.Point = endPoint;
        }
    }
}
