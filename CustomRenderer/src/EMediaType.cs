/*
 * Two media kinds with explicit values: image is 0 and video is 1.
 */
namespace CustomRenderer
{
    public enum EMediaType
    {
        Image = 0,
        Video = 1,
    }
}
