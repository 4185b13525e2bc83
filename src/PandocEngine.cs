using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

namespace MediaForge
{
    /// <summary>
    /// Document conversions, each one run of pandoc. The output is written beside the input under
    /// the name MainWindow.GetPredictedOutputPath gives the action, overwriting an earlier one.
    /// </summary>
    public static class PandocEngine
    {
        public static Task ConvertDocumentAsync(string inputPath, string targetExtension, Action<double, TimeSpan, TimeSpan> progress)
        {
            string outputPath = OutputPath.For(inputPath, "", targetExtension);
            // Pandoc picks the output format from the extension, but would write Markdown to a
            // .txt file, and HTML as a fragment unless asked for a whole page. PDF goes through
            // pandoc's own LaTeX route.
            List<string> arguments = new List<string> { inputPath, "-o", outputPath };
            if (targetExtension == ".txt") arguments.AddRange(new[] { "-t", "plain" });
            if (targetExtension == ".html") arguments.Add("--standalone");

            return Task.Run(() =>
            {
                StringBuilder errors = new StringBuilder();
                int exitCode = ToolProcess.Run("pandoc", arguments, line => { }, line => errors.AppendLine(line));
                if (exitCode != 0)
                    throw new InvalidOperationException($"pandoc failed (exit code {exitCode}): {errors.ToString().Trim()}");
                // Pandoc reports no progress, so the handler only hears of completion.
                progress(100, TimeSpan.Zero, TimeSpan.Zero);
            });
        }
    }
}
