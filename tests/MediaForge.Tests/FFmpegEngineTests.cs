/*
 * Tests run FFmpegEngine actions on one-second clips from TestFiles.MakeClip, then list the
 * output's streams with ffprobe as "codec,type" in stream order. Each test has its own folder, so
 * outputs sit beside their input under the action's suffix and extension, with "_converted" added
 * when that would be the input's own name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace MediaForge.Tests
{
    public class FFmpegEngineTests
    {
        /// <summary>
        /// Handler for the tests that check only the written file.
        /// </summary>
        private static readonly Action<double, TimeSpan, TimeSpan> NoProgress = (percent, current, total) => { };

        [Fact]
        public async Task ConvertToMP4_WritesH264AndAacBesideInputAndReportsProgress()
        {
            string clip = TestFiles.MakeClip(TestFiles.NewFolder(), "clip.mp4");
            // Keeps every progress report in order, so the final one that RunAsync sends after
            // ffmpeg exits can be checked.
            List<(double Percent, TimeSpan Current, TimeSpan Total)> reports = new List<(double, TimeSpan, TimeSpan)>();

            await FFmpegEngine.ConvertToMP4Async(clip, (percent, current, total) => reports.Add((percent, current, total)));

            // Same name as the input, so the output takes the "_converted" suffix.
            string output = Path.Combine(Path.GetDirectoryName(clip)!, "clip_converted.mp4");
            Assert.Equal(new[] { "h264,video", "aac,audio" }, TestFiles.Streams(output));
            // At least one report parsed from ffmpeg's out_time_us lines arrives before the end,
            // with a position past zero and a percent under 100.
            Assert.Contains(reports, report => report.Current > TimeSpan.Zero && report.Percent < 100);
            // The last report is 100, with the clip's one-second Duration as both position and
            // total.
            Assert.Equal((100.0, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1)), reports[^1]);
        }

        [Fact]
        public async Task CreateGIF_WritesAnimatedGif()
        {
            string clip = TestFiles.MakeClip(TestFiles.NewFolder(), "clip.avi");

            await FFmpegEngine.CreateGIFAsync(clip, NoProgress);

            Assert.Equal(new[] { "gif,video" }, TestFiles.Streams(Path.ChangeExtension(clip, ".gif")));
        }

        [Fact]
        public async Task ExtractAudioToMP3_KeepsOnlyTheAudio()
        {
            string clip = TestFiles.MakeClip(TestFiles.NewFolder(), "clip.webm");

            await FFmpegEngine.ExtractAudioToMP3Async(clip, NoProgress);

            Assert.Equal(new[] { "mp3,audio" }, TestFiles.Streams(Path.ChangeExtension(clip, ".mp3")));
        }

        [Fact]
        public async Task StripAudio_KeepsOnlyTheVideo()
        {
            string clip = TestFiles.MakeClip(TestFiles.NewFolder(), "clip.mkv");

            await FFmpegEngine.StripAudioAsync(clip, NoProgress);

            // The video is re-encoded to H.264 under the "_silent" suffix, and no audio stream
            // remains.
            Assert.Equal(new[] { "h264,video" }, TestFiles.Streams(Path.Combine(Path.GetDirectoryName(clip)!, "clip_silent.mp4")));
        }

        [Fact]
        public async Task EmbedSubtitle_AddsTheSrt_AndRemoveSubtitlesTakesItOut()
        {
            string clip = TestFiles.MakeClip(TestFiles.NewFolder(), "clip.mp4");
            string srt = Path.ChangeExtension(clip, ".srt");
            // One cue that fits inside the clip's single second.
            File.WriteAllText(srt, "1\n00:00:00,000 --> 00:00:00,900\nHello\n");
            string folder = Path.GetDirectoryName(clip)!;

            await FFmpegEngine.EmbedSubtitleAsync(clip, srt, NoProgress);
            string subbed = Path.Combine(folder, "clip_subbed.mkv");
            Assert.Equal(new[] { "h264,video", "aac,audio", "subrip,subtitle" }, TestFiles.Streams(subbed));

            await FFmpegEngine.RemoveSubtitlesAsync(subbed, NoProgress);
            // RemoveSubtitles maps only the video and audio, and its "_nosubs" suffix is added to
            // the already suffixed name.
            Assert.Equal(new[] { "h264,video", "aac,audio" }, TestFiles.Streams(Path.Combine(folder, "clip_subbed_nosubs.mkv")));
        }

        [Fact]
        public async Task ConvertToFLAC_ConvertsAnAudioFile()
        {
            // A .wav name makes MakeClip write the tone alone, with no video.
            string tone = TestFiles.MakeClip(TestFiles.NewFolder(), "tone.wav");

            await FFmpegEngine.ConvertToFLACAsync(tone, NoProgress);

            Assert.Equal(new[] { "flac,audio" }, TestFiles.Streams(Path.ChangeExtension(tone, ".flac")));
        }

        [Fact]
        public async Task FailedRun_ThrowsWithFFmpegsErrorText()
        {
            string missing = Path.Combine(TestFiles.NewFolder(), "missing.mp4");

            InvalidOperationException error = await Assert.ThrowsAsync<InvalidOperationException>(() => FFmpegEngine.ConvertToWebMAsync(missing, NoProgress));

            // ffmpeg logs the missing input at error level, and RunAsync puts those lines into the
            // message after the non-zero exit.
            Assert.Contains("No such file or directory", error.Message);
        }
    }
}
