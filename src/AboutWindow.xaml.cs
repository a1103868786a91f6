/*
 * Fills an about dialog from shared state in Common. On load it shows the mode name and decides
 * which of the trial label, free-mode panel and registration panel are visible. Two handlers open
 * web pages in the default browser. The register button opens KeyWindow modally so the user can
 * activate with an email.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Diagnostics;

namespace uMark_Video
{
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            this.InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            lblVersion.Content = "Version: 1.3";
            // The mode enum's name gets " Mode" appended, so Pro reads "Pro Mode".
            lblMode.Content = Common.ProgramMode.ToString() + " Mode";
            if (Common.ProgramMode == Common.Mode.Free)
            {
                lblTrial.Visibility = System.Windows.Visibility.Collapsed;
                spFreeMode.Visibility = System.Windows.Visibility.Visible;
                pnlRegInfo.Visibility = System.Windows.Visibility.Collapsed;
            }
            else if (Common.ProgramMode == Common.Mode.Pro)
            {
                // pro mode
                if (Common.TrialDay > 0 && Common.TrialDay <= 15)
                {
                    // still in trial period
                    lblTrial.Visibility = System.Windows.Visibility.Visible;
                    // Only trial days 1 through 15 reach this line; day 7 shows "Day 7/15 of trial
                    // period". The free-mode panel stays visible while the trial runs.
                    lblTrial.Content= string.Format("Day {0}/15 of trial period", Common.TrialDay.ToString());
                    spFreeMode.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    // trial period over
                    lblTrial.Visibility = System.Windows.Visibility.Collapsed;
                    // Any other trial day, including 0 or anything above 15, is treated as
                    // registered Pro and shows the stored email.
                    spFreeMode.Visibility = System.Windows.Visibility.Collapsed;
                    pnlRegInfo.Visibility = System.Windows.Visibility.Visible;
                    txtRegEmail.Text = "Registered to: " + Common.RegisteredEmail;
                }
            }
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start("http://www.landaren.example/Products/uMark-Video/Default.aspx");
        }

        private void btnBuy_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("http://www.landaren.example/NewCart.aspx");
        }

        private void btnRegister_Click(object sender, RoutedEventArgs e)
        {
            KeyWindow KW = new KeyWindow();
            // ShowDialog blocks until the key window closes, and its result is not checked, so
            // these labels are not refreshed after an activation.
            KW.ShowDialog();
        }
    }
}
