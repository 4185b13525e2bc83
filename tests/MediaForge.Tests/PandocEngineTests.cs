/*
 * Tests PandocEngine conversions of a small Markdown file to plain text, a whole HTML page and
 * PDF, and that a failed pandoc run throws with pandoc's error output.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace MediaForge.Tests
{
    public class PandocEngineTests
    {
        [Fact]
        public async Task ConvertDocument_WritesPlainTextAWholeHtmlPageAndPdf()
        {
            string markdown = Path.Combine(TestFiles.NewFolder(), "notes.md");
            File.WriteAllText(markdown, "# Title\n\nSome **bold** text.\n");
            double lastPercent = 0;
            // Keeps only the latest percent; each successful run sends a single report of 100.
            Action<double, TimeSpan, TimeSpan> progress = (percent, current, total) => lastPercent = percent;

            await PandocEngine.ConvertDocumentAsync(markdown, ".txt", progress);
            await PandocEngine.ConvertDocumentAsync(markdown, ".html", progress);
            await PandocEngine.ConvertDocumentAsync(markdown, ".pdf", progress);

            string text = File.ReadAllText(Path.ChangeExtension(markdown, ".txt"));
            Assert.Contains("Some bold text.", text);
            // "-t plain" makes pandoc drop Markdown marks such as the heading's "#" and the bold
            // asterisks.
            Assert.DoesNotContain("#", text);
            // --standalone makes the output a whole page rather than a fragment.
            Assert.Contains("<html", File.ReadAllText(Path.ChangeExtension(markdown, ".html")));
            Assert.StartsWith("%PDF", File.ReadAllText(Path.ChangeExtension(markdown, ".pdf")));
            Assert.Equal(100, lastPercent);
        }

        [Fact]
        public async Task FailedRun_ThrowsWithPandocsErrorText()
        {
            string missing = Path.Combine(TestFiles.NewFolder(), "missing.md");

            InvalidOperationException error = await Assert.ThrowsAsync<InvalidOperationException>(() => PandocEngine.ConvertDocumentAsync(missing, ".docx", (percent, current, total) => { }));

            // The missing input makes pandoc exit non-zero, and its standard error text becomes
            // the exception message.
            Assert.Contains("does not exist", error.Message);
        }
    }
}
