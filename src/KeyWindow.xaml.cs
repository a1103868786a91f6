/*
 * Activates by email. On load the email box is prefilled from a per-user registry value. The
 * activate button passes the trimmed, lowercased email to Common.ActivateEmail and closes with a
 * true dialog result on success.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace uMark_Video
{
    public partial class KeyWindow : Window
    {
        public KeyWindow()
        {
            InitializeComponent();
        }

        private void btnActivate_Click(object sender, RoutedEventArgs e)
        {
            // Input made only of whitespace passes this check and is then trimmed to an empty
            // string before activation.
            if (String.IsNullOrEmpty(txtEmail.Text))
            {
                MessageBox.Show("Please provide your email", "uMark", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            // Only a return value of 100 counts as success; any other value shows the not-found
            // message and leaves the window open for another try.
            if (Common.ActivateEmail(txtEmail.Text.Trim().ToLower()) == 100)
            {
                MessageBox.Show("Thank you for activating Pro mode. Please restart uMark for changes to take effect.", "uMark", MessageBoxButton.OK, MessageBoxImage.Information);
                this.DialogResult = true;
                this.Close();
            }
            else
                MessageBox.Show("We could not find any order with the given email.\nPlease enter the email you had used to purchase uMark Video Watermarker", "uMark", MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            txtEmail.Text = Common.GetRegValue(Microsoft.Win32.Registry.CurrentUser, "Software\\Landaren\\uMark-Video", "Email");
        }
    }
}
