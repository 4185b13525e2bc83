using System;
using System.IO;

namespace MediaForge
{
    /// <summary>
    /// Where an engine writes its result: beside the input. MainWindow.GetPredictedOutputPath names
    /// Preview's file through it too.
    /// </summary>
    internal static class OutputPath
    {
        public static string For(string inputPath, string suffix, string targetExt)
        {
            string dir = Path.GetDirectoryName(inputPath) ?? string.Empty;
            string origName = Path.GetFileNameWithoutExtension(inputPath);
            string outputPath = Path.Combine(dir, origName + suffix + targetExt);
            // Never the input itself: "clip.mp4" converted to MP4 gives "clip_converted.mp4". The
            // comparison ignores case, as Windows paths do.
            if (inputPath.Equals(outputPath, StringComparison.OrdinalIgnoreCase))
                outputPath = Path.Combine(dir, origName + suffix + "_converted" + targetExt);
            return outputPath;
        }
    }
}
