/*
 * Builds one 3-second test clip per test, runs each FFmpegService job on it, and checks the files
 * it writes with ffprobe or with a frame hash. xUnit creates a new instance for each test, so each
 * test gets its own temporary folder, which Dispose deletes. All tests share the FFmpegService
 * singleton, including its recording state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using RenlaVan.Services;
using Xunit;

namespace RenlaVan.Tests
{
    /// <summary>
    /// Runs each render job on a 3-second clip with sound made from ffmpeg's lavfi sources, and
    /// checks the output with ffprobe.
    /// </summary>
    public class FFmpegServiceTests : IDisposable
    {
        private readonly FFmpegService _ffmpeg = FFmpegService.Instance;
        private readonly string _dir = Directory.CreateTempSubdirectory("renlavan").FullName;
        private readonly string _clip;

        public FFmpegServiceTests()
        {
            _clip = Output("clip.mp4");
            // -g 5 puts a keyframe every 5 frames (0.2 s at 25 fps), so a stream-copy trim can
            // start close to the requested second.
            Run("ffmpeg", $"-y -f lavfi -i testsrc=size=320x240:rate=25:duration=3 -f lavfi -i sine=frequency=440:duration=3 -c:v libx264 -g 5 -pix_fmt yuv420p -c:a aac -shortest \"{_clip}\"");
        }

        public void Dispose() => Directory.Delete(_dir, true);

        [Fact]
        public async Task Trim_CutsTheGivenLength()
        {
            string output = Output("clip_kırpılmış.mp4");
            await _ffmpeg.TrimVideoAsync(_clip, output, "00:00:01", "00:00:01", true);
            // Copying streams cuts at a keyframe, so the length is only near 1 s; hence the range
            // 0.8 to 1.3.
            Assert.InRange(Duration(output), 0.8, 1.3);
        }

        [Fact]
        public async Task RemoveAudio_KeepsOnlyTheVideo()
        {
            string output = Output("clip_sessiz.mp4");
            await _ffmpeg.RemoveAudioAsync(_clip, output);
            Assert.Equal("video", Probe(output, "stream=codec_type"));
        }

        [Fact]
        public async Task MixAudio_KeepsTheVideoLength()
        {
            string music = Output("music.wav");
            // The music is 6 s, twice the clip, so the length check below shows that
            // duration=first keeps the video's 3 s.
            Run("ffmpeg", $"-y -f lavfi -i sine=frequency=880:duration=6 \"{music}\"");
            string output = Output("clip_müzikli.mp4");
            await _ffmpeg.MixAudioAsync(_clip, music, output, 1.0, 0.5);
            // With csv=p=0, ffprobe prints one line per stream, in stream order.
            Assert.Equal("video\naudio", Probe(output, "stream=codec_type"));
            Assert.InRange(Duration(output), 2.8, 3.3);
        }

        [Fact]
        public async Task RunCommand_ReportsProgressAndWritesTheFile()
        {
            // The extract-audio job's own command line.
            string output = Output("clip_ses_izole.mp3");
            var reported = new List<double>();
            await _ffmpeg.RunFfmpegCommandAsync($"-y -i \"{_clip}\" -q:a 0 -map a \"{output}\"", reported.Add);
            // WaitAsync clamps each value with Math.Min, so no reported value goes above 100.
            Assert.Contains(reported, p => p > 50);
            Assert.All(reported, p => Assert.InRange(p, 0, 100));
            Assert.Equal("audio", Probe(output, "stream=codec_type"));
        }

        [Fact]
        public async Task RunCommand_MissingInput_ThrowsFfmpegsMessage()
        {
            var error = await Assert.ThrowsAsync<InvalidOperationException>(
                () => _ffmpeg.RunFfmpegCommandAsync($"-y -i \"{Output("yok.mp4")}\" \"{Output("x.mp4")}\""));
            // WaitAsync throws with ffmpeg's last non-blank stderr line, which here names the
            // missing input.
            Assert.Contains("No such file or directory", error.Message);
        }

        [Fact]
        public async Task BurnSubtitles_DrawsTheTextAsTyped()
        {
            // The text holds a quote, double quotes, %, a backslash, brackets, a comma and a
            // semicolon, which covers every character the drawtext escaping handles.
            string text = "Melrerex'in \"yeni\" sürümü: %100 \\ [a,b];";
            string output = Output("clip_altyazılı.mp4");
            await _ffmpeg.BurnSubtitlesAsync(_clip, output, text, "yellow", 24);

            // The same text drawn from a file, where no escaping is involved, gives the same frames.
            string textFile = Output("text.txt");
            File.WriteAllText(textFile, text);
            string reference = Output("reference.mp4");
            Run("ffmpeg", $"-y -i \"{_clip}\" -vf \"drawtext=textfile={textFile}:expansion=none:fontcolor=yellow:fontsize=24:x=(w-text_w)/2:y=h-text_h-40\" -c:v libx264 -c:a copy \"{reference}\"");
            // The md5 covers the decoded video frames only, so the two files match when the same
            // text was drawn at the same place.
            Assert.Equal(VideoHash(reference), VideoHash(output));
            // A hash that differs from the source clip shows that text was drawn at all.
            Assert.NotEqual(VideoHash(_clip), VideoHash(output));
        }

        [Fact]
        public async Task ApplyEffects_ChangesSpeedAndRotation()
        {
            string output = Output("clip_efektli.mp4");
            await _ffmpeg.ApplyEffectsAsync(_clip, output, 2.0, true, true, 1.2, 0.1, 90);
            // Rotating 90 degrees swaps 320x240 to 240x320; at speed 2.0 the 3 s clip lasts about
            // 1.5 s.
            Assert.Equal("240,320", Probe(output, "stream=width,height", "v"));
            Assert.InRange(Duration(output), 1.3, 1.8);
        }

        [Theory]
        [InlineData("1080:1920", true)]
        [InlineData("1920:1080", false)]
        public async Task SocialMediaPreset_MakesTheExactSize(string resolution, bool fill)
        {
            string output = Output("clip_preset.mp4");
            await _ffmpeg.ApplySocialMediaPresetAsync(_clip, output, resolution, fill);
            // ffprobe joins width and height with a comma, so 1080:1920 is expected as 1080,1920.
            Assert.Equal(resolution.Replace(':', ','), Probe(output, "stream=width,height", "v"));
        }

        [Fact]
        public async Task ScreenRecording_StartsAndStops()
        {
            string output = Output("MelrerexEkranKaydı.mp4");
            _ffmpeg.StartScreenRecording(output);
            Assert.True(_ffmpeg.IsRecording);
            // The range below is wide because capture start-up time and the desktop source vary
            // between machines.
            await Task.Delay(2000);
            await _ffmpeg.StopScreenRecordingAsync();
            Assert.False(_ffmpeg.IsRecording);
            Assert.InRange(Duration(output), 0.5, 10);
        }

        private string Output(string name) => Path.Combine(_dir, name);

        /// <summary>
        /// ffprobe always writes a decimal point, so parsing in the invariant culture gives the
        /// same result on any system culture.
        /// </summary>
        private static double Duration(string file) => double.Parse(Probe(file, "format=duration"), CultureInfo.InvariantCulture);

        private static string Probe(string file, string entries, string streams = "")
        {
            string select = streams == "" ? "" : $"-select_streams {streams}";
            // Windows ends lines with \r\n; removing \r leaves the "video\naudio" form that the
            // asserts expect.
            return Run("ffprobe", $"-v error {select} -show_entries {entries} -of csv=p=0 \"{file}\"").Trim().Replace("\r", "");
        }

        private static string VideoHash(string file) => Run("ffmpeg", $"-v error -i \"{file}\" -map 0:v -f md5 -");

        private static string Run(string program, string arguments)
        {
            var info = new ProcessStartInfo(program, arguments) { RedirectStandardOutput = true, RedirectStandardError = true };
            using var process = Process.Start(info)!;
            // Stderr is read in the background while stdout is read here, so neither pipe can fill
            // up and block the process.
            var error = process.StandardError.ReadToEndAsync();
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            // A failing tool fails the test and shows its stderr as the message.
            Assert.True(process.ExitCode == 0, error.Result);
            return output;
        }
    }
}
