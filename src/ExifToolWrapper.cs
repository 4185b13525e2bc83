using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace MediaForge
{
    /// <summary>
    /// Reads and writes a file's metadata through exiftool.
    /// </summary>
    public static class ExifToolWrapper
    {
        public static bool IsEngineAvailable()
        {
            try
            {
                return ToolProcess.Run("exiftool", new[] { "-ver" }, line => { }, line => { }) == 0;
            }
            catch (Exception)
            {
                // Process.Start throws when exiftool is not on PATH.
                return false;
            }
        }

        public static List<MetadataItem> ReadMetadata(string path)
        {
            // The JSON output names each tag as exiftool takes it back for writing, e.g. "Make".
            StringBuilder output = new StringBuilder();
            ToolProcess.Run("exiftool", new[] { "-json", path }, line => output.AppendLine(line), line => { });

            List<MetadataItem> items = new List<MetadataItem>();
            if (output.Length == 0) return items;

            using JsonDocument document = JsonDocument.Parse(output.ToString());
            foreach (JsonProperty tag in document.RootElement[0].EnumerateObject())
            {
                if (tag.Name == "SourceFile") continue;
                string value = ToText(tag.Value);
                items.Add(new MetadataItem { Property = tag.Name, Value = value, OriginalValue = value });
            }
            return items;
        }

        public static void WriteMetadataBatch(string path, Dictionary<string, string> tagChanges)
        {
            // One call for all the changes; the file is rewritten in place, with no "_original"
            // copy left beside it.
            List<string> arguments = new List<string> { "-overwrite_original" };
            arguments.AddRange(tagChanges.Select(change => $"-{change.Key}={change.Value}"));
            arguments.Add(path);

            StringBuilder output = new StringBuilder();
            StringBuilder errors = new StringBuilder();
            int exitCode = ToolProcess.Run("exiftool", arguments, line => output.AppendLine(line), line => errors.AppendLine(line));

            // exiftool ends well but only warns when no tag could be written, so a run that did not
            // update the file counts as failed too.
            if (exitCode != 0 || !output.ToString().Contains("1 image files updated"))
                throw new InvalidOperationException((errors.ToString() + output.ToString()).Trim());
        }

        // Lists, such as keywords, are shown the way exiftool prints them, joined by ", ".
        private static string ToText(JsonElement value)
        {
            switch (value.ValueKind)
            {
                case JsonValueKind.String: return value.GetString() ?? string.Empty;
                case JsonValueKind.Array: return string.Join(", ", value.EnumerateArray().Select(ToText));
                default: return value.GetRawText();
            }
        }
    }
}
