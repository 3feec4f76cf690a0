using System;
using System.IO;

namespace CustomRenderer.Droid
{
    /// <summary>
    /// Videos being converted live in a folder of the app's own storage.
    /// </summary>
    public class FileHelper : IFileHelper
    {
        public string CreateVideoDirectory()
        {
            var directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Videos");
            Directory.CreateDirectory(directory);
            return directory;
        }

        public string CreateNewVideoPath()
        {
            return Path.Combine(CreateVideoDirectory(), Guid.NewGuid().ToString("N") + ".mp4");
        }
    }
}
