/*
 * Contract for creating a video directory and a new video file path.
 */
namespace CustomRenderer
{
    public interface IFileHelper
    {
        string CreateVideoDirectory();
        string CreateNewVideoPath();
    }
}
