// Stands in for DSFormsApplicationSupport.Media: camera, gallery and video capture. The console implementation
// prints "MEDIA kind" and reads the path of a file; the phone host registers it in DependencyService.
using System.IO;
using System.Threading.Tasks;
using StandIns;

namespace DSFormsApplicationSupport.Media
{
    public interface IDSMediaService
    {
        /// <summary>Path of the photo taken, or null when cancelled.</summary>
        Task<string> TakePhotoAsync();
        /// <summary>Path of the picture picked from the gallery, or null when cancelled.</summary>
        Task<string> PickPhotoAsync();
        /// <summary>Path of the video recorded, or null when cancelled.</summary>
        Task<string> TakeVideoAsync();
    }

    public class ConsoleMediaService : IDSMediaService
    {
        public Task<string> TakePhotoAsync() => Task.FromResult(Capture("photo"));
        public Task<string> PickPhotoAsync() => Task.FromResult(Capture("gallery"));
        public Task<string> TakeVideoAsync() => Task.FromResult(Capture("video"));

        private static string Capture(string kind)
        {
            var path = StandInConsole.Ask($"MEDIA {kind}")?.Trim();
            return string.IsNullOrEmpty(path) || !File.Exists(path) ? null : Path.GetFullPath(path);
        }
    }
}
