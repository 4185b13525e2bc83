/*
 * Takes one file from a drop, the file dialog or a Ctrl+V paste, and routes each through
 * ProcessFiles. ProcessFiles keeps the first path, fills the action list to match the extension,
 * loads metadata into the grid and swaps the dropzone for the action panel. ExecuteButton_Click
 * turns the chosen action text into an FFmpeg, Pandoc or image engine call, then predicts where
 * the output went so Preview can open it. Execute and Save Metadata need currentFilePath, which
 * ProcessFiles sets and StartOver clears. Preview needs lastConvertedFilePath, which a run sets.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Navigation;
using Microsoft.Win32;

namespace MediaForge
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Empty means no file is loaded, and Execute and Save Metadata return at once in that
        /// state.
        /// </summary>
        private string currentFilePath = string.Empty;
        /// <summary>
        /// Set by a run from the action text, not from the engine's result, so Preview checks that
        /// the file exists before opening it.
        /// </summary>
        private string lastConvertedFilePath = string.Empty;

        public MainWindow()
        {
            InitializeComponent();
            // Hooked on the window rather than the dropzone so Ctrl+V works while the action panel
            // is showing as well.
            this.KeyDown += MainWindow_KeyDown;
        }

        /// <summary>
        /// Only file drops get the Copy cursor. Marking the event handled stops later handlers on
        /// the route from resetting the effect chosen here.
        /// </summary>
        private void Dropzone_PreviewDragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
                e.Effects = DragDropEffects.Copy;
            else
                e.Effects = DragDropEffects.None;
            e.Handled = true;
        }

        private void Dropzone_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // FileDrop data is an array of full paths, and several files may be dropped at
                // once, but ProcessFiles uses only the first.
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                ProcessFiles(files);
            }
        }

        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Title = "Select File";
            // With single selection, FileNames holds exactly one path, which fits the array that
            // ProcessFiles expects.
            openFileDialog.Multiselect = false;
            
            if (openFileDialog.ShowDialog() == true)
            {
                ProcessFiles(openFileDialog.FileNames);
            }
        }

        private void MainWindow_KeyDown(object sender, KeyEventArgs e)
        {
            // The modifier test is an exact match, so Ctrl+Shift+V does not paste, and the test
            // passes only when the clipboard holds files rather than text.
            if (e.Key == Key.V && Keyboard.Modifiers == ModifierKeys.Control && Clipboard.ContainsFileDropList())
            {
                StringCollection fileCollection = Clipboard.GetFileDropList();
                // The StringCollection is copied into an array so paste uses the same entry point
                // as drop and browse.
                string[] pasteFiles = new string[fileCollection.Count];
                fileCollection.CopyTo(pasteFiles, 0);
                ProcessFiles(pasteFiles);
            }
        }

        private void ProcessFiles(string[] files)
        {
            // An empty array leaves the current view and state untouched.
            if (files.Length == 0) return;

            // Any further paths are ignored, and this path stays current until another file is
            // loaded or Start Over is pressed.
            currentFilePath = files[0];
            string fileName = Path.GetFileName(currentFilePath);
            // Lowercased so that "Photo.JPG" matches ".jpg" in the checks below.
            string extension = Path.GetExtension(currentFilePath).ToLower();

            SelectedFileNameText.Text = fileName;

            // The list is rebuilt for each file. Preview is disabled because lastConvertedFilePath
            // still points at the previous file's output.
            ActionDropdown.Items.Clear();
            ActionDropdown.IsEnabled = true;
            PreviewBtn.IsEnabled = false;

            if (extension == ".png" || extension == ".jpg" || extension == ".jpeg" || extension == ".gif" || extension == ".bmp" || extension == ".tiff" || extension == ".tif" || extension == ".svg" || extension == ".heic" || extension == ".webp")
            {
                ActionDropdown.Items.Add("Convert to JPG (Standard)");
                ActionDropdown.Items.Add("Convert to PNG (Lossless)");
                ActionDropdown.Items.Add("Convert to WebP (Web Optimized)");
                ActionDropdown.Items.Add("Convert to ICO (Windows Icon)");
                ActionDropdown.Items.Add("Convert to BMP (Uncompressed)");
                ActionDropdown.Items.Add("Convert to TIFF (High Quality Print)");
                // The extra HEIC entry does not contain "Convert to JPG", so in Execute it reaches
                // its own branch, which also writes a .jpg.
                if (extension == ".heic")
                    ActionDropdown.Items.Add("Convert HEIC to JPG (Lossy)");
                ActionDropdown.Items.Add("Package into PDF");
            }
            else if (extension == ".mp4" || extension == ".avi" || extension == ".mov" || extension == ".wmv" || extension == ".mkv" || extension == ".flv" || extension == ".webm" || extension == ".m4v" || extension == ".mpg" || extension == ".mpeg" || extension == ".ts")
            {
                ActionDropdown.Items.Add("Convert to MP4 (H.264 Universal)");
                ActionDropdown.Items.Add("Compress to H.265 (HEVC)");
                ActionDropdown.Items.Add("Convert to MKV (Lossless Copy)");
                ActionDropdown.Items.Add("Convert to MOV (Apple QuickTime)");
                ActionDropdown.Items.Add("Convert to WebM (VP9)");
                ActionDropdown.Items.Add("Convert to AVI (Xvid)");
                ActionDropdown.Items.Add("Create GIF");
                ActionDropdown.Items.Add("Extract Audio to MP3");
                ActionDropdown.Items.Add("Extract Audio to WAV");
                ActionDropdown.Items.Add("Strip Audio (Silent Video)");
                ActionDropdown.Items.Add("Remove Subtitles");
                // Offered only when a sibling subtitle file exists with the same base name, for
                // example clip.srt beside clip.mp4. Execute rebuilds that same path.
                if (File.Exists(Path.ChangeExtension(currentFilePath, ".srt")))
                    ActionDropdown.Items.Add("Auto-Embed matching .SRT file");
            }
            else if (extension == ".mp3" || extension == ".wav" || extension == ".flac" || extension == ".aac" || extension == ".ogg" || extension == ".m4a" || extension == ".wma" || extension == ".alac")
            {
                ActionDropdown.Items.Add("Convert to MP3 (High Quality)");
                ActionDropdown.Items.Add("Convert to WAV (Uncompressed)");
                ActionDropdown.Items.Add("Convert to FLAC (Lossless Archive)");
                ActionDropdown.Items.Add("Convert to AAC (Apple Optimized)");
                ActionDropdown.Items.Add("Convert to OGG (Vorbis)");
            }
            else if (extension == ".doc" || extension == ".docx" || extension == ".odt" || extension == ".rtf" || extension == ".txt" || extension == ".csv" || extension == ".md" || extension == ".epub")
            {
                ActionDropdown.Items.Add("Convert to DOCX (Word)");
                ActionDropdown.Items.Add("Convert to HTML");
                ActionDropdown.Items.Add("Convert to EPUB (eBook)");
                ActionDropdown.Items.Add("Convert to Markdown (.md)");
                ActionDropdown.Items.Add("Convert Document to PDF");
                ActionDropdown.Items.Add("Convert to Plain Text (.txt)");
            }
            else
            {
                // Unknown extensions get one placeholder entry and a disabled list. If Execute is
                // pressed, that entry leads only to an info message.
                ActionDropdown.Items.Add("Read/Edit Metadata Only");
                ActionDropdown.IsEnabled = false;
            }

            // Every branch above adds at least one entry, so the first one is preselected and
            // Execute always has a selection.
            if (ActionDropdown.Items.Count > 0)
                ActionDropdown.SelectedIndex = 0;

            // With ExifTool present, the grid is bound to the live tag list that Save Metadata
            // later diffs. Without it, the grid shows two fallback rows, and Save returns early,
            // so edits to those rows are never written.
            if (ExifToolWrapper.IsEngineAvailable())
            {
                List<MetadataItem> liveData = ExifToolWrapper.ReadMetadata(currentFilePath);
                MetadataGrid.ItemsSource = liveData;
            }
            else
            {
                // The fallback rows hold the name without its extension and the creation time in
                // the "g" format, which is short date plus short time in the current culture.
                List<MetadataItem> fallbackData = new List<MetadataItem>
                {
                    new MetadataItem { Property = "File Name", Value = Path.GetFileNameWithoutExtension(fileName) },
                    new MetadataItem { Property = "Date Created", Value = File.GetCreationTime(currentFilePath).ToString("g") }
                };
                MetadataGrid.ItemsSource = fallbackData;
            }

            // Hides the entry controls and shows the action panel. StartOver reverses this.
            DropzoneView.Visibility = Visibility.Collapsed;
            BrowseBtn.Visibility = Visibility.Collapsed;
            ActionPanelView.Visibility = Visibility.Visible;
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // UseShellExecute is needed so the link opens in the default browser instead of being
            // treated as an executable path.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }

        private void SaveMetadataButton_Click(object sender, RoutedEventArgs e)
        {
            // Writing needs both a loaded file and the ExifTool engine, which matches the branch
            // ProcessFiles took when it filled the grid.
            if (string.IsNullOrEmpty(currentFilePath) || !ExifToolWrapper.IsEngineAvailable()) return;
            // Only a List<MetadataItem> source can be diffed, so the grid must have been filled by
            // ProcessFiles.
            if (MetadataGrid.ItemsSource is not List<MetadataItem> items) return;

            Dictionary<string, string> tagChanges = new Dictionary<string, string>();
            foreach (var item in items)
            {
                // Check if the user modified the value in the grid
                if (item.Value != item.OriginalValue)
                {
                    // Only edited rows are sent, keyed by property name. Untouched tags are not
                    // rewritten.
                    tagChanges.Add(item.Property, item.Value);
                }
            }

            if (tagChanges.Count > 0)
            {
                try
                {
                    // All changes go out in one call. OriginalValue is reset only after that call
                    // succeeds, so a failed write leaves the edits flagged for a retry.
                    ExifToolWrapper.WriteMetadataBatch(currentFilePath, tagChanges);
                    
                    // Update original values in memory so they aren't flagged again
                    foreach (var item in items) { item.OriginalValue = item.Value; }
                    
                    MessageBox.Show($"Successfully updated {tagChanges.Count} metadata properties.", "Engine Executed");
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Failed to write: {ex.Message}", "Error");
                }
            }
            else
            {
                MessageBox.Show("No changes detected. Edit the values in the grid before saving.", "No Changes");
            }
        }
        
        /// <summary>
        /// Only the path and the visibility are reset. The grid, the dropdown and the last output
        /// path keep their contents until the next ProcessFiles call overwrites them.
        /// </summary>
        private void StartOverButton_Click(object sender, RoutedEventArgs e)
        {
            currentFilePath = string.Empty;
            ActionPanelView.Visibility = Visibility.Collapsed;
            DropzoneView.Visibility = Visibility.Visible;
            BrowseBtn.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Runs the chosen action asynchronously so the window stays responsive. The action is
        /// chosen by substring tests on the dropdown text, so the labels in ProcessFiles and the
        /// strings here must stay in step.
        /// </summary>
        private async void ExecuteButton_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(currentFilePath) || ActionDropdown.SelectedItem == null) return;

            // The dropdown holds only strings from ProcessFiles, so the cast yields the label
            // text.
            string selectedAction = ActionDropdown.SelectedItem as string ?? string.Empty;

            // This is the placeholder for unsupported files. It has no engine, and metadata goes
            // through the separate Save button instead.
            if (selectedAction == "Read/Edit Metadata Only")
            {
                MessageBox.Show("Metadata changes are saved using the 'Save Metadata Only' button below the grid.", "Info");
                return;
            }

            // The dropdown and the Execute button are disabled during a run, so a second run cannot
            // start while one is still in progress.
            ActionDropdown.IsEnabled = false;
            // Progress is reset before each run so the bar does not start at the previous run's
            // value.
            ExecuteBtn.IsEnabled = false;
            ProgressPanel.Visibility = Visibility.Visible;
            ConversionProgressBar.Value = 0;
            ProgressText.Text = "Starting Engine...";

            // Engines may call back from a worker thread, so UI updates are marshalled through the
            // dispatcher.
            Action<double, TimeSpan, TimeSpan> progressHandler = (percent, current, total) => {
                // Invoke waits until the UI has been updated before the engine's callback returns.
                Dispatcher.Invoke(() => {
                    ConversionProgressBar.Value = percent;
                    // The backslashes escape the colons in the TimeSpan format. A percent of
                    // 42.345 with 65 s of 150 s shows "Processing: 42.3% (0:01:05 / 0:02:30)".
                    ProgressText.Text = $"Processing: {percent:F1}% ({current:h\\:mm\\:ss} / {total:h\\:mm\\:ss})";
                });
            };

            // FFmpeg SERVICE CALLS
            if (selectedAction.Contains("Convert to MP4")) await FFmpegEngine.ConvertToMP4Async(currentFilePath, progressHandler);
            else if (selectedAction.Contains("Compress to H.265 (HEVC)")) await FFmpegEngine.ConvertToHEVCAsync(currentFilePath, progressHandler);
            else if (selectedAction.Contains("Convert to MKV")) await FFmpegEngine.ConvertToMKVAsync(currentFilePath, progressHandler);
            else if (selectedAction.Contains("Convert to MOV")) await FFmpegEngine.ConvertToMOVAsync(currentFilePath, progressHandler);
            else if (selectedAction.Contains("Convert to WebM")) await FFmpegEngine.ConvertToWebMAsync(currentFilePath, progressHandler);
            else if (selectedAction.Contains("Convert to AVI")) await FFmpegEngine.ConvertToAVIAsync(currentFilePath, progressHandler);
            else if (selectedAction.Contains("Create GIF")) await FFmpegEngine.CreateGIFAsync(currentFilePath, progressHandler);
            else if (selectedAction.Contains("Convert to FLAC")) await FFmpegEngine.ConvertToFLACAsync(currentFilePath, progressHandler);
            else if (selectedAction.Contains("Convert to OGG")) await FFmpegEngine.ConvertToOGGAsync(currentFilePath, progressHandler);
            else if (selectedAction.Contains("Convert to AAC")) await FFmpegEngine.ConvertToAACAsync(currentFilePath, progressHandler);
            else if (selectedAction.Contains("Extract Audio to MP3")) await FFmpegEngine.ExtractAudioToMP3Async(currentFilePath, progressHandler);
            else if (selectedAction.Contains("Extract Audio to WAV")) await FFmpegEngine.ExtractAudioToWAVAsync(currentFilePath, progressHandler);
            else if (selectedAction.Contains("Convert to MP3")) await FFmpegEngine.ExtractAudioToMP3Async(currentFilePath, progressHandler);
            else if (selectedAction.Contains("Convert to WAV")) await FFmpegEngine.ExtractAudioToWAVAsync(currentFilePath, progressHandler);
            else if (selectedAction.Contains("Strip Audio")) await FFmpegEngine.StripAudioAsync(currentFilePath, progressHandler);
            else if (selectedAction.Contains("Remove Subtitles")) await FFmpegEngine.RemoveSubtitlesAsync(currentFilePath, progressHandler);
            else if (selectedAction.Contains("Auto-Embed matching .SRT file")) await FFmpegEngine.EmbedSubtitleAsync(currentFilePath, Path.ChangeExtension(currentFilePath, ".srt"), progressHandler);

            // PANDOC SERVICE CALLS
            else if (selectedAction.Contains("Convert to DOCX")) await PandocEngine.ConvertDocumentAsync(currentFilePath, ".docx", progressHandler);
            else if (selectedAction.Contains("Convert to HTML")) await PandocEngine.ConvertDocumentAsync(currentFilePath, ".html", progressHandler);
            else if (selectedAction.Contains("Convert to EPUB")) await PandocEngine.ConvertDocumentAsync(currentFilePath, ".epub", progressHandler);
            else if (selectedAction.Contains("Convert to Markdown")) await PandocEngine.ConvertDocumentAsync(currentFilePath, ".md", progressHandler);
            else if (selectedAction.Contains("Convert Document to PDF")) await PandocEngine.ConvertDocumentAsync(currentFilePath, ".pdf", progressHandler);
            else if (selectedAction.Contains("Convert to Plain Text")) await PandocEngine.ConvertDocumentAsync(currentFilePath, ".txt", progressHandler);

            // IMAGEMAGICK SERVICE CALLS
            else if (selectedAction.Contains("Convert to JPG")) ImageEngine.ConvertImage(currentFilePath, ".jpg");
            else if (selectedAction.Contains("Convert to PNG")) ImageEngine.ConvertImage(currentFilePath, ".png");
            else if (selectedAction.Contains("Convert to WebP")) ImageEngine.ConvertImage(currentFilePath, ".webp");
            else if (selectedAction.Contains("Convert to ICO")) ImageEngine.ConvertImage(currentFilePath, ".ico");
            else if (selectedAction.Contains("Convert to BMP")) ImageEngine.ConvertImage(currentFilePath, ".bmp");
            else if (selectedAction.Contains("Convert to TIFF")) ImageEngine.ConvertImage(currentFilePath, ".tiff");
            else if (selectedAction.Contains("Convert HEIC to JPG")) ImageEngine.ConvertImage(currentFilePath, ".jpg");
            else if (selectedAction.Contains("Package into PDF")) ImageEngine.ConvertImage(currentFilePath, ".pdf");

            else MessageBox.Show($"The engine for '{selectedAction}' has not been attached yet.", "Under Construction");

            // Computed on every path through the chain above, including the "not attached"
            // message, so Preview's existence check is what guards a file that was never written.
            lastConvertedFilePath = GetPredictedOutputPath(currentFilePath, selectedAction);
            
            // The controls are re-enabled only after the awaited engine call has finished.
            PreviewBtn.IsEnabled = true;
            ActionDropdown.IsEnabled = true;
            ExecuteBtn.IsEnabled = true;
            ProgressText.Text = "Task Completed!";
            // The delay is awaited, so the UI stays live while the completion text shows for two
            // seconds before the panel hides.
            await Task.Delay(2000);
            ProgressPanel.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Maps action text to the extension and suffix the engines write. For example, "Compress
        /// to H.265 (HEVC)" on clip.mov gives ".mp4" and "_hevc".
        /// </summary>
        private string GetPredictedOutputPath(string inputPath, string action)
        {
            // If no branch matches, the input extension is kept, so the prediction can equal the
            // input path and gets the "_converted" suffix from OutputPath.For below.
            string targetExt = Path.GetExtension(inputPath).ToLower();
            // Plain format conversions keep an empty suffix. Only the four actions below add one.
            string suffix = "";

            // The first matching branch wins, and Contains is case-sensitive. "Convert HEIC to JPG
            // (Lossy)" gives .jpg, and "Convert to WebM (VP9)" passes the "WebP" test and reaches
            // the "WebM" branch.
            if (action.Contains("JPG")) targetExt = ".jpg";
            else if (action.Contains("PNG")) targetExt = ".png";
            else if (action.Contains("WebP")) targetExt = ".webp";
            else if (action.Contains("ICO")) targetExt = ".ico";
            else if (action.Contains("BMP")) targetExt = ".bmp";
            else if (action.Contains("TIFF")) targetExt = ".tiff";
            else if (action.Contains("MP4") || action.Contains("Strip Audio") || action.Contains("HEVC")) targetExt = ".mp4";
            else if (action.Contains("MKV") || action.Contains("Subtitles") || action.Contains("SRT")) targetExt = ".mkv";
            else if (action.Contains("MOV")) targetExt = ".mov";
            else if (action.Contains("AVI")) targetExt = ".avi";
            else if (action.Contains("WebM")) targetExt = ".webm";
            else if (action.Contains("GIF")) targetExt = ".gif";
            else if (action.Contains("MP3")) targetExt = ".mp3";
            else if (action.Contains("WAV")) targetExt = ".wav";
            else if (action.Contains("FLAC")) targetExt = ".flac";
            else if (action.Contains("OGG")) targetExt = ".ogg";
            else if (action.Contains("AAC")) targetExt = ".aac";
            else if (action.Contains("DOCX")) targetExt = ".docx";
            else if (action.Contains("HTML")) targetExt = ".html";
            else if (action.Contains("EPUB")) targetExt = ".epub";
            else if (action.Contains("Markdown")) targetExt = ".md";
            else if (action.Contains("PDF")) targetExt = ".pdf";
            else if (action.Contains("Plain Text")) targetExt = ".txt";

            // The suffix tests run separately from the extension chain, so an action can set both.
            // "Auto-Embed matching .SRT file" gives ".mkv" with "_subbed".
            if (action.Contains("Strip Audio")) suffix = "_silent";
            if (action.Contains("HEVC")) suffix = "_hevc";
            if (action.Contains("Remove Subtitles")) suffix = "_nosubs";
            // Later checks overwrite earlier ones, so with several keywords present the last match
            // sets the suffix.
            if (action.Contains("SRT")) suffix = "_subbed";

            // The same rule the engines write by, so Preview opens the file they wrote.
            return OutputPath.For(inputPath, suffix, targetExt);
        }

        private void PreviewButton_Click(object sender, RoutedEventArgs e)
        {
            // This covers a run that failed, an action without an engine, and a prediction that
            // missed the real output.
            if (string.IsNullOrEmpty(lastConvertedFilePath) || !File.Exists(lastConvertedFilePath))
            {
                MessageBox.Show("Output file could not be found to preview.", "Error");
                return;
            }

            string ext = Path.GetExtension(lastConvertedFilePath).ToLower();
            // These formats open in the preview window's image mode. .tiff and .ico outputs fall
            // through to the shell branch below.
            if (ext == ".png" || ext == ".jpg" || ext == ".jpeg" || ext == ".bmp" || ext == ".webp" || ext == ".gif")
            {
                new PreviewWindow(lastConvertedFilePath, "Image").ShowDialog();
            }
            else if (ext == ".mp4" || ext == ".avi" || ext == ".wmv" || ext == ".mov" || ext == ".mp3" || ext == ".wav")
            {
                // Audio formats also use the media mode. Formats not listed here, such as .mkv,
                // .webm, .flac or .ogg, open through the shell.
                new PreviewWindow(lastConvertedFilePath, "Media").ShowDialog();
            }
            else
            {
                try
                {
                    // Explorer opens the file with its associated program. The quotes keep a path
                    // containing spaces together as one argument.
                    Process.Start(new ProcessStartInfo("explorer.exe", $"\"{lastConvertedFilePath}\"") { UseShellExecute = true });
                }
                catch (Exception ex)
                {
                    // Only a failure to start Explorer is reported here. What Explorer does with
                    // the file afterwards is not observed.
                    MessageBox.Show($"Could not open document: {ex.Message}", "Error");
                }
            }
        }
    }
}
