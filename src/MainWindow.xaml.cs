/*
 * Holds the main window, where the user lists videos, sets up a text or image watermark, saves and
 * loads watermark settings, and starts the batch. MakeWatermark reads the form into a Watermark
 * and ShowWatermark writes one back, so saving and loading settings both pass through these two
 * methods. A start draws text into a PNG once with DrawText. It then builds an ffmpeg filter graph
 * for each copy with OverlayFilter and hands each video and copy to Common.WatermarkVideo on a
 * worker task, one at a time. The output options that WatermarkVideo reads are the static fields
 * of Common, which the OutputOptions dialog sets just before the run.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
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
            // Selecting the first value of each enum up front means the casts of SelectedItem in
            // MakeWatermark do not meet a null selection.
            cmbType.SelectedIndex = cmbPosition.SelectedIndex = cmbPlacement.SelectedIndex = cmbScroll.SelectedIndex = 0;
            cmbFont.ItemsSource = Fonts.SystemFontFamilies.Select(f => f.Source).OrderBy(s => s);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The registration is read before the splash is shown, because the splash reads
            // ProgramMode. Reading it also creates the Settings folder that FillSavedWatermarks
            // lists below, so Directory.GetFiles does not meet a missing folder on a first run.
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
                    // The list holds the paths as strings, so a file already listed under the same
                    // path string is not added a second time.
                    if (lstVideos.Items.Contains(file) == false)
                        lstVideos.Items.Add(file);
                }
            }
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            // The selection is copied to a list first, because removing items changes
            // SelectedItems while it is being enumerated.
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
            // This cast needs the button's Background to be a SolidColorBrush. ShowWatermark and
            // this handler only ever set one.
            Color color = ((SolidColorBrush)button.Background).Color;
            using (WinForms.ColorDialog dialog = new WinForms.ColorDialog())
            {
                // The colour is converted between the WPF and Windows Forms colour types field by
                // field, alpha included, so a colour keeps its opacity through the dialog.
                dialog.Color = System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
                if (dialog.ShowDialog() == WinForms.DialogResult.OK)
                    button.Background = new SolidColorBrush(Color.FromArgb(dialog.Color.A, dialog.Color.R, dialog.Color.G, dialog.Color.B));
            }
        }

        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // Any typed character that is not a digit is swallowed, so a minus sign or a decimal
            // point cannot be typed into these fields.
            e.Handled = e.Text.Any(c => char.IsDigit(c) == false);
        }

        private Watermark MakeWatermark()
        {
            // An emptied or pasted number field stops the save or start with a message.
            int fontSize, customTop, customLeft, randomInterval, scrollSpeed;
            if (OutputOptions.ParseNumber(txtFontSize, out fontSize) == false
                || OutputOptions.ParseNumber(txtCustomTop, out customTop) == false
                || OutputOptions.ParseNumber(txtCustomLeft, out customLeft) == false
                || OutputOptions.ParseNumber(txtRandomInterval, out randomInterval) == false
                || OutputOptions.ParseNumber(txtScrollSpeed, out scrollSpeed) == false)
                return null;

            Watermark wm = new Watermark();
            wm.Type = (Watermark.WatermarkType)cmbType.SelectedItem;
            wm.WatermarkText = txtText.Text;
            wm.WatermarkImage = txtImage.Text.Trim();
            wm.FontName = cmbFont.Text;
            wm.FontSize = fontSize;
            wm.Bold = chkBold.IsChecked.Value;
            wm.Italic = chkItalic.IsChecked.Value;
            wm.Underline = chkUnderline.IsChecked.Value;
            wm.TextColor = ((SolidColorBrush)btnTextColor.Background).Color;
            wm.Shadow = chkShadow.IsChecked.Value;
            wm.ShadowColor = ((SolidColorBrush)btnShadowColor.Background).Color;
            wm.Position = (Watermark.WatermarkPosition)cmbPosition.SelectedItem;
            wm.Placement = (Watermark.PredefinedPosition)cmbPlacement.SelectedItem;
            wm.CustomTop = customTop;
            wm.CustomLeft = customLeft;
            // The slider value is truncated to a whole number. OverlayFilter turns it into an
            // opacity of (100 - Transparency) per cent.
            wm.Transparency = (int)sldTransparency.Value;
            wm.RandomInterval = randomInterval;
            wm.Scroll = (Watermark.ScrollDirection)cmbScroll.SelectedItem;
            wm.ScrollSpeed = scrollSpeed;
            return wm;
        }

        private void ShowWatermark(Watermark wm)
        {
            // This mirrors MakeWatermark field for field. A property added to one method also
            // needs adding to the other, and saved files carry only what MakeWatermark fills in.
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
            // Only the names without extension are listed, and btnSave_Click and
            // cmbSaved_SelectionChanged add the folder and ".settings" back to reach the file.
            cmbSaved.ItemsSource = Directory.GetFiles(Common.AppDataFolder + "\\Settings", "*.settings").Select(f => Path.GetFileNameWithoutExtension(f)).OrderBy(s => s).ToList();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            Watermark wm = MakeWatermark();
            if (wm == null)
                return;
            SaveWatermark save = new SaveWatermark();
            save.Owner = this;
            if (save.ShowDialog() != true)
                return;

            // One "Name|Value" line per property of Watermark; colours are written as #AARRGGBB.
            using (StreamWriter file = new StreamWriter(Common.AppDataFolder + "\\Settings\\" + save.SettingsName + ".settings", false))
            {
                // Each public property is written with its ToString. Enums come out as their
                // names, which cmbSaved_SelectionChanged reads back with Enum.Parse. An existing
                // file of the same name is overwritten, because the writer does not append.
                foreach (PropertyInfo property in typeof(Watermark).GetProperties())
                    file.WriteLine(property.Name + "|" + property.GetValue(wm));
            }
            FillSavedWatermarks();
            // Selecting the new name raises cmbSaved_SelectionChanged, which reads the file just
            // written back into the form.
            cmbSaved.SelectedItem = save.SettingsName;
        }

        private void cmbSaved_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selection becomes null when FillSavedWatermarks replaces the ItemsSource, and
            // there is then no file to read.
            if (cmbSaved.SelectedItem == null)
                return;

            Watermark wm = new Watermark();
            foreach (string line in File.ReadAllLines(Common.AppDataFolder + "\\Settings\\" + cmbSaved.SelectedItem + ".settings"))
            {
                // The line is split at its first '|' only, so a watermark text containing '|'
                // stays whole in parts[1].
                string[] parts = line.Split(new char[] { '|' }, 2);
                PropertyInfo property = typeof(Watermark).GetProperty(parts[0]);
                // A name that no longer matches a property of Watermark is skipped, so older files
                // still load.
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

        private async void btnStart_Click(object sender, RoutedEventArgs e)
        {
            Watermark wm = MakeWatermark();
            if (wm == null)
                return;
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

            // The picture is made here, as WPF needs the UI thread; each ffmpeg run goes off it.
            string picture = wm.Type == Watermark.WatermarkType.Text ? DrawText(wm) : wm.WatermarkImage;
            List<string> videos = lstVideos.Items.Cast<string>().ToList();
            string sharedFolder = Common.SharedFolder(videos);
            // Each video is written once per copy. For example, 4 videos with 3 copies give a
            // total of 12 runs.
            int total = videos.Count * Common.NumberOfCopies, written = 0, failed = 0;
            // The button stays disabled until the loop ends, so a second batch cannot start while
            // the awaited runs are still going.
            btnStart.IsEnabled = false;
            foreach (string video in videos)
            {
                for (int copy = 1; copy <= Common.NumberOfCopies; copy++)
                {
                    txtStatus.Text = string.Format("Watermarking {0} of {1}: {2}", written + failed + 1, total, video);
                    // The filter is built for each copy, because a random position mixes the copy
                    // number into its hash. Each copy of a video therefore moves differently.
                    string filter = OverlayFilter(wm, copy);
                    // The lambda captures this local rather than the loop counter, so the task
                    // reads a value that the loop does not change.
                    int n = copy;
                    if (await Task.Run(() => Common.WatermarkVideo(video, n, sharedFolder, picture, filter)))
                        written++;
                    else
                        failed++;
                }
            }
            btnStart.IsEnabled = true;
            txtStatus.Text = "";
            MessageBox.Show(string.Format("{0} files written, {1} failed.", written, failed) + (failed > 0 ? "\nThe errors are in the log in " + Common.AppDataFolder : ""),
                "uMark", MessageBoxButton.OK, failed > 0 ? MessageBoxImage.Exclamation : MessageBoxImage.Information);
        }

        /// <summary>
        /// Draws the watermark text once, with a shadow 2 px lower and to the right when set, into
        /// a PNG file in the temp folder.
        /// </summary>
        private static string DrawText(Watermark wm)
        {
            // Underline is not part of the typeface; it is set on the FormattedText below as a
            // decoration.
            Typeface typeface = new Typeface(new FontFamily(wm.FontName), wm.Italic ? FontStyles.Italic : FontStyles.Normal,
                wm.Bold ? FontWeights.Bold : FontWeights.Normal, FontStretches.Normal);
            FormattedText text = new FormattedText(wm.WatermarkText, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                typeface, wm.FontSize, new SolidColorBrush(wm.ShadowColor), 1.0);
            if (wm.Underline)
                text.SetTextDecorations(TextDecorations.Underline);

            DrawingVisual visual = new DrawingVisual();
            using (DrawingContext dc = visual.RenderOpen())
            {
                if (wm.Shadow)
                    dc.DrawText(text, new Point(2, 2));
                text.SetForegroundBrush(new SolidColorBrush(wm.TextColor));
                dc.DrawText(text, new Point(0, 0));
            }
            // The bitmap is 2 pixels wider and taller than the text, so the shadow offset by (2,
            // 2) is not cut off. At 96 dpi, one WPF unit is one pixel, so FontSize is in pixels.
            RenderTargetBitmap bitmap = new RenderTargetBitmap((int)Math.Ceiling(text.WidthIncludingTrailingWhitespace) + 2,
                (int)Math.Ceiling(text.Height) + 2, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(visual);
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            // The same temp file name is used on every start, so each batch overwrites the last
            // picture.
            string file = Path.GetTempPath() + "uMark-watermark.png";
            using (FileStream stream = File.Create(file))
                encoder.Save(stream);
            return file;
        }

        /// <summary>
        /// The ffmpeg filter graph: the video, first scaled to OutputWidth unless that is -1, with
        /// the picture overlaid (100 - Transparency) per cent opaque at the watermark's position.
        /// W and H are the frame's size, w and h the picture's, t the time in seconds.
        /// </summary>
        private static string OverlayFilter(Watermark wm, int copy)
        {
            // The enum value v of Placement picks column v % 3 and row v / 3. For example, value 5
            // gives x = W-w-10 and y = (H-h)/2, which is 10 px from the right edge and centred
            // vertically.
            string[] lefts = { "10", "(W-w)/2", "W-w-10" };
            string[] tops = { "10", "(H-h)/2", "H-h-10" };
            string x = lefts[(int)wm.Placement % 3];
            string y = tops[(int)wm.Placement / 3];
            if (wm.Position == Watermark.WatermarkPosition.Custom)
            {
                x = wm.CustomLeft.ToString();
                y = wm.CustomTop.ToString();
            }
            else if (wm.Position == Watermark.WatermarkPosition.Random)
            {
                // a pseudo-random place for each interval, from a hash of the interval and the copy
                string interval = "floor(t/" + wm.RandomInterval + ")";
                // The sine of the interval and copy, scaled, is reduced to its fraction between 0
                // and 1 and multiplied by the free space (W-w or H-h), so the picture always fits
                // in the frame. With a RandomInterval of 5, the place holds from t = 0 to t = 4.99
                // and then changes.
                x = "(W-w)*abs(mod(sin(" + interval + "*12.9898+" + copy + "*78.233)*43758.5453,1))";
                y = "(H-h)*abs(mod(sin(" + interval + "*39.3468+" + copy + "*11.135)*43758.5453,1))";
            }

            // scrolling runs across the whole frame and starts again
            string distance = "mod(t*" + wm.ScrollSpeed + ",";
            // A scroll replaces the x or y chosen above and leaves the other axis as it is. For
            // left to right, x starts at -w, just off the left edge, and wraps after passing W.
            // With speed 100, W = 640 and w = 160, one pass takes (640 + 160) / 100 = 8 s.
            if (wm.Scroll == Watermark.ScrollDirection.LeftToRight)
                x = distance + "W+w)-w";
            else if (wm.Scroll == Watermark.ScrollDirection.RightToLeft)
                x = "W-" + distance + "W+w)";
            else if (wm.Scroll == Watermark.ScrollDirection.TopToBottom)
                y = distance + "H+h)-h";
            else if (wm.Scroll == Watermark.ScrollDirection.BottomToTop)
                y = "H-" + distance + "H+h)";

            // The invariant culture writes the opacity with a decimal point whatever the user's
            // locale. For example, a Transparency of 30 gives aa=0.7. The "null" filter passes the
            // video through unchanged, and scale with a height of -2 keeps the aspect ratio with
            // an even height.
            return string.Format(CultureInfo.InvariantCulture, "[1:v]format=rgba,colorchannelmixer=aa={0}[wm];[0:v]{1}[v];[v][wm]overlay=x='{2}':y='{3}'",
                (100 - wm.Transparency) / 100.0, Common.OutputWidth == -1 ? "null" : "scale=" + Common.OutputWidth + ":-2", x, y);
        }
    }
}
