/*
 * Backs a video editing screen. It holds a pool of imported media paths, one selected video, and
 * the settings for trimming, audio, effects, subtitles and export, all bound through change
 * notifications. Media arrives through a file dialog or by drag and drop, and the first non-audio
 * path becomes the selection when none is set. Most jobs run through ExecuteAsync, which requires
 * a selected video, sets and clears the busy, progress and status state, and shows thrown
 * exceptions in message boxes. Each job writes beside the source through GetOutputPath and calls
 * the shared FFmpegService, either through its task methods or with raw argument strings. Screen
 * recording switches on the service's IsRecording state and does not pass through ExecuteAsync.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using RenlaVan.Core;
using RenlaVan.Services;

namespace RenlaVan.UI
{
    public class VideoCutViewModel : ViewModelBase
    {
        /// <summary>
        /// Every instance uses the same FFmpegService.Instance, so the recording state that
        /// ToggleScreenRecord reads belongs to the service and is not held by this view model.
        /// </summary>
        private readonly FFmpegService _ffmpeg = FFmpegService.Instance;

        // Koleksiyonlar
        public ObservableCollection<string> ImportedMedias { get; } = new ObservableCollection<string>();

        // Video Seçimi ve Özellikleri
        private string? _selectedVideo;
        public string? SelectedVideo
        {
            get => _selectedVideo;
            // A new path raises the name notification and refreshes VideoDetails and
            // TotalDuration. Assigning the same path again does nothing, because SetProperty then
            // returns false.
            set
            {
                if (SetProperty(ref _selectedVideo, value))
                {
                    OnPropertyChanged(nameof(SelectedVideoName));
                    UpdateVideoDetails();
                }
            }
        }

        /// <summary>
        /// Only the file name part is shown, so C:\clips\a.mp4 gives a.mp4; null and empty both
        /// give the placeholder text.
        /// </summary>
        public string SelectedVideoName => string.IsNullOrEmpty(SelectedVideo) ? "Video Seçilmedi" : Path.GetFileName(SelectedVideo);

        private string _videoDetails = "Lütfen bir video yükleyin veya sürükleyip bırakın.";
        public string VideoDetails
        {
            get => _videoDetails;
            set => SetProperty(ref _videoDetails, value);
        }

        // Zaman Çizelgesi Ayarları
        private double _currentTime;
        public double CurrentTime
        {
            get => _currentTime;
            set => SetProperty(ref _currentTime, value);
        }

        /// <summary>
        /// Starts at 100, the same value UpdateVideoDetails restores when the selection is cleared.
        /// </summary>
        private double _totalDuration = 100;
        public double TotalDuration
        {
            get => _totalDuration;
            set => SetProperty(ref _totalDuration, value);
        }

        /// <summary>
        /// TrimStart and TrimEnd stay as plain text and are parsed only when the trim job runs, so
        /// bad text is accepted here and rejected there.
        /// </summary>
        private string _trimStart = "00:00:00";
        public string TrimStart
        {
            get => _trimStart;
            set => SetProperty(ref _trimStart, value);
        }

        private string _trimEnd = "00:00:15";
        public string TrimEnd
        {
            get => _trimEnd;
            set => SetProperty(ref _trimEnd, value);
        }

        // Ses ve Müzik Ekleme
        private double _videoVolume = 1.0;
        /// <summary>
        /// VideoVolume and MusicVolume go unchanged to MixAudioAsync as the two mix weights; no
        /// range is enforced here.
        /// </summary>
        public double VideoVolume
        {
            get => _videoVolume;
            set => SetProperty(ref _videoVolume, value);
        }

        private double _musicVolume = 0.5;
        public double MusicVolume
        {
            get => _musicVolume;
            set => SetProperty(ref _musicVolume, value);
        }

        private string? _selectedMusic;
        public string? SelectedMusic
        {
            get => _selectedMusic;
            // The chosen music path is kept here only; it is never added to ImportedMedias.
            set
            {
                if (SetProperty(ref _selectedMusic, value))
                {
                    OnPropertyChanged(nameof(SelectedMusicName));
                }
            }
        }

        public string SelectedMusicName => string.IsNullOrEmpty(SelectedMusic) ? "Müzik Seçilmedi" : Path.GetFileName(SelectedMusic);

        // Hız ve Efektler (Temel)
        private double _speed = 1.0;
        public double Speed
        {
            get => _speed;
            set
            {
                // Speed notifies SpeedOption so both bound views stay in step; a value set through
                // SpeedOption comes back through this setter.
                if (SetProperty(ref _speed, value))
                {
                    OnPropertyChanged(nameof(SpeedOption));
                }
            }
        }

        /// <summary>
        /// The getter formats with one decimal in invariant culture, so 2 shows as "2.0" and 0.5 as
        /// "0.5". The setter parses with invariant culture: "1.5" sets 1.5, while "1,5" or other
        /// unparsable text is ignored and Speed keeps its value.
        /// </summary>
        public string SpeedOption
        {
            get => Speed.ToString("0.0", CultureInfo.InvariantCulture);
            set
            {
                if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double val))
                {
                    Speed = val;
                }
            }
        }

        private bool _isGrayscale;
        public bool IsGrayscale
        {
            get => _isGrayscale;
            set => SetProperty(ref _isGrayscale, value);
        }

        private bool _isBlurred;
        public bool IsBlurred
        {
            get => _isBlurred;
            set => SetProperty(ref _isBlurred, value);
        }

        private double _contrast = 1.0;
        public double Contrast
        {
            get => _contrast;
            set => SetProperty(ref _contrast, value);
        }

        private double _brightness = 0.0;
        public double Brightness
        {
            get => _brightness;
            set => SetProperty(ref _brightness, value);
        }

        private int _rotateAngle;
        public int RotateAngle
        {
            get => _rotateAngle;
            set
            {
                if (SetProperty(ref _rotateAngle, value))
                {
                    OnPropertyChanged(nameof(RotateAngleOption));
                }
            }
        }

        /// <summary>
        /// Same pattern as SpeedOption but whole numbers only: "90" sets 90, while "90.0" fails
        /// NumberStyles.Integer and is ignored.
        /// </summary>
        public string RotateAngleOption
        {
            get => RotateAngle.ToString(CultureInfo.InvariantCulture);
            set
            {
                if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int val))
                {
                    RotateAngle = val;
                }
            }
        }

        // Altyazı
        private string _subtitleText = "Melrerex VideoCut ile Mükemmel Çıktılar!";
        public string SubtitleText
        {
            get => _subtitleText;
            set => SetProperty(ref _subtitleText, value);
        }

        /// <summary>
        /// The colour is passed as text to BurnSubtitlesAsync, so the accepted spellings are
        /// whatever that call accepts.
        /// </summary>
        private string _subtitleColor = "white";
        public string SubtitleColor
        {
            get => _subtitleColor;
            set => SetProperty(ref _subtitleColor, value);
        }

        private int _subtitleSize = 28;
        public int SubtitleSize
        {
            get => _subtitleSize;
            set => SetProperty(ref _subtitleSize, value);
        }

        // Dışa Aktarma ve Sosyal Medya
        private string _selectedPreset = "TikTok / IG Reels (9:16)";
        /// <summary>
        /// ExportPresetAsync matches this text by substring. Text that matches none of its keywords
        /// falls back to a 1920:1080 output.
        /// </summary>
        public string SelectedPreset
        {
            get => _selectedPreset;
            set => SetProperty(ref _selectedPreset, value);
        }

        private string _exportFormat = "MP4 (.mp4)";
        public string ExportFormat
        {
            get => _exportFormat;
            set => SetProperty(ref _exportFormat, value);
        }

        private string _exportQuality = "1080p (Full HD)";
        public string ExportQuality
        {
            get => _exportQuality;
            set => SetProperty(ref _exportQuality, value);
        }

        // GPU & Render Durumu
        private bool _gpuAccelerationEnabled = true;
        public bool GpuAccelerationEnabled
        {
            get => _gpuAccelerationEnabled;
            set => SetProperty(ref _gpuAccelerationEnabled, value);
        }

        /// <summary>
        /// ExecuteAsync resets this to 0 when a job starts and again when it ends. Only the extract
        /// and denoise jobs feed it values in between, through their progress callbacks.
        /// </summary>
        private double _renderProgress;
        public double RenderProgress
        {
            get => _renderProgress;
            set => SetProperty(ref _renderProgress, value);
        }

        /// <summary>
        /// True only while ExecuteAsync awaits a job; screen recording never sets it.
        /// </summary>
        private bool _isRendering;
        public bool IsRendering
        {
            get => _isRendering;
            set => SetProperty(ref _isRendering, value);
        }

        private string _statusText = "Hazır";
        public string StatusText
        {
            get => _statusText;
            set => SetProperty(ref _statusText, value);
        }

        private string _gpuStatusText = "Bilinmiyor";
        public string GpuStatusText
        {
            get => _gpuStatusText;
            set => SetProperty(ref _gpuStatusText, value);
        }

        // Ekran Kayıt Butonunun Metni
        private string _recordingButtonText = "🔴 Ekran Kaydı Başlat";
        public string RecordingButtonText
        {
            get => _recordingButtonText;
            set => SetProperty(ref _recordingButtonText, value);
        }

        // KOMUTLAR (Commands)
        public ICommand ImportMediaCommand { get; }
        public ICommand RemoveMediaCommand { get; }
        public ICommand SelectMusicCommand { get; }
        public ICommand TrimCommand { get; }
        public ICommand RemoveAudioCommand { get; }
        public ICommand AddMusicCommand { get; }
        public ICommand ExtractAudioCommand { get; }
        public ICommand BurnSubtitleCommand { get; }
        public ICommand ApplyEffectsCommand { get; }
        public ICommand ExportPresetCommand { get; }
        public ICommand DenoiseCommand { get; }
        public ICommand SpeechToTextCommand { get; }
        public ICommand ToggleScreenRecordCommand { get; }

        public VideoCutViewModel()
        {
            // Import, remove, music selection and screen recording use plain handlers. Every other
            // command wraps its job in ExecuteAsync, so the selection check, busy state and error
            // box apply to each job in the same way. RemoveMediaCommand receives its parameter as
            // a string.
            ImportMediaCommand = new RelayCommand(ImportMedia);
            RemoveMediaCommand = new RelayCommand<string>(RemoveMedia);
            SelectMusicCommand = new RelayCommand(SelectMusic);
            TrimCommand = new RelayCommand(async () => await ExecuteAsync(TrimVideoAsync));
            RemoveAudioCommand = new RelayCommand(async () => await ExecuteAsync(RemoveAudioAsync));
            AddMusicCommand = new RelayCommand(async () => await ExecuteAsync(AddMusicAsync));
            ExtractAudioCommand = new RelayCommand(async () => await ExecuteAsync(ExtractAudioAsync));
            BurnSubtitleCommand = new RelayCommand(async () => await ExecuteAsync(BurnSubtitleAsync));
            ApplyEffectsCommand = new RelayCommand(async () => await ExecuteAsync(ApplyEffectsAsync));
            ExportPresetCommand = new RelayCommand(async () => await ExecuteAsync(ExportPresetAsync));
            DenoiseCommand = new RelayCommand(async () => await ExecuteAsync(DenoiseAudioAsync));
            SpeechToTextCommand = new RelayCommand(async () => await ExecuteAsync(SpeechToTextAsync));
            ToggleScreenRecordCommand = new RelayCommand(ToggleScreenRecord);

            // Assigned to the field, not the property, so no change notification is raised; the
            // service name is read once, at construction.
            _gpuStatusText = _ffmpeg.HardwareAccelerationName;
        }

        private void ImportMedia()
        {
            // Several files can be picked at once. The filter mixes video and audio endings; audio
            // files join the pool but are skipped when a video is chosen.
            var dialog = new OpenFileDialog
            {
                Title = "Medya Dosyaları Seç",
                Multiselect = true,
                Filter = "Video ve Ses Dosyaları|*.mp4;*.mov;*.avi;*.webm;*.mkv;*.mp3;*.wav;*.m4a"
            };

            // Cancelling the dialog leaves both the pool and the selection unchanged.
            if (dialog.ShowDialog() == true)
            {
                foreach (var file in dialog.FileNames)
                {
                    // Duplicates are found by exact string comparison, so a file picked twice is
                    // kept once, but two spellings of one path with different letter case are both
                    // added.
                    if (!ImportedMedias.Contains(file))
                    {
                        ImportedMedias.Add(file);
                    }
                }

                // Henüz video seçili değilse, ilk video dosyasını otomatik seç
                if (string.IsNullOrEmpty(SelectedVideo))
                {
                    // The .mp3, .wav and .m4a endings are skipped in any letter case. The result is
                    // null when the pool has no candidate.
                    SelectedVideo = ImportedMedias.FirstOrDefault(f => !IsAudioFile(f));
                }
            }
        }

        /// <summary>
        /// Public entry for drag and drop. The path must name an existing file, which also turns
        /// away folder paths, and an already pooled path is ignored. Unlike ImportMedia, only the
        /// dropped file itself is considered for auto-selection, so dropping an audio file while
        /// nothing is selected leaves the selection empty.
        /// </summary>
        public void AddDroppedFile(string filePath)
        {
            if (File.Exists(filePath) && !ImportedMedias.Contains(filePath))
            {
                ImportedMedias.Add(filePath);
                
                // Henüz video seçili değilse ve sürüklenen dosya mp3/wav/m4a değilse
                if (string.IsNullOrEmpty(SelectedVideo) && !IsAudioFile(filePath))
                {
                    SelectedVideo = filePath;
                }
            }
        }

        /// <summary>
        /// Null or unknown paths are ignored. If the removed path was the selected video, the
        /// selection moves to the first remaining non-audio item, or to null when none is left;
        /// null makes UpdateVideoDetails show the empty-pool text. Removing any other item leaves
        /// the selection alone.
        /// </summary>
        private void RemoveMedia(string? file)
        {
            if (file != null && ImportedMedias.Contains(file))
            {
                ImportedMedias.Remove(file);
                if (SelectedVideo == file)
                {
                    SelectedVideo = ImportedMedias.FirstOrDefault(f => !IsAudioFile(f));
                }
            }
        }

        // The audio endings that SelectMusic's dialog offers; they never become the selected video.
        private static bool IsAudioFile(string path) => Path.GetExtension(path).ToLowerInvariant() is ".mp3" or ".wav" or ".m4a";

        private void SelectMusic()
        {
            var dialog = new OpenFileDialog
            {
                Title = "Müzik Dosyası Seç",
                Filter = "Ses Dosyaları|*.mp3;*.wav;*.m4a"
            };

            if (dialog.ShowDialog() == true)
            {
                // Cancelling the dialog keeps the previously chosen music.
                SelectedMusic = dialog.FileName;
            }
        }

        /// <summary>
        /// Runs on each selection change. An empty selection resets the text and sets TotalDuration
        /// back to 100. Otherwise the size is bytes divided by 1,048,576, shown with two decimals;
        /// for example, 5,242,880 bytes shows as 5.00 MB.
        /// </summary>
        private void UpdateVideoDetails()
        {
            if (string.IsNullOrEmpty(SelectedVideo))
            {
                VideoDetails = "Medya Havuzuna çift tıklayarak veya sürükleyip bırakarak video ekleyebilirsiniz.";
                TotalDuration = 100;
                return;
            }

            try
            {
                var fileInfo = new FileInfo(SelectedVideo);
                double sizeMb = fileInfo.Length / (1024.0 * 1024.0);
                VideoDetails = $"Dosya: {fileInfo.Name} | Boyut: {sizeMb:F2} MB";
                
                // Mock duration set
                TotalDuration = 30; 
            }
            catch
            {
                // Reached when the file can't be read, for example when it was deleted after
                // import and Length throws; only the text changes, and TotalDuration keeps its
                // earlier value.
                VideoDetails = "Dosya detayları okunamadı.";
            }
        }

        /// <summary>
        /// Every render command runs through here. The empty check is what makes the SelectedVideo!
        /// uses in the job methods hold. The finally block always clears the busy flag and
        /// progress, whether the job succeeded or threw; the error status stays until the next job.
        /// </summary>
        private async Task ExecuteAsync(Func<Task> action)
        {
            // The warning returns before IsRendering is set, so the busy state never changes when
            // no video is selected.
            if (string.IsNullOrEmpty(SelectedVideo))
            {
                MessageBox.Show("Lütfen öncelikle bir video dosyası seçin.", "Hata", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            IsRendering = true;
            RenderProgress = 0;
            StatusText = "Render ediliyor...";

            try
            {
                // Jobs report bad input by throwing InvalidOperationException. The catch below
                // turns those, and any service failure, into an error box that shows the exception
                // message.
                await action();
                // Each job sets its own progress text while it runs; that text is replaced here
                // only when the job succeeds.
                StatusText = "Hazır";
            }
            catch (Exception ex)
            {
                MessageBox.Show($"İşlem sırasında hata oluşdu:\n{ex.Message}", "Melrerex VideoCut", MessageBoxButton.OK, MessageBoxImage.Error);
                StatusText = "Hata Oluştu";
            }
            finally
            {
                IsRendering = false;
                RenderProgress = 0;
            }
        }

        /// <summary>
        /// Builds the output beside the source as name_suffix plus extension; for example,
        /// C:\clips\a.mp4 with suffix sessiz gives C:\clips\a_sessiz.mp4. Each job passes a fixed
        /// suffix, so running the same job twice targets the same path. The empty result occurs
        /// only when nothing is selected, which ExecuteAsync already rules out.
        /// </summary>
        private string GetOutputPath(string suffix, string extension = ".mp4")
        {
            if (string.IsNullOrEmpty(SelectedVideo)) return string.Empty;
            
            // GetDirectoryName returns null for a root path; the desktop folder is used in that
            // case.
            string dir = Path.GetDirectoryName(SelectedVideo) ?? Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            string name = Path.GetFileNameWithoutExtension(SelectedVideo);
            return Path.Combine(dir, $"{name}_{suffix}{extension}");
        }

        // --- Çekirdek Ses ve Video İşlemleri ---

        private async Task TrimVideoAsync()
        {
            // Zamanı format kontrolü yapalım
            if (!TimeSpan.TryParse(TrimStart, out TimeSpan start) || !TimeSpan.TryParse(TrimEnd, out TimeSpan end))
            {
                // Parsing follows the current culture and the TimeSpan rules, so "00:00:15" means
                // 15 seconds, but a bare "15" is read as 15 days.
                throw new InvalidOperationException("Başlangıç veya Bitiş süresi geçerli bir zaman formatında (ör: 00:00:15) olmalıdır.");
            }

            TimeSpan duration = end - start;
            // Zero length is rejected as well as reversed times; for example, 00:00:20 to 00:00:10
            // gives -10 s and is rejected.
            if (duration.TotalSeconds <= 0)
            {
                throw new InvalidOperationException("Bitiş zamanı başlangıç zamanından büyük olmalıdır.");
            }

            string output = GetOutputPath("kırpılmış");
            StatusText = "Video kesiliyor...";
            
            // The start goes through as typed, but the length is re-formatted as hh:mm:ss.fff. For
            // example, 00:00:10 to 00:00:25 sends a length of 00:00:15.000, and a 1.5 s span is sent
            // as 00:00:01.500.
            await _ffmpeg.TrimVideoAsync(SelectedVideo!, output, TrimStart, duration.ToString(@"hh\:mm\:ss\.fff"), true);
            
            MessageBox.Show($"Video başarıyla kesildi ve kaydedildi:\n{output}", "İşlem Başarılı", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private async Task RemoveAudioAsync()
        {
            string output = GetOutputPath("sessiz");
            StatusText = "Ses siliniyor...";

            await _ffmpeg.RemoveAudioAsync(SelectedVideo!, output);
            
            MessageBox.Show($"Video sesi tamamen kaldırıldı:\n{output}", "İşlem Başarılı", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private async Task AddMusicAsync()
        {
            // This check runs inside the job, after ExecuteAsync has set the busy state, so
            // missing music shows the error box and the error status rather than the selection
            // warning.
            if (string.IsNullOrEmpty(SelectedMusic))
            {
                throw new InvalidOperationException("Lütfen eklenecek müzik dosyasını seçin.");
            }

            string output = GetOutputPath("müzikli");
            StatusText = "Müzik miksleniyor...";

            // With the defaults, the source audio goes in at weight 1.0 and the music at 0.5.
            await _ffmpeg.MixAudioAsync(SelectedVideo!, SelectedMusic, output, VideoVolume, MusicVolume);
            
            MessageBox.Show($"Müzik başarıyla videoya eklendi ve mikslendi:\n{output}", "İşlem Başarılı", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private async Task ExtractAudioAsync()
        {
            // The output always ends in .mp3, whatever the source container; ffmpeg picks the
            // audio encoder from that extension.
            string output = GetOutputPath("ses_izole", ".mp3");
            StatusText = "Ses ayrıştırılıyor...";

            // -y overwrites an existing output, -q:a 0 asks for the encoder's top variable
            // quality, and -map a keeps every audio stream and drops video. The paths are quoted
            // so that folders with spaces still work.
            string args = $"-y -i \"{SelectedVideo}\" -q:a 0 -map a \"{output}\"";
            // The callback writes each reported value into RenderProgress as the command runs.
            await _ffmpeg.RunFfmpegCommandAsync(args, p => RenderProgress = p);

            MessageBox.Show($"Videonun sesi ayrılarak MP3 dosyası olarak kaydedildi:\n{output}", "İşlem Başarılı", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private async Task BurnSubtitleAsync()
        {
            // Text made only of whitespace is rejected, not just empty text.
            if (string.IsNullOrWhiteSpace(SubtitleText))
            {
                throw new InvalidOperationException("Lütfen eklemek istediğiniz altyazı metnini yazın.");
            }

            string output = GetOutputPath("altyazılı");
            StatusText = "Altyazı ekleniyor...";

            // Text, colour and size are passed through unchanged; this method does no escaping of
            // the text.
            await _ffmpeg.BurnSubtitlesAsync(SelectedVideo!, output, SubtitleText, SubtitleColor, SubtitleSize);
            
            MessageBox.Show($"Altyazı videoya başarıyla gömüldü:\n{output}", "İşlem Başarılı", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private async Task ApplyEffectsAsync()
        {
            string output = GetOutputPath("efektli");
            StatusText = "Video filtreleri uygulanıyor...";

            // All effect settings go into one call, so one output file carries speed, colour,
            // blur, contrast, brightness and rotation together; no range check is done here.
            await _ffmpeg.ApplyEffectsAsync(SelectedVideo!, output, Speed, IsGrayscale, IsBlurred, Contrast, Brightness, RotateAngle);
            
            MessageBox.Show($"Video efektleri başarıyla uygulandı ve kaydedildi:\n{output}", "İşlem Başarılı", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private async Task ExportPresetAsync()
        {
            // These defaults apply when none of the keyword branches below matches.
            string targetResolution = "1920:1080";
            string presetName = "youtube";
            bool reels = false;

            // Keywords are checked in order with case-sensitive Contains, and the first match
            // wins. The default preset text matches this branch, giving 1080:1920, reels_9x16 and
            // reels true, so a.mp4 is written as a_reels_9x16.mp4.
            if (SelectedPreset.Contains("TikTok") || SelectedPreset.Contains("Reels")) 
            { 
                targetResolution = "1080:1920"; presetName = "reels_9x16"; reels = true; 
            }
            else if (SelectedPreset.Contains("Shorts"))
            {
                targetResolution = "1080:1920"; presetName = "shorts_9x16"; reels = true;
            }
            else if (SelectedPreset.Contains("WhatsApp"))
            {
                // This last keyword gives a smaller 720:1280 frame but still passes reels as true.
                targetResolution = "720:1280"; presetName = "whatsapp"; reels = true;
            }

            string output = GetOutputPath(presetName);
            StatusText = "Sosyal medya videosu oluşturuluyor...";

            await _ffmpeg.ApplySocialMediaPresetAsync(SelectedVideo!, output, targetResolution, reels);
            
            MessageBox.Show($"Sosyal medya formatı başarıyla hazırlandı:\n{output}", "İşlem Başarılı", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private async Task DenoiseAudioAsync()
        {
            // The filter below cleans audio in the frequency domain with a -25 dB noise floor.
            // -c:v copy passes the video stream through without re-encoding, so only the audio is
            // re-encoded.
            string output = GetOutputPath("gürültüsüz");
            StatusText = "Ses gürültüsü temizleniyor...";

            // FFmpeg ses filtresi: afftdn
            string args = $"-y -i \"{SelectedVideo}\" -af \"afftdn=nf=-25\" -c:v copy \"{output}\"";
            await _ffmpeg.RunFfmpegCommandAsync(args, p => RenderProgress = p);

            MessageBox.Show($"Ses gürültüsü başarıyla temizlendi:\n{output}", "İşlem Başarılı", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Waits three seconds, then writes two fixed cues into an SRT file beside the video.
        /// Nothing is read from the video, and RenderProgress stays at 0 throughout.
        /// </summary>
        private async Task SpeechToTextAsync()
        {
            StatusText = "AI Sesi Analiz Ediyor...";
            // Biz demo amacıyla 3 saniye bekleyip mock bir transkript altyazı oluşturuyoruz.
            
            await Task.Delay(3000);

            string output = GetOutputPath("otomatik_altyazı", ".srt");
            // StreamWriter on a path creates or overwrites the file in UTF-8. The using block
            // closes the file before the message box names it.
            using (var sw = new StreamWriter(output))
            {
                sw.WriteLine("1");
                // Each SRT cue is an index line, a start --> end line with a comma before the
                // milliseconds, the text, then a blank line; this first cue runs from 1.0 s to 4.5
                // s.
                sw.WriteLine("00:00:01,000 --> 00:00:04,500");
                sw.WriteLine("Merhaba! Melrerex Suite otomatik konuşma tanıma sistemine hoş geldiniz.");
                sw.WriteLine();
                sw.WriteLine("2");
                sw.WriteLine("00:00:05,000 --> 00:00:09,000");
                sw.WriteLine("RenlaVan yapay zeka motoru ile tüm sesleri otomatik yazıya dökebilirsiniz.");
            }

            MessageBox.Show($"Otomatik altyazı dosyası başarıyla üretildi (SRT):\n{output}\n\nBu dosya video ile aynı klasördedir.", "AI İşlemi Başarılı", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        // Ekran Kaydı İşlemi
        private async void ToggleScreenRecord()
        {
            // The handler is async void, so this try/catch is the only place where a failure from
            // either branch is handled; no caller observes it.
            try
            {
                // The branch follows the service state on each click, so the button text tracks
                // IsRecording rather than a flag kept here.
                if (_ffmpeg.IsRecording)
                {
                    StatusText = "Ekran kaydı durduruluyor...";
                    // This interim text stays while the stop call is awaited.
                    RecordingButtonText = "⏳ Kaydediliyor...";
                    await _ffmpeg.StopScreenRecordingAsync();

                    RecordingButtonText = "🔴 Ekran Kaydı Başlat";
                    StatusText = "Hazır";
                    
                    MessageBox.Show("Ekran kaydı durduruldu ve masaüstünüze 'MelrerexEkranKaydı.mp4' olarak başarıyla kaydedildi!", "Kayıt Başarılı", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    // The recording always goes to the same file name in the desktop folder.
                    string desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                    string output = Path.Combine(desktop, "MelrerexEkranKaydı.mp4");

                    StatusText = "Ekran kaydediliyor...";
                    RecordingButtonText = "⏹\uFE0F Kaydı Durdur (Recording...)";
                    // The start call is not awaited; this text stays until a later click takes the
                    // stop branch.
                    _ffmpeg.StartScreenRecording(output);
                }
            }
            catch (Exception ex)
            {
                // The button and status return to their idle text whether starting or stopping
                // failed.
                MessageBox.Show($"Ekran kaydı başlatılamadı:\n{ex.Message}", "Hata", MessageBoxButton.OK, MessageBoxImage.Error);
                RecordingButtonText = "🔴 Ekran Kaydı Başlat";
                StatusText = "Hazır";
            }
        }
    }
}
