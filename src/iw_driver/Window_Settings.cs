/*
 * Settings window that shows the file version and lets the user choose a language from radio
 * buttons whose Tag holds a language code. The choice goes to the owner through the public
 * setLanguage delegate, and the vendor link is switched to match. Closing only hides the window,
 * so the same instance can be shown again. A thumb drag moves the window through its Canvas
 * position.
 */
using com.dormetro.wpf_lib;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Collections.Generic;

namespace com.dormetro.iw_driver {
	/// <summary>
	/// Window_Settings.xaml 的互動邏輯
	/// </summary>
	public partial class Window_Settings : CustomWindow {

		public delegate void deleSetLanguage(String lang);

		private List<String> audio_list = new List<String> ();

		public delegate void dele_audio_select_change (int selectIndex);
		public dele_audio_select_change audio_select_change;

		public delegate void dele_updateItem_isSelect ();

		public dele_updateItem_isSelect updateItem_isSelect;

		public deleSetLanguage setLanguage;

		/// 滑鼠點下去的位置
		private Point prePoint;

		public object controlOwner { get; set; }

		public delegate void deleSetDownloadProgress (object downloadInfo);
		public delegate void deleSetDownloadComplete (object downloadInfo);

		public Window_Settings () {
			InitializeComponent ();
			// Shows the FileVersion read from the executing assembly's file.
			labelVersion.Content = FileVersionInfo.GetVersionInfo (System.Reflection.Assembly.GetExecutingAssembly ().Location).FileVersion.ToString ();
		}

		private void lang_Checked (object sender, RoutedEventArgs e) {
			String lang = "";
			foreach (UIElement ui in langCanvas.Children) {
				if (ui is RadioButton) {
					if ((ui as RadioButton).IsChecked == true) {
						lang = (ui as RadioButton).Tag.ToString ();
						break;
					}
				}
			}

			// If no radio button is checked or setLanguage is unassigned, nothing happens and the
			// link stays as it was.
			if (setLanguage != null && lang != "") {
				setLanguage (lang);

				// "zh-tw" and "ja" get regional links, and any other code, e.g. "en", falls back
				// to the default site.
				if (lang == "zh-tw") {
					corp_link_text.Text = "www.vendor-tw.example";
					corp_link.NavigateUri = new Uri ("http://www.vendor-tw.example");
				}
				else if (lang == "ja") {
					corp_link_text.Text = "www.vendor-jp.example";
					corp_link.NavigateUri = new Uri ("http://www.vendor-jp.example");
				}
				else {
					corp_link_text.Text = "www.vendor.example";
					corp_link.NavigateUri = new Uri ("http://www.vendor.example");
				}
			}
		}

		/// <summary>
		/// Compares the Tag by exact string equality. A code with no matching button, e.g. "fr",
		/// checks lang_EN instead.
		/// </summary>
		public void setPresetLang (string lang) {
			foreach (UIElement ui in langCanvas.Children) {
				if (ui is RadioButton && (ui as RadioButton).Tag.ToString () == lang) {
					(ui as RadioButton).IsChecked = true;
					return;
				}
			}
			lang_EN.IsChecked = true;
		}

		private void closeBtn_Click (object sender, RoutedEventArgs e) {
			this.Hide ();
		}

		private void TabControl_SelectionChanged (object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
		}

		public void setDownloadComplete (Object downloadInfo) {
		}

		public void setDownloadProgress (Object downloadInfo) {
		}

		private void Hyperlink_RequestNavigate (object sender, System.Windows.Navigation.RequestNavigateEventArgs e) {
			// Hands the absolute URI to Process.Start and marks the event handled so the Hyperlink
			// does not navigate by itself.
			Process.Start (new ProcessStartInfo (e.Uri.AbsoluteUri));
			e.Handled = true;
		}

		private void thumbMove_DragStarted (object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e) {
			prePoint = Mouse.GetPosition (this);
		}

		/// <summary>
		/// Moves by the mouse offset since the last call. For example, prePoint (10,10) and pt
		/// (15,7) shift left by +5 and top by -3. prePoint is then updated, so each delta is
		/// incremental.
		/// </summary>
		private void Thumb_DragDelta (object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e) {
			var pt = Mouse.GetPosition (this);
			double deltaX = 0, deltaY = 0;

			deltaX = (pt.X - prePoint.X);
			deltaY = (pt.Y - prePoint.Y);
			double old_top = Canvas.GetTop (this);
			double old_left = Canvas.GetLeft (this);
			double newTop, newLeft;

			newTop = old_top + deltaY;
			newLeft = old_left + deltaX;

			Canvas.SetTop (this, newTop);
			Canvas.SetLeft (this, newLeft);

			prePoint = pt;
		}

		private void updateBtn_Click (object sender, RoutedEventArgs e) {
		}

	}
}
