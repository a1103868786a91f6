/*
 * Start-up dialog that either registers the program with an email address or, once activated,
 * shows the free or trial status. Window_Loaded picks which panel is visible from
 * Common.IsActivated and Common.ProgramMode. Register, Continue and Cancel end the dialog through
 * DialogResult. Buy opens a web page, and Activate Pro opens KeyWindow modally without closing
 * this dialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace uMark_Video
{
    /// <summary>
    /// Interaction logic for SplashWindow.xaml
    /// </summary>
    public partial class SplashWindow : Window
    {
        public SplashWindow()
        {
            InitializeComponent();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            this.Close();       
        }

        private void btnRegister_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtEmail.Text))
            {
                MessageBox.Show("Please provide your email", "uMark", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            // The email is trimmed and lowercased before both the format check and activation, so
            // surrounding spaces and capital letters make no difference.
            if (Common.IsValidEmail(txtEmail.Text.Trim().ToLower()))
            {
                int r = Common.ActivateEmail(txtEmail.Text.Trim().ToLower());
                // A positive result closes the dialog with true and 0 shows an error; any negative
                // result shows nothing and leaves the dialog open.
                if (r > 0)
                {
                    DialogResult = true;
                    this.Close();
                }
                if (r == 0)
                {
                    System.Windows.MessageBox.Show("There was an error registering uMark, please check your email and Internet connection and try again", "uMark", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }                    
            }
            else
            {
                MessageBox.Show("Please provide a valid email", "uMark", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }           
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (Common.IsActivated)
            {
                pnlFirst.Visibility = Visibility.Collapsed;
                pnlFree.Visibility = Visibility.Visible;

                //determining the license type
                if (Common.ProgramMode == 0)
                {
                    txtTrial.Visibility = Visibility.Collapsed;
                    txtFree.Visibility = Visibility.Visible;
                }
                else
                {
                    // Any non-zero ProgramMode is shown as a trial, with Common.TrialDay written
                    // into the TrialDay run.
                    txtTrial.Visibility = Visibility.Visible;
                    txtFree.Visibility = Visibility.Collapsed;
                    (TrialDay.Inlines.FirstInline as Run).Text = Common.TrialDay.ToString();
                }
            }
            else
            {
                pnlFirst.Visibility = Visibility.Visible;
                pnlFree.Visibility = Visibility.Collapsed;
                txtEmail.Focus();
            }           
        }

        private void btnBuy_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("http://www.landaren.com/NewCart.aspx");
        }

        private void btnContinue_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            this.Close();
        }

        private void btnActivatePro_Click(object sender, RoutedEventArgs e)
        {
            // The key window's result is not read here, and this dialog stays open afterwards.
            KeyWindow f = new KeyWindow();
            f.ShowDialog();
        }
    }
}
