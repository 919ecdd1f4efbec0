/*
 * Hosts the main window. It locks the editing area behind the license state, switches between five
 * page views from the side buttons, and drives a media player whose position a 200 ms timer copies
 * into the view model. Every successful trial or activation, and opening the license page, calls
 * ApplyLicenseState again to refresh the overlay, badge and license-center fields. Playback
 * handlers start and stop the timer, and a dragging flag pauses the timer's updates while the
 * slider is held.
 */
using System;
using System.Collections.Generic;
using MelrerexLicenseCore;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using RenlaVan.UI;

namespace RenlaVan
{
    public partial class MainWindow : Window
    {
        private const string AppName = "RenlaVan";
        private const string SuiteAppName = "MelrerexSuite";
        /// <summary>
        /// Runs from Play until Pause or Stop. Each tick copies the player position into the view
        /// model unless the slider is being dragged.
        /// </summary>
        private readonly DispatcherTimer _timer = new DispatcherTimer();
        /// <summary>
        /// True between the slider's DragStarted and DragCompleted. While it is set, Timer_Tick
        /// skips its update.
        /// </summary>
        private bool _isSliderDragging = false;

        // ViewModel'e erişim için yardımcı property
        private VideoCutViewModel ViewModel => DataContext as VideoCutViewModel;

        public MainWindow()
        {
            InitializeComponent();
            // Dragging with the left button moves the window. DragMove can throw if the button is
            // no longer down when it runs, so any exception is ignored.
            MouseLeftButtonDown += (s, e) => { if (e.LeftButton == MouseButtonState.Pressed) try { DragMove(); } catch { } };
            _timer.Interval = TimeSpan.FromMilliseconds(200);
            _timer.Tick += Timer_Tick;

            // The device ID and license state are filled in once the window's controls are loaded.
            Loaded += (s, e) =>
            {
                TxtDeviceId.Text = " | ID: " + MelrerexLicense.GetDeviceId();
                ApplyLicenseState();
            };
        }

        /// <summary>
        /// The content grid is disabled first and re-enabled only when the suite license is usable,
        /// so every other path leaves the editor locked. When the license is usable, the overlay is
        /// hidden and the badge shows trial only if the status is exactly "trial". Otherwise the
        /// overlay is shown and the license center is filled from whatever info exists.
        /// </summary>
        private void ApplyLicenseState()
        {
            TxtOverlayDeviceId.Text = MelrerexLicense.GetDeviceId();
            TxtLicenseCenterDeviceId.Text = MelrerexLicense.GetDeviceId();
            MainContentGrid.IsEnabled = false;

            if (MelrerexLicense.HasUsableLicense(SuiteAppName))
            {
                MainContentGrid.IsEnabled = true;
                LicenseOverlay.Visibility = Visibility.Collapsed;
                LicenseOverlay.IsEnabled = false;

                var info = MelrerexLicense.GetLicenseInfo();
                bool ic = info != null && info.TryGetValue("status", out var st) && st == "trial";
                RefreshLicenseCenter(info, true);
                TxtLicenseBadge.Text = ic ? "DENEME ⏳" : "LİSANSLI ✓";
                TxtRuntimeStatus.Text = "Hazır";
            }
            else
            {
                LicenseOverlay.IsEnabled = true;
                LicenseOverlay.Visibility = Visibility.Visible;
                RefreshLicenseCenter(MelrerexLicense.GetLicenseInfo(), false);
                TxtLicenseBadge.Text = "LİSANSSIZ";
                TxtRuntimeStatus.Text = "Lisans gerekli";
            }
        }

        /// <summary>
        /// Every field goes through ReadLicenseField, so missing data shows a fallback, and the
        /// source tries activatedFrom, then syncedFrom, then a dash. Expiry uses trialEnd for a
        /// trial status, matched case-insensitively, and expiresAt otherwise. A non-trial license
        /// without expiresAt shows the unlimited text.
        /// </summary>
        private void RefreshLicenseCenter(Dictionary<string, string> info, bool usable)
        {
            TxtLicenseCenterStatus.Text = usable ? "Aktif" : "Aktif lisans bulunamadı";
            TxtLicenseCenterStatus.Foreground = usable
                ? new SolidColorBrush(Color.FromRgb(16, 185, 129))
                : new SolidColorBrush(Color.FromRgb(245, 158, 11));
            TxtLicenseCenterModel.Text = ReadLicenseField(info, "model", usable ? "SUITE_LICENSE" : "-");
            TxtLicenseCenterSource.Text = ReadLicenseField(info, "activatedFrom", ReadLicenseField(info, "syncedFrom", "-"));
            var status = ReadLicenseField(info, "status", "");
            TxtLicenseCenterExpiry.Text = string.Equals(status, "trial", StringComparison.OrdinalIgnoreCase)
                ? ReadLicenseField(info, "trialEnd", "-")
                : ReadLicenseField(info, "expiresAt", "Süresiz");
        }

        /// <summary>
        /// Returns the fallback when the dictionary is null, the key is absent, or the value is
        /// empty or whitespace; a status of "  " yields the fallback.
        /// </summary>
        private static string ReadLicenseField(Dictionary<string, string> info, string key, string fallback)
        {
            if (info == null || !info.TryGetValue(key, out var value) || string.IsNullOrWhiteSpace(value))
                return fallback;

            return value;
        }

        /// <summary>
        /// On success, state is re-applied, which hides the overlay if the license is now usable.
        /// On failure, only the overlay message changes.
        /// </summary>
        private void BtnStartTrial_Click(object sender, RoutedEventArgs e)
        {
            if (MelrerexLicense.StartTrialLocal(Environment.MachineName, "", "", AppName))
            {
                MessageBox.Show("15 günlük deneme sürümü başlatıldı!", "Melrerex VideoCut", MessageBoxButton.OK, MessageBoxImage.Information);
                ApplyLicenseState();
            }
            else TxtLicenseMsg.Text = "Deneme başlatılamadı.";
        }

        private void BtnLicenseCenterStartTrial_Click(object sender, RoutedEventArgs e)
        {
            if (MelrerexLicense.StartTrialLocal(Environment.MachineName, "", "", AppName))
            {
                TxtLicenseCenterMsg.Text = "Deneme sürümü başlatıldı.";
                ApplyLicenseState();
            }
            else TxtLicenseCenterMsg.Text = "Deneme başlatılamadı.";
        }

        private void BtnActivate_Click(object sender, RoutedEventArgs e)
        {
            // The key is trimmed and must be at least 8 characters before activation is tried: "
            // ABC1234  " trims to 7 and is rejected without calling ActivateLocal.
            var key = TxtLicenseKey.Text?.Trim() ?? "";
            if (key.Length < 8) { TxtLicenseMsg.Text = "Geçerli bir lisans anahtarı girin."; return; }
            if (MelrerexLicense.ActivateLocal(key, AppName)) { MessageBox.Show("Lisans başarıyla etkinleştirildi!", "Melrerex VideoCut", MessageBoxButton.OK, MessageBoxImage.Information); ApplyLicenseState(); }
            else TxtLicenseMsg.Text = "Aktivasyon başarısız.";
        }

        private void BtnLicenseCenterActivate_Click(object sender, RoutedEventArgs e)
        {
            var key = TxtLicenseCenterKey.Text?.Trim() ?? "";
            if (key.Length < 8) { TxtLicenseCenterMsg.Text = "Geçerli bir lisans anahtarı girin."; return; }
            if (MelrerexLicense.ActivateLocal(key, AppName))
            {
                TxtLicenseCenterMsg.Text = "Lisans başarıyla etkinleştirildi.";
                ApplyLicenseState();
            }
            else TxtLicenseCenterMsg.Text = "Aktivasyon başarısız.";
        }

        /// <summary>
        /// Hides all five views and clears every nav button's Tag, then marks the clicked button
        /// Active and shows the view matching its Name. The license page also re-applies license
        /// state. A button with any other name leaves every view hidden and the title unchanged.
        /// </summary>
        private void Nav_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is Button btn)) return;
            ViewDeveloper.Visibility = Visibility.Collapsed;
            ViewLicense.Visibility = Visibility.Collapsed;
            ViewEditor.Visibility = Visibility.Collapsed;
            ViewSubtitles.Visibility = Visibility.Collapsed;
            ViewExport.Visibility = Visibility.Collapsed;
            
            BtnEditor.Tag = null; BtnSubtitles.Tag = null; BtnExport.Tag = null;
            BtnDeveloper.Tag = null; BtnLicense.Tag = null;
            
            btn.Tag = "Active";

            if (btn.Name == "BtnEditor") { TxtPageTitle.Text = "Video Editörü"; ViewEditor.Visibility = Visibility.Visible; } 
            else if (btn.Name == "BtnSubtitles") { TxtPageTitle.Text = "Otomatik Altyazı"; ViewSubtitles.Visibility = Visibility.Visible; } 
            else if (btn.Name == "BtnExport") { TxtPageTitle.Text = "Dışa Aktar / Render"; ViewExport.Visibility = Visibility.Visible; }
            else if (btn.Name == "BtnDeveloper") { TxtPageTitle.Text = "Geliştirici Paneli"; ViewDeveloper.Visibility = Visibility.Visible; }
            else if (btn.Name == "BtnLicense")
            {
                TxtPageTitle.Text = "Lisans Merkezi";
                ViewLicense.Visibility = Visibility.Visible;
                ApplyLicenseState();
            }
        }

        private void BtnMinimize_Click(object sender, RoutedEventArgs e) => WindowState = WindowState.Minimized;
        private void BtnClose_Click(object sender, RoutedEventArgs e) => Close();

        /// <summary>
        /// Does nothing without a view model or a selected video. Otherwise it plays, starts the
        /// position timer and hides the empty-player overlay.
        /// </summary>
        private void Play_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null || string.IsNullOrEmpty(ViewModel.SelectedVideo)) return;

            VideoPlayer.Play();
            _timer.Start();
            EmptyPlayerOverlay.Visibility = Visibility.Collapsed;
        }
        private void Pause_Click(object sender, RoutedEventArgs e) { VideoPlayer.Pause(); _timer.Stop(); }

        private void Stop_Click(object sender, RoutedEventArgs e)
        {
            VideoPlayer.Stop();
            _timer.Stop();
            if (ViewModel != null) ViewModel.CurrentTime = 0;
        }

        private void VideoPlayer_MediaOpened(object sender, RoutedEventArgs e)
        {
            // NaturalDuration has a TimeSpan only once the media's length is known, so
            // TotalDuration (in seconds) is set only then.
            if (VideoPlayer.NaturalDuration.HasTimeSpan && ViewModel != null)
            {
                ViewModel.TotalDuration = VideoPlayer.NaturalDuration.TimeSpan.TotalSeconds;
                EmptyPlayerOverlay.Visibility = Visibility.Collapsed;
                UpdateProgressText();
            }
        }

        private void Timer_Tick(object? sender, EventArgs e)
        {
            if (!_isSliderDragging && ViewModel != null)
            {
                ViewModel.CurrentTime = VideoPlayer.Position.TotalSeconds;
                UpdateProgressText();
            }
        }

        private void TimeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (ViewModel == null) return;

            UpdateProgressText();
            // Seeks only when the slider and the player differ by more than one second: a position
            // of 30.1 with a value of 30.3 keeps playing, while a jump to 90 seeks.
            if (Math.Abs(VideoPlayer.Position.TotalSeconds - TimeSlider.Value) > 1)
            {
                VideoPlayer.Position = TimeSpan.FromSeconds(TimeSlider.Value);
            }
        }

        private void TimeSlider_DragStarted(object sender, DragStartedEventArgs e) => _isSliderDragging = true;
        private void TimeSlider_DragCompleted(object sender, DragCompletedEventArgs e) => _isSliderDragging = false;

        /// <summary>
        /// The text comes from the slider's value and maximum, not from the view model: a value of
        /// 65 with a maximum of 200 shows 01:05 / 03:20.
        /// </summary>
        private void UpdateProgressText()
        {
            if (ViewModel == null) return;

            var cur = TimeSpan.FromSeconds(TimeSlider.Value);
            var tot = TimeSpan.FromSeconds(TimeSlider.Maximum);
            // Hours are shown once the video is an hour or longer, so 75 minutes shows as 1:15:00.
            string format = tot.TotalHours >= 1 ? @"h\:mm\:ss" : @"mm\:ss";
            TxtTimeProgress.Text = $"{cur.ToString(format)} / {tot.ToString(format)}";
        }

        /// <summary>
        /// Each dropped path goes to the view model. The overlay is hidden only if a video is
        /// selected afterwards, so drops that select nothing leave it visible.
        /// </summary>
        private void Window_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop) && ViewModel != null)
            {
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                foreach (string file in files)
                {
                    ViewModel.AddDroppedFile(file);
                }
                
                if (!string.IsNullOrEmpty(ViewModel.SelectedVideo))
                {
                    EmptyPlayerOverlay.Visibility = Visibility.Collapsed;
                }
            }
        }
    }
}
