/*
 * Lets shared code pick a video and compress it, reporting progress as a double through a
 * callback.
 */
using System;
using System.Threading.Tasks;

namespace CustomRenderer
{
    public interface IMobileFeature
    {
        Task<string> SelectVideo();
        Task<bool> CompressVideo(string inputPath, string outputPath, Action<double> progressHandler);
    }
}
