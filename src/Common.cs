using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace uMark_Video
{
    /// <summary>
    /// State and helpers shared by the windows: the registration and licence mode, the output
    /// options that OutputOptions stores, the log, and the ffmpeg runs. It uses no WPF type.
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
                object value = k == null ? null : k.GetValue(name);
                return value == null ? "" : value.ToString();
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

        /// <summary>
        /// The deepest folder that holds all the videos; null when they share none (other drives).
        /// </summary>
        public static string SharedFolder(IEnumerable<string> videos)
        {
            string shared = null;
            foreach (string video in videos)
            {
                string folder = Path.GetDirectoryName(video);
                if (shared == null)
                    shared = folder;
                while (shared != null && (folder + Path.DirectorySeparatorChar).StartsWith(shared.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase) == false)
                    shared = Path.GetDirectoryName(shared);
            }
            return shared;
        }

        /// <summary>
        /// The file that copy n (from 1) of a video is written to, by the output options. Its
        /// folder is created when needed.
        /// </summary>
        public static string GetOutputFile(string video, int copy, string sharedFolder)
        {
            string folder = Path.GetDirectoryName(video);
            if (OutputPath != "OriginalFolder")
            {
                string relative = "";
                if (PreserveFolderStructure)
                    relative = folder.Substring((sharedFolder ?? Path.GetPathRoot(folder)).Length).TrimStart(Path.DirectorySeparatorChar);
                folder = Path.Combine(OutputPath, relative);
                Directory.CreateDirectory(folder);
            }
            string name = Path.GetFileNameWithoutExtension(video) + Suffix;
            if (NumberOfCopies > 1)
                name += " (" + copy + ")";
            return Path.Combine(folder, name + (OutputFormat == "Default" ? Path.GetExtension(video) : "." + OutputFormat.ToLower()));
        }

        /// <summary>
        /// The ffmpeg arguments of the bitrates and the audio. A fixed OutputSize (MB) gives the
        /// video bitrate that fills it over the duration (seconds), less the audio bitrate.
        /// </summary>
        public static string EncodingArguments(double duration)
        {
            int vBitrate = VBitrate;
            if (OutputSize != -1)
                vBitrate = (int)(OutputSize * 8192 / duration) - (RemoveAudio ? 0 : (ABitrate == -1 ? 128 : ABitrate));

            string arguments = "";
            if (vBitrate != -1)
                arguments += " -b:v " + vBitrate + "k";
            if (ABitrate != -1)
                arguments += " -b:a " + ABitrate + "k";
            if (RemoveAudio)
                arguments += " -an";
            return arguments;
        }

        /// <summary>
        /// The duration of a video in seconds, read with ffprobe.
        /// </summary>
        public static double GetDuration(string video)
        {
            string output;
            Run("ffprobe", "-v error -show_entries format=duration -of default=noprint_wrappers=1:nokey=1 \"" + video + "\"", out output, out _);
            return double.Parse(output.Trim(), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Writes copy n of a video with ffmpeg, the picture overlaid by the filter graph. A failed
        /// run writes ffmpeg's error output to the log and returns false.
        /// </summary>
        public static bool WatermarkVideo(string video, int copy, string sharedFolder, string picture, string filter)
        {
            string errors;
            try
            {
                string output = GetOutputFile(video, copy, sharedFolder);
                // ffmpeg cannot write over its own input: an overwrite goes through a temporary
                // file beside the video, which then replaces it.
                bool inPlace = string.Equals(Path.GetFullPath(output), Path.GetFullPath(video), StringComparison.OrdinalIgnoreCase);
                string target = inPlace ? Path.ChangeExtension(output, ".tmp" + Path.GetExtension(output)) : output;
                string arguments = "-y -v error -i \"" + video + "\" -i \"" + picture + "\" -filter_complex \"" + filter + "\""
                    + EncodingArguments(OutputSize == -1 ? 0 : GetDuration(video)) + " \"" + target + "\"";
                if (Run("ffmpeg", arguments, out _, out errors) == 0)
                {
                    if (inPlace)
                    {
                        File.Delete(video);
                        File.Move(target, video);
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                errors = ex.Message;
            }
            WriteLog("Watermarking " + video + " failed: " + errors);
            return false;
        }

        /// <summary>
        /// Runs a program found on PATH and returns its exit code, with what it printed.
        /// </summary>
        private static int Run(string program, string arguments, out string output, out string errors)
        {
            ProcessStartInfo info = new ProcessStartInfo(program, arguments);
            info.UseShellExecute = false;
            info.CreateNoWindow = true;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            using (Process process = Process.Start(info))
            {
                Task<string> errorText = process.StandardError.ReadToEndAsync();
                output = process.StandardOutput.ReadToEnd();
                errors = errorText.Result;
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }
}
