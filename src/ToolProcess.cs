using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace MediaForge
{
    /// <summary>
    /// Runs one of the command-line tools the engines call (ffmpeg, pandoc, exiftool), found on PATH.
    /// </summary>
    internal static class ToolProcess
    {
        // Each line the tool writes is handed on as it arrives; the call returns the exit code once
        // the tool has ended and both streams are read to the end. A tool that is not on PATH
        // throws from Process.Start.
        public static int Run(string fileName, IEnumerable<string> arguments, Action<string> outputLine, Action<string> errorLine)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(fileName)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8,
                StandardErrorEncoding = Encoding.UTF8
            };
            foreach (string argument in arguments) startInfo.ArgumentList.Add(argument);

            using Process process = new Process { StartInfo = startInfo };
            process.OutputDataReceived += (sender, e) => { if (e.Data != null) outputLine(e.Data); };
            process.ErrorDataReceived += (sender, e) => { if (e.Data != null) errorLine(e.Data); };
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            process.WaitForExit();
            return process.ExitCode;
        }
    }
}
