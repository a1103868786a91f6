/*
 * Tests the output file naming, the shared folder, the encoding arguments and an in-place
 * watermarking run against the static options of Common. xUnit builds a new instance for each
 * test. The constructor therefore gives each test a fresh random temp folder, points
 * AppDataFolder, and with it the log, into that folder, and resets every output option to its
 * default. Dispose deletes the folder afterwards. The last test runs ffmpeg and needs it on PATH.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace uMark_Video.Tests
{
    public class OutputTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public OutputTests()
        {
            Directory.CreateDirectory(folder);
            Common.AppDataFolder = folder;
            Common.OutputPath = "OriginalFolder";
            Common.PreserveFolderStructure = false;
            Common.Suffix = "";
            Common.OutputFormat = "Default";
            Common.RemoveAudio = false;
            // The options are static and outlive a test, so each test starts from these defaults
            // whatever the previous test changed.
            Common.VBitrate = Common.ABitrate = Common.OutputSize = Common.OutputWidth = -1;
            Common.NumberOfCopies = 1;
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void OutputInTheOriginalFolderTakesSuffixCopyNumberAndFormat()
        {
            string video = Path.Combine(folder, "clip.mp4");
            Common.Suffix = "_wm";
            Common.NumberOfCopies = 3;
            // The suffix comes before the copy number, and the extension is taken from the video
            // because the format is "Default".
            Assert.Equal(Path.Combine(folder, "clip_wm (2).mp4"), Common.GetOutputFile(video, 2, folder));

            Common.NumberOfCopies = 1;
            Common.OutputFormat = "MKV";
            // With one copy the " (n)" part is dropped, and the format name is lowered to give the
            // extension.
            Assert.Equal(Path.Combine(folder, "clip_wm.mkv"), Common.GetOutputFile(video, 1, folder));
        }

        [Fact]
        public void OutputInAnotherFolderKeepsTheStructureBelowTheSharedFolder()
        {
            string[] videos = { Path.Combine(folder, "in", "a", "one.avi"), Path.Combine(folder, "in", "b", "c", "two.avi") };
            string shared = Common.SharedFolder(videos);
            // The deepest folder holding both in\a and in\b\c is in.
            Assert.Equal(Path.Combine(folder, "in"), shared);

            Common.OutputPath = Path.Combine(folder, "out");
            Common.PreserveFolderStructure = true;
            // The part below the shared folder, b\c, is kept under the output path, and
            // GetOutputFile creates that folder.
            Assert.Equal(Path.Combine(folder, "out", "b", "c", "two.avi"), Common.GetOutputFile(videos[1], 1, shared));
            Assert.True(Directory.Exists(Path.Combine(folder, "out", "b", "c")));

            Common.PreserveFolderStructure = false;
            Assert.Equal(Path.Combine(folder, "out", "two.avi"), Common.GetOutputFile(videos[1], 1, shared));
        }

        [Fact]
        public void EncodingArgumentsFollowTheBitrateAndAudioOptions()
        {
            // With every option automatic and audio kept, no arguments are added.
            Assert.Equal("", Common.EncodingArguments(0));

            Common.VBitrate = 1500;
            Common.ABitrate = 96;
            Common.RemoveAudio = true;
            Assert.Equal(" -b:v 1500k -b:a 96k -an", Common.EncodingArguments(0));
        }

        [Fact]
        public void OutputSizeGivesTheVideoBitrateLessTheAudio()
        {
            // 10 MB over 80 s is 1024 kbit/s; automatic audio counts as 128
            Common.OutputSize = 10;
            Assert.Equal(" -b:v 896k", Common.EncodingArguments(80));

            Common.RemoveAudio = true;
            // Removing the audio drops the audio deduction, so the whole 1024 kbit/s goes to the
            // video and -an is appended.
            Assert.Equal(" -b:v 1024k -an", Common.EncodingArguments(80));
        }

        [Fact]
        public void OverwritingAVideoReplacesItAndAFailedRunIsLogged()
        {
            string video = Path.Combine(folder, "clip.mp4");
            string picture = Path.Combine(folder, "mark.png");
            // ffmpeg generates a one-second test video and a 40 by 20 pixel picture, so the test
            // needs no media files of its own.
            Process.Start("ffmpeg", "-v error -f lavfi -i testsrc=size=160x120:rate=5 -t 1 \"" + video + "\"").WaitForExit();
            Process.Start("ffmpeg", "-v error -f lavfi -i color=c=red:size=40x20 -frames:v 1 \"" + picture + "\"").WaitForExit();
            long before = new FileInfo(video).Length;

            string filter = "[1:v]format=rgba,colorchannelmixer=aa=0.5[wm];[0:v]null[v];[v][wm]overlay=x='W-w-10':y='H-h-10'";
            // With OriginalFolder, no suffix and the default format, the output path equals the
            // input path, so this run takes the temporary-file route and then replaces the video.
            Assert.True(Common.WatermarkVideo(video, 1, folder, picture, filter));
            Assert.NotEqual(before, new FileInfo(video).Length);
            string[] files = Array.ConvertAll(Directory.GetFiles(folder), Path.GetFileName);
            Array.Sort(files);
            // Only the two files remain: the temporary file was moved onto the video, and a
            // successful run writes nothing to the log.
            Assert.Equal(new[] { "clip.mp4", "mark.png" }, files);

            Assert.False(Common.WatermarkVideo(Path.Combine(folder, "missing.mp4"), 1, folder, picture, filter));
            // A missing input makes ffmpeg fail, and the log line names the video.
            Assert.Contains("missing.mp4 failed: ", File.ReadAllText(Path.Combine(folder, "Log.txt")));
        }
    }
}
