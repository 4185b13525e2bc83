using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace MediaForge
{
    /// <summary>
    /// Video and audio actions, each one run of ffmpeg. The output is written beside the input under
    /// the name MainWindow.GetPredictedOutputPath gives the action, overwriting an earlier one.
    /// </summary>
    public static class FFmpegEngine
    {
        private static readonly Regex DurationPattern = new Regex(@"Duration: (\d+:\d\d:\d\d\.\d+)");

        public static Task ConvertToMP4Async(string inputPath, Action<double, TimeSpan, TimeSpan> progress) =>
            RunAsync(inputPath, "", ".mp4", progress, "-c:v", "libx264", "-pix_fmt", "yuv420p", "-c:a", "aac", "-movflags", "+faststart");

        public static Task ConvertToHEVCAsync(string inputPath, Action<double, TimeSpan, TimeSpan> progress) =>
            RunAsync(inputPath, "_hevc", ".mp4", progress, "-c:v", "libx265", "-pix_fmt", "yuv420p", "-tag:v", "hvc1", "-c:a", "aac");

        // Every video, audio and subtitle stream is copied as it is; Matroska holds any codec.
        public static Task ConvertToMKVAsync(string inputPath, Action<double, TimeSpan, TimeSpan> progress) =>
            RunAsync(inputPath, "", ".mkv", progress, "-map", "0:v?", "-map", "0:a?", "-map", "0:s?", "-c", "copy");

        public static Task ConvertToMOVAsync(string inputPath, Action<double, TimeSpan, TimeSpan> progress) =>
            RunAsync(inputPath, "", ".mov", progress, "-c:v", "libx264", "-pix_fmt", "yuv420p", "-c:a", "aac");

        public static Task ConvertToWebMAsync(string inputPath, Action<double, TimeSpan, TimeSpan> progress) =>
            RunAsync(inputPath, "", ".webm", progress, "-c:v", "libvpx-vp9", "-crf", "32", "-b:v", "0", "-c:a", "libopus");

        // ffmpeg's own MPEG-4 Part 2 encoder, tagged XVID, so every ffmpeg build can write it.
        public static Task ConvertToAVIAsync(string inputPath, Action<double, TimeSpan, TimeSpan> progress) =>
            RunAsync(inputPath, "", ".avi", progress, "-c:v", "mpeg4", "-vtag", "xvid", "-q:v", "5", "-c:a", "libmp3lame");

        // A palette made from the clip itself keeps the 256 GIF colours close to the original.
        public static Task CreateGIFAsync(string inputPath, Action<double, TimeSpan, TimeSpan> progress) =>
            RunAsync(inputPath, "", ".gif", progress, "-vf", "fps=10,scale='min(480,iw)':-1,split[a][b];[a]palettegen[p];[b][p]paletteuse", "-loop", "0");

        public static Task ExtractAudioToMP3Async(string inputPath, Action<double, TimeSpan, TimeSpan> progress) =>
            RunAsync(inputPath, "", ".mp3", progress, "-vn", "-c:a", "libmp3lame", "-q:a", "2");

        public static Task ExtractAudioToWAVAsync(string inputPath, Action<double, TimeSpan, TimeSpan> progress) =>
            RunAsync(inputPath, "", ".wav", progress, "-vn", "-c:a", "pcm_s16le");

        // Re-encoded rather than copied, since not every input codec (WMV, FLV) fits in MP4.
        public static Task StripAudioAsync(string inputPath, Action<double, TimeSpan, TimeSpan> progress) =>
            RunAsync(inputPath, "_silent", ".mp4", progress, "-an", "-c:v", "libx264", "-pix_fmt", "yuv420p");

        public static Task RemoveSubtitlesAsync(string inputPath, Action<double, TimeSpan, TimeSpan> progress) =>
            RunAsync(inputPath, "_nosubs", ".mkv", progress, "-map", "0:v?", "-map", "0:a?", "-c", "copy");

        public static Task EmbedSubtitleAsync(string videoPath, string srtPath, Action<double, TimeSpan, TimeSpan> progress) =>
            RunAsync(videoPath, "_subbed", ".mkv", progress, "-i", srtPath, "-map", "0:v?", "-map", "0:a?", "-map", "0:s?", "-map", "1:s", "-c", "copy");

        public static Task ConvertToFLACAsync(string inputPath, Action<double, TimeSpan, TimeSpan> progress) =>
            RunAsync(inputPath, "", ".flac", progress, "-vn", "-c:a", "flac");

        public static Task ConvertToOGGAsync(string inputPath, Action<double, TimeSpan, TimeSpan> progress) =>
            RunAsync(inputPath, "", ".ogg", progress, "-vn", "-c:a", "libvorbis", "-q:a", "5");

        public static Task ConvertToAACAsync(string inputPath, Action<double, TimeSpan, TimeSpan> progress) =>
            RunAsync(inputPath, "", ".aac", progress, "-vn", "-c:a", "aac", "-b:a", "192k");

        private static Task RunAsync(string inputPath, string suffix, string targetExt, Action<double, TimeSpan, TimeSpan> progress, params string[] options)
        {
            string outputPath = OutputPath.For(inputPath, suffix, targetExt);
            // Each log line carries its level, so errors can be told from the rest, and the
            // position is written to standard output as key=value lines. Timestamps missing from
            // the input (MPEG program streams) are made up, or a stream copy cannot write them.
            List<string> arguments = new List<string> { "-hide_banner", "-nostdin", "-y", "-loglevel", "level+info", "-nostats", "-progress", "pipe:1", "-fflags", "+genpts", "-i", inputPath };
            arguments.AddRange(options);
            arguments.Add(outputPath);

            return Task.Run(() =>
            {
                TimeSpan total = TimeSpan.Zero;
                StringBuilder errors = new StringBuilder();

                int exitCode = ToolProcess.Run("ffmpeg", arguments,
                    line =>
                    {
                        if (line.StartsWith("out_time_us=") && long.TryParse(line.Substring(12), out long microseconds) && microseconds >= 0)
                        {
                            TimeSpan current = TimeSpan.FromTicks(microseconds * 10);
                            double percent = total > TimeSpan.Zero ? Math.Min(100, current / total * 100) : 0;
                            progress(percent, current, total);
                        }
                    },
                    line =>
                    {
                        // The first Duration is the main input's; a second input (the .srt) follows it.
                        Match match = DurationPattern.Match(line);
                        if (match.Success && total == TimeSpan.Zero) total = TimeSpan.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
                        if (line.Contains("[error]") || line.Contains("[fatal]"))
                            errors.AppendLine(line.Replace("[error] ", "").Replace("[fatal] ", ""));
                    });

                if (exitCode != 0)
                    throw new InvalidOperationException($"ffmpeg failed (exit code {exitCode}): {errors.ToString().Trim()}");
                progress(100, total, total);
            });
        }
    }
}
