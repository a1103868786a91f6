using Microsoft.Win32;
using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;

namespace uMark_Video
{
    /// <summary>
    /// State and helpers shared by the windows: the registration and licence mode, the output
    /// options that OutputOptions stores, and the log. It uses no WPF type.
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// Free must stay 0: SplashWindow and OutputOptions compare ProgramMode with 0.
        /// </summary>
        public enum Mode
        {
            Free,
            Pro
        }

        public static Mode ProgramMode = Mode.Free;
        public static int TrialDay = 0;
        public static string RegisteredEmail = "";
        public static bool IsActivated = false;

        // output options, stored by OutputOptions; -1 means automatic
        public static string OutputPath = "";
        public static bool Overwrite = false;
        public static bool PreserveFolderStructure = false;
        public static string Suffix = "";
        public static string OutputFormat = "Default";
        public static bool RemoveAudio = false;
        public static int VBitrate = -1;
        public static int ABitrate = -1;
        public static int OutputSize = -1;
        public static int OutputWidth = -1;
        public static int NumberOfCopies = 1;

        public static string AppDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\uMark-Video";

        /// <summary>
        /// The licence server's address, from the appSettings key ActivationUrl of App.config.
        /// </summary>
        public static string ActivationUrl = ConfigurationManager.AppSettings["ActivationUrl"];

        private const string RegKey = "Software\\Landaren\\uMark-Video";

        public static void WriteLog(string text)
        {
            File.AppendAllText(AppDataFolder + "\\Log.txt", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + text + Environment.NewLine);
        }

        /// <summary>
        /// The value as a string, or "" when the key or the value is missing.
        /// </summary>
        public static string GetRegValue(RegistryKey root, string key, string name)
        {
            using (RegistryKey k = root.OpenSubKey(key))
            {
                if (k == null || k.GetValue(name) == null)
                    return "";
                return k.GetValue(name).ToString();
            }
        }

        public static bool IsValidEmail(string email)
        {
            return Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }

        /// <summary>
        /// Asks the licence server about the e-mail. 100: a Pro order exists; another positive
        /// number: the e-mail is registered with no order; negative: refused; 0: no answer.
        /// A positive answer stores the e-mail, and the registration date only the first time,
        /// so that registering again never restarts the trial.
        /// </summary>
        public static int ActivateEmail(string email)
        {
            int result;
            try
            {
                using (WebClient client = new WebClient())
                {
                    result = int.Parse(client.DownloadString(ActivationUrl + "?email=" + Uri.EscapeDataString(email)).Trim());
                }
            }
            catch (Exception ex)
            {
                WriteLog("Activation failed: " + ex.Message);
                return 0;
            }

            if (result > 0)
            {
                using (RegistryKey k = Registry.CurrentUser.CreateSubKey(RegKey))
                {
                    k.SetValue("Email", email);
                    if (k.GetValue("RegDate") == null)
                        k.SetValue("RegDate", DateTime.Today.ToString("yyyy-MM-dd"));
                    if (result == 100)
                        k.SetValue("Mode", "Pro");
                }
            }
            return result;
        }

        /// <summary>
        /// Called once at start: creates the data folders and reads the registration and the mode.
        /// A stored Pro order gives Pro; else the 15-day trial counts from the registration date.
        /// </summary>
        public static void LoadRegistration()
        {
            Directory.CreateDirectory(AppDataFolder + "\\Settings");
            RegisteredEmail = GetRegValue(Registry.CurrentUser, RegKey, "Email");
            IsActivated = RegisteredEmail != "";
            TrialDay = 0;
            if (GetRegValue(Registry.CurrentUser, RegKey, "Mode") == "Pro")
            {
                ProgramMode = Mode.Pro;
                return;
            }

            string regDate = GetRegValue(Registry.CurrentUser, RegKey, "RegDate");
            if (regDate != "")
                TrialDay = (int)(DateTime.Today - DateTime.ParseExact(regDate, "yyyy-MM-dd", CultureInfo.InvariantCulture)).TotalDays + 1;
            ProgramMode = (TrialDay >= 1 && TrialDay <= 15) ? Mode.Pro : Mode.Free;
        }
    }
}
