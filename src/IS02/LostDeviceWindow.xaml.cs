/*
 * A simple alert dialog: callers set its heading and body through setTitle and setText, then the
 * OK button closes it. AlertClass holds a title and extra text together.
 */
using System.Windows;
using System.Windows.Controls;

using com.dormetro.wpf_lib;

namespace com.dormetro.IS02
{
    public class AlertClass
    {
        public string alertTitle;
        public string alertTextMore;

        public AlertClass(string title, string text)
        {
            alertTitle = title;
            alertTextMore = text;
        }
    }
    
    /// <summary>
    /// LostDeviceWindow.xaml 的互動邏輯
    /// </summary>
    public partial class LostDeviceWindow : CustomWindow
    {
        public LostDeviceWindow()
        {
            InitializeComponent();
        }

        private void lostDevice_ok_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        public void setTitle(string alertText)
        {
            // The parameter shares the element's name, so this is needed to reach the XAML text
            // element.
            this.alertText.Text = alertText;
        }

        public void setText(string alertTextMore)
        {
            // As in setTitle, this separates the element from the parameter.
            this.alertTextMore.Text = alertTextMore;
        }
    }
}
