/*
 * Collects the output settings for a watermarking run, checks them, and hands them over through
 * static fields on Common before the window closes with DialogResult true. On load it restores
 * defaults from Output.settings.txt in the app-data folder. When the default box is ticked, Start
 * writes the current choices back to that file as one Key|Value line per setting, using -1 for any
 * value left on auto. Checkbox handlers keep dependent controls in step: choosing original folders
 * disables the path box, overwrite rules out a suffix, and a fixed output size forces automatic
 * video bitrate. Handlers ignore events until the window has loaded.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using System.Windows.Resources;
using System.IO;
using System.Text.RegularExpressions;


namespace uMark_Video
{
    /// <summary>
    /// Interaction logic for OutputOptions.xaml
    /// </summary>
    public partial class OutputOptions : Window
    {
        /// <summary>
        /// Set in Window_Loaded before ReadOutputDefaults, so the checkbox handlers stay idle while
        /// the XAML initial states are applied but do run for restored defaults; for example, a
        /// saved Overwrite|True also unticks and locks the suffix box.
        /// </summary>
        private bool HasWindowsLoaded = false;        

        public OutputOptions()
        {
            InitializeComponent();
        }

        //advance options button clicked
        private void hlkAdvanceOptions_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Toggles the advanced grid and relabels the link, relying on the link's first inline
            // being a Run for the cast.
            if (grdAdvanceOptions.Visibility == Visibility.Collapsed)
            {
                grdAdvanceOptions.Visibility = Visibility.Visible;
                (hlkAdvanceOptions.Inlines.FirstInline as Run).Text = "Hide Advance Options";

                //in free version disable programatically to preservce the properties that user might have applied from the gui, might have loaded a free project having pro features
                if (Common.ProgramMode == 0)
                {
                    // Forces the advanced controls back to the values btnStart treats as automatic
                    // (first format, auto bitrates, auto size and resolution, audio kept) and
                    // locks the grid so they can't be changed.
                    grdAdvanceOptions.IsEnabled = false;
                    cmbOutputType.SelectedIndex = 0;//default format
                    chkAutoVBitrate.IsChecked = true;
                    chkAutoABitrate.IsChecked = true;
                    chkRemoveAudio.IsChecked = false;
                    chkAutoOutputSize.IsChecked = true;
                    chkAutoOutputResolution.IsChecked = true;

                    MessageBox.Show("To use these advance options please upgrade to Pro", "uMark", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
                else
                {
                    grdAdvanceOptions.IsEnabled = true;
                }
            }
            else
            {
                grdAdvanceOptions.Visibility = Visibility.Collapsed;
                (hlkAdvanceOptions.Inlines.FirstInline as Run).Text = "Show Advance Options";
            }
        }

        /// <summary>
        /// Lets the user pick or create a folder with the Windows Forms dialog; cancelling leaves
        /// the path box unchanged.
        /// </summary>
        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                dialog.ShowNewFolderButton = true;
                System.Windows.Forms.DialogResult result = dialog.ShowDialog();

                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    txtOutputPath.Text = dialog.SelectedPath;
                }
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            HasWindowsLoaded = true;
            txtOutputPath.Focus();
            ReadOutputDefaults();
        }

        /// <summary>
        /// Validates the choices in a fixed order and copies each into Common as it goes. Any
        /// failed check shows a message and returns with the window still open, so Common may
        /// already hold some new values; only DialogResult true marks a complete set.
        /// </summary>
        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            // An empty or blank path is accepted only when saving to the original folders. In that
            // case the path is replaced by the OriginalFolder key below.
            if (string.IsNullOrWhiteSpace(txtOutputPath.Text))
            {
                

                //if saving to the same direc
                if (chkSameDirectory.IsChecked.Value==false)
                {
                    MessageBox.Show("Please select a folder to save watermarked videos to", "uMark", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
                
            }

            //check if saving to the same directory , and not checking prefix and not checking overwrite then an extra warning
            if (chkSameDirectory.IsChecked.Value)
            {
                // Original folders with neither overwrite nor a suffix would write over the source
                // files, so the user must confirm. A Yes ticks Overwrite, which also fires
                // chkOverwrite_Checked and clears the suffix option, and the overwrite prompt
                // below still follows.
                if (chkOverwrite.IsChecked.Value == false)
                {
                    if (chkAddSuffix.IsChecked.Value == false)
                    {
                        if (MessageBox.Show("You have chosen to save videos in the original folders but you have not selected a prefix. This will OVERWRITE your original videos.\n\nAre you sure you want to proceed?", "uMark", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                        {
                            return;
                        }
                        else
                        {
                            chkOverwrite.IsChecked = true;
                        }
                    }
                    
                }                
            }



            // A second, separate confirmation for overwriting runs whether Overwrite was ticked
            // directly or was just set by the prompt above.
            if (chkSameDirectory.IsChecked.Value)
            {
                if (chkOverwrite.IsChecked.Value)
                {
                    if (MessageBox.Show("You have chosen to OVERWRITE your original videos. This will replace your original videos with watermarked videos and you will not be able to remove the watermarks.\n\nAre you absolutely sure you want to proceed?", "uMark", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                    {
                        return;
                    }
                }
            }

            if (chkSameDirectory.IsChecked.Value)
            {
                // ReadOutputDefaults recognises this same key and ticks the original-folders box
                // instead of filling the path.
                Common.OutputPath = "OriginalFolder";//special key to determine that user wants to save to original directory
                Common.Overwrite = chkOverwrite.IsChecked.Value;
            }
            else
            {
                // Overwrite applies only to original folders, so a chosen folder always stores
                // false.
                Common.OutputPath = txtOutputPath.Text.Trim();
                Common.Overwrite = false;
            }


            Common.PreserveFolderStructure = chkPreserveDirectoryStructure.IsChecked.Value;
            // A ticked suffix box with blank text stops the start; an unticked box stores an empty
            // suffix, which ReadOutputDefaults later reads as no suffix.
            if (chkAddSuffix.IsChecked.Value)
            {
                if (string.IsNullOrWhiteSpace(txtSuffix.Text))
                {
                    MessageBox.Show("Please provide a suffix", "uMark", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                Common.Suffix = txtSuffix.Text.Trim();
            }
            else
            {
                Common.Suffix = "";
            }
            // The format is stored as the selected ComboBoxItem's content text, and
            // ReadOutputDefaults reselects the item whose content matches that text.
            Common.OutputFormat = (cmbOutputType.SelectedItem as System.Windows.Controls.ComboBoxItem).Content.ToString();
            Common.RemoveAudio = chkRemoveAudio.IsChecked.Value;

            // -1 means automatic and stays in place when the auto box is ticked or the text box is
            // empty; ABitrate, OutputSize and OutputWidth follow the same pattern.
            Common.VBitrate = -1;
            if (chkAutoVBitrate.IsChecked.Value == false)
            {
                if (string.IsNullOrEmpty(txtVBitrate.Text) == false)
                {
                    // The textboxes accept only digits while typing, but pasted text bypasses
                    // PreviewTextInput, and a very long number such as "99999999999" overflows,
                    // so ParseNumber stops the start on either.
                    if (ParseNumber(txtVBitrate, out Common.VBitrate) == false)
                        return;
                }
            }

            Common.ABitrate = -1;
            if (chkAutoABitrate.IsChecked.Value == false)
            {
                if (string.IsNullOrEmpty(txtABitrate.Text) == false)
                {
                    if (ParseNumber(txtABitrate, out Common.ABitrate) == false)
                        return;
                }
            }

            Common.OutputSize = -1;
            if (chkAutoOutputSize.IsChecked.Value == false)
            {
                if (string.IsNullOrEmpty(txtOutputSize.Text) == false)
                {
                    // A fixed output size overrides any typed video bitrate: with VBitrate 2000
                    // and OutputSize 50, Common ends with VBitrate -1 and OutputSize 50, matching
                    // chkAutoOutputSize_Unchecked, which ticks auto video bitrate.
                    Common.VBitrate = -1;
                    if (ParseNumber(txtOutputSize, out Common.OutputSize) == false)
                        return;
                }
            }

            Common.OutputWidth = -1;
            if (chkAutoOutputResolution.IsChecked.Value == false)
            {
                if (string.IsNullOrEmpty(txtOutputWidth.Text) == false)
                {
                    if (ParseNumber(txtOutputWidth, out Common.OutputWidth) == false)
                        return;
                }
            }
            // An empty copies box means a single copy.
            if (string.IsNullOrEmpty(txtNumberOfCopies.Text))
            {
                Common.NumberOfCopies = 1;
            }
            else
            {
                if (ParseNumber(txtNumberOfCopies, out Common.NumberOfCopies) == false)
                    return;
            }



            //saving this as default
            if (chkDefault.IsChecked.Value)
            {
                // Replaces the whole file with one Key|Value line per setting; booleans are
                // written by ToString as True or False, the form ReadOutputDefaults compares
                // against.
                using (StreamWriter file = new StreamWriter(Common.AppDataFolder + "\\Output.settings.txt", false))
                {
                    file.WriteLine("OutputPath" + "|" + Common.OutputPath);
                    file.WriteLine("PreserveFolderStructure" + "|" + Common.PreserveFolderStructure.ToString());
                    file.WriteLine("Overwrite" + "|" + Common.Overwrite.ToString());
                    file.WriteLine("Suffix" + "|" + Common.Suffix);
                    file.WriteLine("OutputFormat" + "|" + Common.OutputFormat);
                    file.WriteLine("RemoveAudio" + "|" + Common.RemoveAudio.ToString());
                    file.WriteLine("VBitrate" + "|" + Common.VBitrate.ToString());
                    file.WriteLine("ABitrate" + "|" + Common.ABitrate.ToString());
                    file.WriteLine("OutputSize" + "|" + Common.OutputSize.ToString());
                    file.WriteLine("OutputWidth" + "|" + Common.OutputWidth.ToString());
                    file.WriteLine("NumberOfCopies" + "|" + Common.NumberOfCopies.ToString());
                }
            }

            // Only this path gives the caller a true result from ShowDialog.
            DialogResult = true;
            this.Close();

        }

        /// <summary>
        /// Applies saved defaults line by line: each line is split on '|' and the first part picks
        /// the control, so lines may come in any order and unknown keys are skipped. A missing file
        /// leaves the XAML defaults, and boolean keys other than RemoveAudio only tick a box on
        /// True, leaving it as it is otherwise.
        /// </summary>
        private void ReadOutputDefaults()
        {
            string settingsFile = Common.AppDataFolder+"\\Output.settings.txt";
            if (System.IO.File.Exists(settingsFile))
            {
                string[] lines = System.IO.File.ReadAllLines(settingsFile);
                foreach (string line in lines)
                {
                    string[] parts = line.Split('|');
                    if (parts[0] == "OutputPath")
                    {
                        if (parts[1] == "OriginalFolder")
                        {
                            //same location as input
                            chkSameDirectory.IsChecked = true;
                        }
                        else
                        {
                            txtOutputPath.Text = parts[1];
                        }
                    }
                    if (parts[0] == "PreserveFolderStructure")
                    {
                        // An exact, case-sensitive match on True as written by bool.ToString;
                        // RemoveAudio instead goes through ParseTrueFalse, which ignores case.
                        if (parts[1] == "True")
                        {
                            chkPreserveDirectoryStructure.IsChecked = true;
                        }
                    }
                    if (parts[0] == "Overwrite")
                    {
                        if (parts[1] == "True")
                        {
                            chkOverwrite.IsChecked = true;
                        }
                    }
                    if (parts[0] == "Suffix")
                    {
                        if (string.IsNullOrEmpty(parts[1]) == false)
                        {
                            chkAddSuffix.IsChecked = true;
                            txtSuffix.Text = parts[1];
                        }
                    }
                    if (parts[0] == "OutputFormat")
                    {
                        // Selects the first item whose content text equals the saved format; no
                        // match keeps the current selection.
                        foreach (System.Windows.Controls.ComboBoxItem item in cmbOutputType.Items)
                        {
                            if (item.Content.ToString() == parts[1])
                            {
                                item.IsSelected = true;
                                break;
                            }
                        }
                    }
                    if (parts[0] == "RemoveAudio")
                    {
                        chkRemoveAudio.IsChecked = ParseTrueFalse(parts[1]);
                    }
                    // A value other than -1 unticks auto and restores the text unparsed; for
                    // example, VBitrate|2000 shows 2000, and it is only parsed when Start is
                    // clicked.
                    if (parts[0] == "VBitrate")
                    {
                        //-1 means auto
                        if (parts[1] == "-1")
                        {
                            chkAutoVBitrate.IsChecked = true;
                        }
                        else
                        {
                            chkAutoVBitrate.IsChecked = false;
                            txtVBitrate.Text = parts[1];
                        }
                    }
                    if (parts[0] == "ABitrate")
                    {
                        //-1 means auto
                        if (parts[1] == "-1")
                        {
                            chkAutoABitrate.IsChecked = true;
                        }
                        else
                        {
                            chkAutoABitrate.IsChecked = false;
                            txtABitrate.Text = parts[1];
                        }
                    }
                    if (parts[0] == "OutputSize")
                    {
                        //-1 means auto
                        if (parts[1] == "-1")
                        {
                            chkAutoOutputSize.IsChecked = true;
                        }
                        else
                        {
                            chkAutoOutputSize.IsChecked = false;
                            txtOutputSize.Text = parts[1];
                        }
                    }
                    if (parts[0] == "OutputWidth")
                    {
                        //-1 means auto
                        if (parts[1] == "-1")
                        {
                            chkAutoOutputResolution.IsChecked = true;
                        }
                        else
                        {
                            chkAutoOutputResolution.IsChecked = false;
                            txtOutputWidth.Text = parts[1];
                        }
                    }
                    // Copied as is; an empty value leaves the box empty, which Start treats as one
                    // copy.
                    if (parts[0] == "NumberOfCopies")
                    {
                        txtNumberOfCopies.Text = parts[1];
                    }
                }
            }
        }


        private void NumberValidationTextBox(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            // The regex rejects any typed text containing a non-digit. Minus signs and decimals
            // cannot be entered, so typed values are never negative. Pasted text is checked
            // only by ParseNumber when Start is clicked.
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// Reads the whole box text with int.TryParse, which allows surrounding spaces and a
        /// leading sign, so a pasted " -5 " gives -5. On failure it shows a message, returns false
        /// and leaves value at 0; being static, it needs no window instance.
        /// </summary>
        internal static bool ParseNumber(TextBox box, out int value)
        {
            if (int.TryParse(box.Text, out value))
                return true;

            MessageBox.Show("Please enter a valid number", "uMark", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            return false;
        }

        /// <summary>
        /// Ignores case: "true", "True" and "TRUE" give true, and anything else, including an empty
        /// string, gives false.
        /// </summary>
        private bool ParseTrueFalse(string s)
        {
            if (s.ToUpper() == "TRUE")
                return true;
            else
                return false;
        }

        private void chkAutoVBitrate_Unchecked(object sender, RoutedEventArgs e)
        {
            if (HasWindowsLoaded == false)
                return;

            txtVBitrate.Focus();
        }

        private void chkAutoABitrate_Unchecked(object sender, RoutedEventArgs e)
        {
            if (HasWindowsLoaded == false)
                return;

            txtABitrate.Focus();
        }

        /// <summary>
        /// Choosing a fixed size switches video bitrate to auto, clears its text and shows the info
        /// label; chkAutoOutputSize_Checked hides the label again but leaves the bitrate setting as
        /// it is.
        /// </summary>
        private void chkAutoOutputSize_Unchecked(object sender, RoutedEventArgs e)
        {
            if (HasWindowsLoaded == false)
                return;

            txtOutputSize.Focus();
            lblAutoVBitInfo.Visibility = Visibility.Visible;
            chkAutoVBitrate.IsChecked = true;
            txtVBitrate.Text = "";
        }

        private void chkAutoOutputResolution_Unchecked(object sender, RoutedEventArgs e)
        {
            if (HasWindowsLoaded == false)
                return;

            txtOutputWidth.Focus();
        }

        private void chkAutoOutputSize_Checked(object sender, RoutedEventArgs e)
        {
            if (HasWindowsLoaded == false)
                return;

            lblAutoVBitInfo.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Writing to the original folders leaves the path box unused, so it is disabled, and
        /// btnStart ignores its text in that mode.
        /// </summary>
        private void chkSameDirectory_Checked(object sender, RoutedEventArgs e)
        {
            if (HasWindowsLoaded == false)
                return;

            txtOutputPath.IsEnabled = false;
        }

        /// <summary>
        /// Overwrite only applies with original folders, so leaving that mode unticks it, which in
        /// turn fires chkOverwrite_Unchecked and re-enables the suffix box.
        /// </summary>
        private void chkSameDirectory_Unchecked(object sender, RoutedEventArgs e)
        {
            if (HasWindowsLoaded == false)
                return;

            txtOutputPath.IsEnabled = true;
            chkOverwrite.IsChecked = false;
        }

        /// <summary>
        /// Overwrite and a suffix exclude each other: ticking Overwrite unticks and locks the
        /// suffix box, and unticking Overwrite unlocks the box without re-ticking it.
        /// </summary>
        private void chkOverwrite_Checked(object sender, RoutedEventArgs e)
        {
            if (HasWindowsLoaded == false)
                return;

            chkAddSuffix.IsEnabled = false;
            chkAddSuffix.IsChecked = false;
        }

        private void chkOverwrite_Unchecked(object sender, RoutedEventArgs e)
        {
            if (HasWindowsLoaded == false)
                return;

            chkAddSuffix.IsEnabled = true;
        }

    }
}
