/*
 * Destinations for IVideoShare.VideoShare, with explicit values 0 to 3.
 */
namespace CustomRenderer
{
    public enum EShareType
    {
        FacebookReels = 0,
        FacebookStory = 1,
        InstagramStory = 2,
        YoutubeVideo = 3,
    }
}
