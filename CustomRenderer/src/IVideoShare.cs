/*
 * Shares a video to an EShareType destination, given either a URL string or a platform-native URI
 * object.
 */
namespace CustomRenderer
{
    public interface IVideoShare
    {
        void VideoShare(EShareType shareType, string videoUrl);
        void VideoShare(EShareType shareType, object nativeUri);
    }
}
