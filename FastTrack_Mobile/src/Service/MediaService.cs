/*
 * Exposes the platform media service, resolved through the Xamarin.Forms DependencyService on each
 * access.
 */
using DSFormsApplicationSupport.Media;
using Xamarin.Forms;

namespace FastTrack_Mobile.Service
{
    public class MediaService
    {
        public static IDSMediaService Service => DependencyService.Get<IDSMediaService>();

        public MediaService()
        {
        }
    }
}
