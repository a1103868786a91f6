using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using WinForms = System.Windows.Forms;

namespace uMark_Video
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            cmbType.ItemsSource = Enum.GetValues(typeof(Watermark.WatermarkType));
            cmbPosition.ItemsSource = Enum.GetValues(typeof(Watermark.WatermarkPosition));
            cmbPlacement.ItemsSource = Enum.GetValues(typeof(Watermark.PredefinedPosition));
            cmbScroll.ItemsSource = Enum.GetValues(typeof(Watermark.ScrollDirection));
            cmbType.SelectedIndex = cmbPosition.SelectedIndex = cmbPlacement.SelectedIndex = cmbScroll.SelectedIndex = 0;
            cmbFont.ItemsSource = Fonts.SystemFontFamilies.Select(f => f.Source).OrderBy(s => s);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Common.LoadRegistration();
            // Cancel on the splash's registration panel ends the program.
            SplashWindow splash = new SplashWindow();
            splash.Owner = this;
            if (splash.ShowDialog() != true)
            {
                this.Close();
                return;
            }
            FillSavedWatermarks();
        }

        private void btnAbout_Click(object sender, RoutedEventArgs e)
        {
            AboutWindow about = new AboutWindow();
            about.Owner = this;
            about.ShowDialog();
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Multiselect = true;
            dialog.Filter = "Video files|*.mp4;*.avi;*.mkv;*.mov;*.wmv;*.flv;*.mpg;*.mpeg;*.m4v;*.webm|All files|*.*";
            if (dialog.ShowDialog(this) == true)
            {
                foreach (string file in dialog.FileNames)
                {
                    if (lstVideos.Items.Contains(file) == false)
                        lstVideos.Items.Add(file);
                }
            }
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            foreach (object item in lstVideos.SelectedItems.Cast<object>().ToList())
                lstVideos.Items.Remove(item);
        }

        private void btnBrowseImage_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = "Images|*.png;*.jpg;*.jpeg;*.bmp;*.gif";
            if (dialog.ShowDialog(this) == true)
                txtImage.Text = dialog.FileName;
        }

        /// <summary>
        /// Both colour buttons show their colour as their background, and the picked colour
        /// becomes the new background.
        /// </summary>
        private void btnColor_Click(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;
            Color color = ((SolidColorBrush)button.Background).Color;
            using (WinForms.ColorDialog dialog = new WinForms.ColorDialog())
            {
                dialog.Color = System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
                if (dialog.ShowDialog() == WinForms.DialogResult.OK)
                    button.Background = new SolidColorBrush(Color.FromArgb(dialog.Color.A, dialog.Color.R, dialog.Color.G, dialog.Color.B));
            }
        }

        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            e.Handled = e.Text.Any(c => char.IsDigit(c) == false);
        }

        private Watermark MakeWatermark()
        {
            Watermark wm = new Watermark();
            wm.Type = (Watermark.WatermarkType)cmbType.SelectedItem;
            wm.WatermarkText = txtText.Text;
            wm.WatermarkImage = txtImage.Text.Trim();
            wm.FontName = cmbFont.Text;
            wm.FontSize = int.Parse(txtFontSize.Text);
            wm.Bold = chkBold.IsChecked.Value;
            wm.Italic = chkItalic.IsChecked.Value;
            wm.Underline = chkUnderline.IsChecked.Value;
            wm.TextColor = ((SolidColorBrush)btnTextColor.Background).Color;
            wm.Shadow = chkShadow.IsChecked.Value;
            wm.ShadowColor = ((SolidColorBrush)btnShadowColor.Background).Color;
            wm.Position = (Watermark.WatermarkPosition)cmbPosition.SelectedItem;
            wm.Placement = (Watermark.PredefinedPosition)cmbPlacement.SelectedItem;
            wm.CustomTop = int.Parse(txtCustomTop.Text);
            wm.CustomLeft = int.Parse(txtCustomLeft.Text);
            wm.Transparency = (int)sldTransparency.Value;
            wm.RandomInterval = int.Parse(txtRandomInterval.Text);
            wm.Scroll = (Watermark.ScrollDirection)cmbScroll.SelectedItem;
            wm.ScrollSpeed = int.Parse(txtScrollSpeed.Text);
            return wm;
        }

        private void ShowWatermark(Watermark wm)
        {
            cmbType.SelectedItem = wm.Type;
            txtText.Text = wm.WatermarkText;
            txtImage.Text = wm.WatermarkImage;
            cmbFont.Text = wm.FontName;
            txtFontSize.Text = wm.FontSize.ToString();
            chkBold.IsChecked = wm.Bold;
            chkItalic.IsChecked = wm.Italic;
            chkUnderline.IsChecked = wm.Underline;
            btnTextColor.Background = new SolidColorBrush(wm.TextColor);
            chkShadow.IsChecked = wm.Shadow;
            btnShadowColor.Background = new SolidColorBrush(wm.ShadowColor);
            cmbPosition.SelectedItem = wm.Position;
            cmbPlacement.SelectedItem = wm.Placement;
            txtCustomTop.Text = wm.CustomTop.ToString();
            txtCustomLeft.Text = wm.CustomLeft.ToString();
            sldTransparency.Value = wm.Transparency;
            txtRandomInterval.Text = wm.RandomInterval.ToString();
            cmbScroll.SelectedItem = wm.Scroll;
            txtScrollSpeed.Text = wm.ScrollSpeed.ToString();
        }

        private void FillSavedWatermarks()
        {
            cmbSaved.ItemsSource = Directory.GetFiles(Common.AppDataFolder + "\\Settings", "*.settings").Select(f => Path.GetFileNameWithoutExtension(f)).OrderBy(s => s).ToList();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            Watermark wm = MakeWatermark();
            SaveWatermark save = new SaveWatermark();
            save.Owner = this;
            if (save.ShowDialog() != true)
                return;

            // One "Name|Value" line per property of Watermark; colours are written as #AARRGGBB.
            using (StreamWriter file = new StreamWriter(Common.AppDataFolder + "\\Settings\\" + save.SettingsName + ".settings", false))
            {
                foreach (PropertyInfo property in typeof(Watermark).GetProperties())
                    file.WriteLine(property.Name + "|" + property.GetValue(wm));
            }
            FillSavedWatermarks();
            cmbSaved.SelectedItem = save.SettingsName;
        }

        private void cmbSaved_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbSaved.SelectedItem == null)
                return;

            Watermark wm = new Watermark();
            foreach (string line in File.ReadAllLines(Common.AppDataFolder + "\\Settings\\" + cmbSaved.SelectedItem + ".settings"))
            {
                string[] parts = line.Split(new char[] { '|' }, 2);
                PropertyInfo property = typeof(Watermark).GetProperty(parts[0]);
                if (property == null)
                    continue;
                if (property.PropertyType == typeof(Color))
                    property.SetValue(wm, ColorConverter.ConvertFromString(parts[1]));
                else if (property.PropertyType.IsEnum)
                    property.SetValue(wm, Enum.Parse(property.PropertyType, parts[1]));
                else
                    property.SetValue(wm, Convert.ChangeType(parts[1], property.PropertyType));
            }
            ShowWatermark(wm);
        }

        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            Watermark wm = MakeWatermark();
            if (lstVideos.Items.Count == 0)
            {
                MessageBox.Show("Please add the videos to watermark", "uMark", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            if (wm.Type == Watermark.WatermarkType.Text && string.IsNullOrEmpty(wm.WatermarkText))
            {
                MessageBox.Show("Please provide the watermark text", "uMark", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            if (wm.Type == Watermark.WatermarkType.Image && File.Exists(wm.WatermarkImage) == false)
            {
                MessageBox.Show("Please select the watermark image", "uMark", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            OutputOptions options = new OutputOptions();
            options.Owner = this;
            if (options.ShowDialog() != true)
                return;
        }
    }
}
