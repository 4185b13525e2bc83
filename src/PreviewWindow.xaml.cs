/*
 * Shows either an image or an audio/video file in one window, chosen by the type string passed to
 * the constructor, and wires up the controls for zoom, printing, playback, seeking and volume. For
 * media, a 200 ms dispatcher timer copies the player position into the time slider and text. The
 * isDraggingSlider flag stops those ticks from overriding the user's drag. Seeking writes the
 * player position only when the mouse is released or a thumb drag completes. Closing the window
 * stops both the player and the timer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace MediaForge
{
    public partial class PreviewWindow : Window
    {
        /// <summary>
        /// Started when media loads or Play is pressed, and stopped on pause, stop, scrubbing and
        /// close; each tick refreshes the time display.
        /// </summary>
        private DispatcherTimer timer;
        /// <summary>
        /// Set by both mouse-down and thumb drag start, so a click on the track and a thumb drag
        /// are both covered; while true, ticks skip the refresh and ValueChanged shows the scrub
        /// time instead.
        /// </summary>
        private bool isDraggingSlider = false;

        public PreviewWindow(string filePath, string fileType)
        {
            InitializeComponent();
            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(200);
            timer.Tick += Timer_Tick;
            // Runs after the timer is created because the media branch starts it.
            LoadFile(filePath, fileType);
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            if (!isDraggingSlider) UpdateTimeUI();
        }

        private void LoadFile(string path, string type)
        {
            // Any type other than "Image" or "Media" leaves both panels hidden, so nothing is
            // shown.
            if (type == "Image")
            {
                ImageScroller.Visibility = Visibility.Visible;
                ImageControls.Visibility = Visibility.Visible;
                BitmapImage bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.UriSource = new Uri(path);
                // OnLoad reads the whole file during EndInit, so the bitmap does not keep the file
                // open afterwards.
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.EndInit();
                ImageViewer.Source = bitmap;
            }
            else if (type == "Media")
            {
                VideoPlayer.Visibility = Visibility.Visible;
                MediaControls.Visibility = Visibility.Visible;
                VideoPlayer.Volume = VolumeSlider.Value; // Sync initial volume
                VideoPlayer.Source = new Uri(path);
                VideoPlayer.Play();
                timer.Start();
            }
        }

        private void UpdateTimeUI()
        {
            // Until the duration is known, the slider maximum has not been set, so the position is
            // not pushed into it.
            if (VideoPlayer.NaturalDuration.HasTimeSpan)
            {
                TimeSlider.Value = VideoPlayer.Position.TotalSeconds;
                CurrentTimeText.Text = VideoPlayer.Position.ToString(@"h\:mm\:ss");
            }
        }

        private void VideoPlayer_MediaOpened(object sender, RoutedEventArgs e)
        {
            if (VideoPlayer.NaturalDuration.HasTimeSpan)
            {
                // The slider works in seconds, so a 1:30 clip gives a maximum of 90.
                TimeSlider.Maximum = VideoPlayer.NaturalDuration.TimeSpan.TotalSeconds;
                TotalTimeText.Text = VideoPlayer.NaturalDuration.TimeSpan.ToString(@"h\:mm\:ss");
            }
        }

        private void TimeSlider_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            isDraggingSlider = true;
            timer.Stop(); // Stop timer while scrubbing
        }

        private void TimeSlider_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The scrub is applied only on release, so dragging does not seek on every value
            // change.
            VideoPlayer.Position = TimeSpan.FromSeconds(TimeSlider.Value);
            isDraggingSlider = false;
            timer.Start();
        }

        private void TimeSlider_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            isDraggingSlider = true;
            timer.Stop();
        }

        private void TimeSlider_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            VideoPlayer.Position = TimeSpan.FromSeconds(TimeSlider.Value);
            isDraggingSlider = false;
            timer.Start();
        }

        private void TimeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Updates the time text live while dragging
            if (isDraggingSlider)
            {
                // For example, a value of 75.4 shows as 0:01:15.
                CurrentTimeText.Text = TimeSpan.FromSeconds(TimeSlider.Value).ToString(@"h\:mm\:ss");
            }
        }

        private void VolumeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // ValueChanged can fire while InitializeComponent is still building the window, before
            // VideoPlayer is assigned.
            if (VideoPlayer != null)
            {
                VideoPlayer.Volume = VolumeSlider.Value;
            }
        }

        private void Play_Click(object sender, RoutedEventArgs e) { VideoPlayer.Play(); timer.Start(); }
        private void Pause_Click(object sender, RoutedEventArgs e) { VideoPlayer.Pause(); timer.Stop(); }
        /// <summary>
        /// The position is reset after Stop, and UpdateTimeUI is called directly because the timer
        /// no longer ticks.
        /// </summary>
        private void Stop_Click(object sender, RoutedEventArgs e) { VideoPlayer.Stop(); timer.Stop(); VideoPlayer.Position = TimeSpan.Zero; UpdateTimeUI(); }
        
        private void Rewind_Click(object sender, RoutedEventArgs e) 
        {
            var newPos = VideoPlayer.Position - TimeSpan.FromSeconds(5);
            // Clamped at zero, so rewinding from 0:00:03 lands on 0:00:00.
            if (newPos < TimeSpan.Zero) newPos = TimeSpan.Zero;
            VideoPlayer.Position = newPos;
            TimeSlider.Value = newPos.TotalSeconds; // Update slider immediately
            CurrentTimeText.Text = newPos.ToString(@"h\:mm\:ss");
        }

        private void FastForward_Click(object sender, RoutedEventArgs e) 
        {
            var newPos = VideoPlayer.Position + TimeSpan.FromSeconds(5);
            // Clamped to the duration only once it is known; at 1:28 of a 1:30 clip the new
            // position is 1:30 rather than 1:33.
            if (VideoPlayer.NaturalDuration.HasTimeSpan && newPos > VideoPlayer.NaturalDuration.TimeSpan) 
                newPos = VideoPlayer.NaturalDuration.TimeSpan;
                
            VideoPlayer.Position = newPos;
            TimeSlider.Value = newPos.TotalSeconds; // Update slider immediately
            CurrentTimeText.Text = newPos.ToString(@"h\:mm\:ss");
        }

        private void ZoomSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Same guard, because zoom events may arrive before the scale transform is assigned.
            if (ImageScale != null)
            {
                ImageScale.ScaleX = ZoomSlider.Value;
                ImageScale.ScaleY = ZoomSlider.Value;
            }
        }

        private void PrintButton_Click(object sender, RoutedEventArgs e)
        {
            PrintDialog printDialog = new PrintDialog();
            // Prints the ImageViewer element only after the user confirms the dialog.
            if (printDialog.ShowDialog() == true) printDialog.PrintVisual(ImageViewer, "MediaForge Image Print");
        }

        protected override void OnClosed(EventArgs e)
        {
            // Stopping the timer too prevents further ticks from touching the controls after the
            // window closes.
            VideoPlayer.Stop();
            timer.Stop();
            base.OnClosed(e);
        }
    }
}
