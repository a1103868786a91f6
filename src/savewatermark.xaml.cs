/*
 * Asks for a watermark name and asks for confirmation before reusing a name whose .settings file
 * already exists in the Settings folder under the app-data folder. It writes nothing itself; the
 * trimmed name is left in SettingsName for the caller once DialogResult is true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Resources;
using System.IO;

namespace uMark_Video
{
    /// <summary>
    /// Interaction logic for SaveWatermark.xaml
    /// </summary>
    public partial class SaveWatermark : Window
    {
        public string SettingsName = "";
        public SaveWatermark()
        {
            InitializeComponent();            
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            SettingsName = txtName.Text.Trim();
            string file = Common.AppDataFolder + "\\Settings\\" + SettingsName + ".settings";
            // Answering No keeps the dialog open so another name can be typed.
            if (System.IO.File.Exists(file))
            {
                //ask to replace
                if (System.Windows.MessageBox.Show("Another watermark by that name already exists. Do you want to replace that watermark?", "Confirm", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    DialogResult = true;
                    this.Close();
                }
            }
            else
            {
                DialogResult = true;
                this.Close();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            txtName.Focus();
        }



    }
}
