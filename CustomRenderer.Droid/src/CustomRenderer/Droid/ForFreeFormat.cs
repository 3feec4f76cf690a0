/*
 * Output-format strategy for the transcoder. Video is re-encoded to H.264 (AVC) at the size,
 * bitrate and frame rate given to the constructor. Audio always gets a null format, because both
 * audio settings stay at the -1 "as is" markers.
 */
using Android.Media;
using Java.Lang;
using Net.Ypresto.Androidtranscoder.Format;

namespace CustomRenderer.Droid
{
    class ForFreeFormat : Java.Lang.Object, IMediaFormatStrategy
    {

        private static string TAG = "FreeFormatStrategy";
        public static int AUDIO_BITRATE_AS_IS = -1;
        public static int AUDIO_CHANNELS_AS_IS = -1;
        private int mVideoBitrate;
        private int mVideoFrameRate;
        private int mAudioBitrate;
        private int mAudioChannels;
        private int mWidth;
        private int mHeight;
        /// <summary>
        /// Width and height are in pixels, bitrate in bits per second, frame rate in frames per
        /// second.
        /// </summary>
        public ForFreeFormat(int width, int height, int videoBitrate, int videoFrameRate)
        {
            mVideoBitrate = videoBitrate;
            mVideoFrameRate = videoFrameRate;
            mAudioBitrate = AUDIO_BITRATE_AS_IS;
            mAudioChannels = AUDIO_CHANNELS_AS_IS;
            mWidth = width;
            mHeight = height;
        }

        public MediaFormat CreateAudioOutputFormat(MediaFormat inputFormat)
        {
            // The constructor fixes both audio values at -1 and nothing changes them, so this
            // returns null every time.
            if (mAudioBitrate == AUDIO_BITRATE_AS_IS || mAudioChannels == AUDIO_CHANNELS_AS_IS) return null;

            // If reached, it would build AAC-LC at the input's own sample rate.
            MediaFormat outputFormat = MediaFormat.CreateAudioFormat(MediaFormatMime.AudioAac, inputFormat.GetInteger(MediaFormat.KeySampleRate), mAudioChannels);
            outputFormat.SetInteger(MediaFormat.KeyAacProfile, (int)MediaCodecProfileType.Aacobjectlc);
            outputFormat.SetInteger(MediaFormat.KeyBitRate, mAudioBitrate);

            return outputFormat;
        }

        public MediaFormat CreateVideoOutputFormat(MediaFormat inputFormat)
        {
            MediaFormat format = MediaFormat.CreateVideoFormat(MediaFormatMime.VideoAvc, mWidth, mHeight);

            format.SetInteger(MediaFormat.KeyBitRate, mVideoBitrate);
            format.SetInteger(MediaFormat.KeyFrameRate, mVideoFrameRate);
            // Asks for a key frame every 3 seconds.
            format.SetInteger(MediaFormat.KeyIFrameInterval, 3);
            // Surface color format means the encoder takes its frames from an input Surface.
            format.SetInteger(MediaFormat.KeyColorFormat, (int)MediaCodecCapabilities.Formatsurface);
            return format;
        }
    }
}
