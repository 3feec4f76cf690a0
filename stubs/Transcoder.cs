// Stand-in for the video transcoder library (OtaliaStudios.TranscoderLib): hands the work on to
// Debian's ffmpeg, which writes H.264 MP4; the audio track strategy decides whether audio stays.
using System;
using System.Globalization;
using System.Threading.Tasks;
using OtaliaStudios.TranscoderLib.Engine;
using OtaliaStudios.TranscoderLib.Strategy;
using OtaliaStudios.TranscoderLib.Validator;
using Stubs;

namespace OtaliaStudios.TranscoderLib.Engine
{
    public enum TrackStatus
    {
        Absent,
        Removing,
        PassThrough,
        Compressing,
    }
}

namespace OtaliaStudios.TranscoderLib.Strategy
{
    public interface ITrackStrategy
    {
    }

    public class RemoveTrackStrategy : Java.Lang.Object, ITrackStrategy
    {
    }
}

namespace OtaliaStudios.TranscoderLib.Validator
{
    public interface IValidator
    {
        bool Validate(TrackStatus videoStatus, TrackStatus audioStatus);
    }
}

namespace OtaliaStudios.TranscoderLib
{
    public interface ITranscoderListener
    {
        void OnTranscodeProgress(double progress);
        void OnTranscodeCompleted(int successCode);
        void OnTranscodeCanceled();
        void OnTranscodeFailed(Java.Lang.Throwable exception);
    }

    public class Transcoder
    {
        public const int SuccessTranscoded = 0;
        public const int SuccessNotNeeded = 1;

        readonly string output;
        string input;
        ITrackStrategy audioStrategy;
        IValidator validator;
        ITranscoderListener listener;

        Transcoder(string output) { this.output = output; }

        public static Transcoder Into(string outputPath) => new Transcoder(outputPath);
        public Transcoder SetAudioTrackStrategy(ITrackStrategy strategy) { audioStrategy = strategy; return this; }
        public Transcoder SetValidator(IValidator value) { validator = value; return this; }
        public Transcoder AddDataSource(string path) { input = path; return this; }
        public Transcoder SetListener(ITranscoderListener value) { listener = value; return this; }

        public Task Transcode() => Task.Run(() =>
        {
            bool removeAudio = audioStrategy is RemoveTrackStrategy;
            var audio = Ffmpeg.Run("ffprobe", $"-v error -select_streams a -show_entries stream=index -of csv=p=0 \"{input}\"").output.Length > 0;
            var audioStatus = !audio ? TrackStatus.Absent : removeAudio ? TrackStatus.Removing : TrackStatus.Compressing;
            if (validator != null && !validator.Validate(TrackStatus.Compressing, audioStatus))
            {
                listener.OnTranscodeCompleted(SuccessNotNeeded);
                return;
            }
            double duration = Ffmpeg.Duration(input);
            var audioArgs = removeAudio ? "-an" : "-c:a aac";
            var (exit, _) = Ffmpeg.Run("ffmpeg", $"-y -v error -nostats -i \"{input}\" -c:v libx264 -pix_fmt yuv420p {audioArgs} -f mp4 -progress pipe:1 \"{output}\"", line =>
            {
                if (line.StartsWith("out_time_us=") && duration > 0 && long.TryParse(line.Substring(12), NumberStyles.Integer, CultureInfo.InvariantCulture, out var us))
                    listener.OnTranscodeProgress(Math.Min(1.0, us / 1e6 / duration));
            });
            if (exit == 0)
                listener.OnTranscodeCompleted(SuccessTranscoded);
            else
                listener.OnTranscodeFailed(new Java.Lang.Throwable("ffmpeg could not transcode " + input));
        });
    }
}
