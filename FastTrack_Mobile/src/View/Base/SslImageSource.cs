/*
 * An image source that holds a file URI; the factory stores the given URI without checking its
 * scheme.
 */
using System;
using Xamarin.Forms;

namespace FastTrack_Mobile.View.Base
{
    public class SslImageSource : ImageSource
    {
        public Uri FileUri { get; set; }

        public static SslImageSource FromHttpsUri(Uri uri)
        {
            return new SslImageSource { FileUri = uri };
        }
    }
}
