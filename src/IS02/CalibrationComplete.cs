/*
 * Shows a borderless calibration-complete dialog that its OK button closes.
 */
using System.Windows;

namespace com.dormetro.IS02 {
	/// <summary>
	/// Interaction logic for CalibrationComplete.xaml
	/// </summary>
	public partial class CalibrationComplete : wpf_lib.CustomWindow {
		public CalibrationComplete () {
			InitializeComponent();
			// Set after InitializeComponent, so it overrides any WindowStyle from markup.
			this.WindowStyle = WindowStyle.None;
		}

		private void ok_calibration_complete_Click (object sender, RoutedEventArgs e) {
			this.Close();
		}
	}
}
