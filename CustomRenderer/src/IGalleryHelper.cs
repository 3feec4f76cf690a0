/*
 * Gallery access: gallery data returned synchronously, and thumbnails and media streams returned
 * as tasks, so callers can await each thumbnail separately.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CustomRenderer
{
    public interface IGalleryHelper
    {
        InitGalleryDataResponse GetGalleryData();
        List<Task<ThumbnailBase64>> GetThumbnails(List<MediaData> list);
        Task<GetMediaStreamResponse> GetMediaStream(MediaData data);
    }
}
