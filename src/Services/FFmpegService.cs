using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace RenlaVan.Services
{
    /// <summary>
    /// Runs every render job as an ffmpeg process (ffmpeg from PATH). Numbers go into the command
    /// line in the invariant culture, so a Turkish system still writes 1.5 rather than 1,5.
    /// </summary>
    public class FFmpegService
    {
        public static FFmpegService Instance { get; } = new FFmpegService();

        private static readonly Regex DurationPattern = new Regex(@"Duration: (\d+:\d\d:\d\d\.\d+)");
        private static readonly Regex TimePattern = new Regex(@"time=(\d+:\d\d:\d\d\.\d+)");

        private readonly Lazy<string> _encoder = new Lazy<string>(FindEncoder);
        private Process? _recorder;
        private Task? _recording;

        /// <summary>
        /// The H.264 encoder used for re-encodes: the first hardware encoder whose trial encode of
        /// one frame succeeds, else libx264. Found once; a missing ffmpeg gives libx264.
        /// </summary>
        public string HardwareAccelerationName => _encoder.Value;

        public bool IsRecording => _recording != null;

        /// <summary>
        /// Runs ffmpeg and reports progress in percent, read from the Duration: and time= lines it
        /// writes. A failed run throws with ffmpeg's last line, which says what went wrong.
        /// </summary>
        public async Task RunFfmpegCommandAsync(string arguments, Action<double>? progress = null)
        {
            using var process = Start(arguments);
            await WaitAsync(process, progress);
        }

        public Task TrimVideoAsync(string input, string output, string start, string duration, bool copyStreams)
        {
            string codecs = copyStreams ? "-c copy" : $"-c:v {HardwareAccelerationName} -c:a aac";
            return RunFfmpegCommandAsync($"-y -ss {start} -i \"{input}\" -t {duration} {codecs} \"{output}\"");
        }

        public Task RemoveAudioAsync(string input, string output)
        {
            return RunFfmpegCommandAsync($"-y -i \"{input}\" -c:v copy -an \"{output}\"");
        }

        public Task MixAudioAsync(string video, string music, string output, double videoVolume, double musicVolume)
        {
            // duration=first keeps the video's length; normalize=0 keeps the volumes as given.
            string mix = string.Create(CultureInfo.InvariantCulture,
                $"[0:a]volume={videoVolume}[v];[1:a]volume={musicVolume}[m];[v][m]amix=inputs=2:duration=first:normalize=0[a]");
            return RunFfmpegCommandAsync($"-y -i \"{video}\" -i \"{music}\" -filter_complex \"{mix}\" -map 0:v -map \"[a]\" -c:v copy -c:a aac \"{output}\"");
        }

        public Task BurnSubtitlesAsync(string input, string output, string text, string color, int size)
        {
            // The text is quoted for drawtext's option parser, then escaped for the filter graph
            // parser; expansion=none keeps % as typed.
            string quoted = "'" + text.Replace("'", @"'\''") + "'";
            string filter = $"drawtext=text={quoted}:expansion=none:fontcolor={color}:fontsize={size}:x=(w-text_w)/2:y=h-text_h-40";
            filter = Regex.Replace(filter, @"[\\'\[\],;]", @"\$0");
            return RunFfmpegCommandAsync($"-y -i \"{input}\" -vf {QuoteArgument(filter)} -c:v {HardwareAccelerationName} -c:a copy \"{output}\"");
        }

        public Task ApplyEffectsAsync(string input, string output, double speed, bool grayscale, bool blur, double contrast, double brightness, int rotateAngle)
        {
            var filters = new StringBuilder(string.Create(CultureInfo.InvariantCulture, $"setpts=PTS/{speed},eq=contrast={contrast}:brightness={brightness}"));
            if (grayscale) filters.Append(",hue=s=0");
            if (blur) filters.Append(",boxblur=5");
            filters.Append(rotateAngle switch
            {
                90 => ",transpose=clock",
                180 => ",hflip,vflip",
                270 => ",transpose=cclock",
                _ => ""
            });
            string tempo = string.Create(CultureInfo.InvariantCulture, $"atempo={speed}");
            return RunFfmpegCommandAsync($"-y -i \"{input}\" -vf \"{filters}\" -af {tempo} -c:v {HardwareAccelerationName} -c:a aac \"{output}\"");
        }

        /// <summary>
        /// Makes a video of exactly the given W:H. Fill scales up and crops the centre; otherwise
        /// the picture fits inside and the rest is padded.
        /// </summary>
        public Task ApplySocialMediaPresetAsync(string input, string output, string resolution, bool fill)
        {
            string filter = fill
                ? $"scale={resolution}:force_original_aspect_ratio=increase,crop={resolution}"
                : $"scale={resolution}:force_original_aspect_ratio=decrease:force_divisible_by=2,pad={resolution}:(ow-iw)/2:(oh-ih)/2";
            return RunFfmpegCommandAsync($"-y -i \"{input}\" -vf \"{filter},setsar=1\" -c:v {HardwareAccelerationName} -c:a aac \"{output}\"");
        }

        /// <summary>
        /// Records the desktop (gdigrab on Windows, the X display elsewhere) until stopped.
        /// </summary>
        public void StartScreenRecording(string output)
        {
            string source = OperatingSystem.IsWindows() ? "-f gdigrab -i desktop" : $"-f x11grab -i {Environment.GetEnvironmentVariable("DISPLAY")}";
            _recorder = Start($"-y -framerate 30 {source} -c:v {HardwareAccelerationName} -pix_fmt yuv420p \"{output}\"");
            _recording = WaitAsync(_recorder, null);
        }

        /// <summary>
        /// Sends q, which makes ffmpeg finish the file, and waits until it has exited.
        /// </summary>
        public async Task StopScreenRecordingAsync()
        {
            if (_recorder == null || _recording == null) return;
            try
            {
                if (!_recorder.HasExited)
                {
                    await _recorder.StandardInput.WriteAsync('q');
                    await _recorder.StandardInput.FlushAsync();
                }
                await _recording;
            }
            finally
            {
                _recorder.Dispose();
                _recorder = null;
                _recording = null;
            }
        }

        private static Process Start(string arguments)
        {
            var info = new ProcessStartInfo("ffmpeg", "-hide_banner " + arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardInput = true,
                RedirectStandardError = true,
                StandardErrorEncoding = Encoding.UTF8
            };
            return Process.Start(info)!;
        }

        private static async Task WaitAsync(Process process, Action<double>? progress)
        {
            double total = 0;
            string lastLine = "";
            string? line;
            // ffmpeg ends its progress lines with \r, which ReadLineAsync also takes as a line end.
            while ((line = await process.StandardError.ReadLineAsync()) != null)
            {
                if (!string.IsNullOrWhiteSpace(line)) lastLine = line.Trim();

                var duration = DurationPattern.Match(line);
                if (total == 0 && duration.Success)
                    total = TimeSpan.Parse(duration.Groups[1].Value, CultureInfo.InvariantCulture).TotalSeconds;

                var time = TimePattern.Match(line);
                if (progress != null && total > 0 && time.Success)
                    progress(Math.Min(100, TimeSpan.Parse(time.Groups[1].Value, CultureInfo.InvariantCulture).TotalSeconds / total * 100));
            }

            await process.WaitForExitAsync();
            if (process.ExitCode != 0) throw new InvalidOperationException(lastLine);
        }

        private static string FindEncoder()
        {
            foreach (string encoder in new[] { "h264_nvenc", "h264_qsv", "h264_amf" })
            {
                try
                {
                    using var process = Start($"-f lavfi -i color=s=256x256 -frames:v 1 -c:v {encoder} -f null -");
                    process.StandardError.ReadToEnd();
                    process.WaitForExit();
                    if (process.ExitCode == 0) return encoder;
                }
                catch (Win32Exception)
                {
                    // No ffmpeg on PATH: the render jobs will say so when they run.
                    break;
                }
            }
            return "libx264";
        }

        /// <summary>
        /// Quotes one argument by the command-line rules that both Windows and .NET's Process use:
        /// backslashes are doubled only before a quote, and a quote is escaped.
        /// </summary>
        private static string QuoteArgument(string value)
        {
            return "\"" + Regex.Replace(value, @"(\\*)(""|$)", m => m.Groups[1].Value + m.Groups[1].Value + (m.Groups[2].Value == "\"" ? "\\\"" : "")) + "\"";
        }
    }
}
