/*
 * Tests that exiftool writes tags into a small JPEG made with Magick.NET and reads them back, and
 * that a write it rejects surfaces exiftool's own text as an InvalidOperationException. Each test
 * makes its file in a fresh folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ImageMagick;
using Xunit;

namespace MediaForge.Tests
{
    public class ExifToolWrapperTests
    {
        private static string MakeJpeg()
        {
            string jpeg = Path.Combine(TestFiles.NewFolder(), "photo.jpg");
            using MagickImage photo = new MagickImage(MagickColors.Orange, 64, 48);
            photo.Write(jpeg);
            return jpeg;
        }

        [Fact]
        public void WriteMetadataBatch_ChangesATagThatReadMetadataReadsBack()
        {
            string jpeg = MakeJpeg();
            Assert.True(ExifToolWrapper.IsEngineAvailable());
            // A newly written JPEG already reports FileType, and OriginalValue equals Value
            // because ReadMetadata fills both from the same text.
            Assert.Contains(ExifToolWrapper.ReadMetadata(jpeg), item => item.Property == "FileType" && item.Value == "JPEG" && item.OriginalValue == "JPEG");

            ExifToolWrapper.WriteMetadataBatch(jpeg, new Dictionary<string, string> { ["Artist"] = "Ada Lovelace", ["Copyright"] = "2026" });

            List<MetadataItem> items = ExifToolWrapper.ReadMetadata(jpeg);
            Assert.Contains(items, item => item.Property == "Artist" && item.Value == "Ada Lovelace");
            Assert.Contains(items, item => item.Property == "Copyright" && item.Value == "2026");
            // -overwrite_original rewrites the file in place, so no backup copy is left beside it.
            Assert.False(File.Exists(jpeg + "_original"));
        }

        [Fact]
        public void WriteMetadataBatch_ThrowsWithExifToolsMessage()
        {
            string jpeg = MakeJpeg();

            // An unknown tag leaves no "1 image files updated" line, so WriteMetadataBatch throws
            // with exiftool's warning, which names the tag.
            InvalidOperationException error = Assert.Throws<InvalidOperationException>(() =>
                ExifToolWrapper.WriteMetadataBatch(jpeg, new Dictionary<string, string> { ["NoSuchTag"] = "x" }));

            Assert.Contains("NoSuchTag", error.Message);
        }
    }
}
