/*
 * Tests ImageEngine.ConvertImage on files in a fresh folder: a picture converted to an icon and a
 * JPEG beside it, and a file that is not an image.
 */
using System.IO;
using ImageMagick;
using Xunit;

namespace MediaForge.Tests
{
    public class ImageEngineTests
    {
        [Fact]
        public void ConvertImage_WritesBesideInput_AndFitsAPhotoIntoAnIcon()
        {
            string png = Path.Combine(TestFiles.NewFolder(), "photo.png");
            using (MagickImage photo = new MagickImage(MagickColors.SkyBlue, 800, 600)) photo.Write(png);

            ImageEngine.ConvertImage(png, ".ico");
            ImageEngine.ConvertImage(png, ".jpg");

            using MagickImage icon = new MagickImage(Path.ChangeExtension(png, ".ico"));
            Assert.Equal(MagickFormat.Ico, icon.Format);
            // An 800×600 picture is shrunk to fit 256 by 256 keeping its aspect ratio: 256 / 800 =
            // 0.32, and 600 × 0.32 = 192.
            Assert.Equal((256u, 192u), (icon.Width, icon.Height));
            using MagickImage jpeg = new MagickImage(Path.ChangeExtension(png, ".jpg"));
            Assert.Equal(MagickFormat.Jpeg, jpeg.Format);
        }

        [Fact]
        public void UnreadableInput_Throws()
        {
            string notAnImage = Path.Combine(TestFiles.NewFolder(), "broken.png");
            File.WriteAllText(notAnImage, "not a picture");

            // Magick.NET throws while reading the broken file, before any output is written.
            Assert.ThrowsAny<MagickException>(() => ImageEngine.ConvertImage(notAnImage, ".webp"));
        }
    }
}
