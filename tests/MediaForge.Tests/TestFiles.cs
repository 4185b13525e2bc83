using System;
using System.Collections.Generic;
using System.IO;
using MediaForge;

namespace MediaForge.Tests
{
    // Inputs the tests make for themselves, each test in a folder of its own.
    internal static class TestFiles
    {
        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "mediaforge-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        // A one-second clip with a test picture and a tone, or the tone alone when the name is an
        // audio file.
        public static string MakeClip(string folder, string fileName)
        {
            string path = Path.Combine(folder, fileName);
            List<string> arguments = new List<string> { "-v", "error", "-y", "-f", "lavfi", "-i", "sine=duration=1" };
            if (Path.GetExtension(fileName) != ".wav")
                arguments.AddRange(new[] { "-f", "lavfi", "-i", "testsrc=duration=1:size=160x120:rate=25", "-pix_fmt", "yuv420p" });
            arguments.Add(path);
            Run("ffmpeg", arguments);
            return path;
        }

        // Each stream of a file as "codec_name,codec_type", e.g. "h264,video".
        public static List<string> Streams(string path)
        {
            return Run("ffprobe", new[] { "-v", "error", "-show_entries", "stream=codec_name,codec_type", "-of", "csv=p=0", path });
        }

        private static List<string> Run(string fileName, IEnumerable<string> arguments)
        {
            List<string> output = new List<string>();
            int exitCode = ToolProcess.Run(fileName, arguments, line => output.Add(line), line => { });
            if (exitCode != 0) throw new InvalidOperationException($"{fileName} exited with {exitCode}");
            return output;
        }
    }
}
