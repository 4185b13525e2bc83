using ImageMagick;

namespace MediaForge
{
    /// <summary>
    /// Image conversions through ImageMagick (Magick.NET). The output is written beside the input
    /// under the name MainWindow.GetPredictedOutputPath gives the action, overwriting an earlier one.
    /// </summary>
    public static class ImageEngine
    {
        // The largest picture an .ico file can hold.
        private const uint MaxIconSize = 256;

        public static void ConvertImage(string inputPath, string targetExtension)
        {
            string outputPath = OutputPath.For(inputPath, "", targetExtension);
            using MagickImage image = new MagickImage(inputPath);
            // A larger picture is shrunk to fit, keeping its aspect ratio, since ImageMagick refuses
            // to write it as an icon.
            if (targetExtension == ".ico")
                image.Resize(new MagickGeometry(MaxIconSize, MaxIconSize) { Greater = true });
            image.Write(outputPath);
        }
    }
}
