/*
 * Recomputes the image's requested height from a reported source size and asks the enclosing list
 * cell to reload when that height changes. Callers invoke ImageSizeChangedAction with the size.
 * The default handler works from half of each dimension.
 */
using System;
using Xamarin.Forms;

namespace FastTrack_Mobile.View.Base
{
    public class DynamicImage : Image
    {
        public Action<Size> ImageSizeChangedAction { get; set; }

        public DynamicImage()
        {
            ImageSizeChangedAction = (size) =>
            {
                RefreshHeightRequest(size);
            };
        }

        private void RefreshHeightRequest(Size size)
        {
            int currentHeight = (int)HeightRequest;
            int newHeight = (int)(size.Height / 2);
            int halfWidth = (int)(size.Width / 2);
            double ratioHeightWidth = (double)newHeight / halfWidth;

            // When half the source width exceeds the laid-out width, the height is scaled to keep
            // the aspect ratio: 400x300 gives 150 over 200, ratio 0.75, so Width 100 yields 75.
            if (halfWidth > Width)
            {
                newHeight = (int)(Width * ratioHeightWidth);
            }

            // An unchanged height skips the reload.
            if (currentHeight != newHeight)
            {
                HeightRequest = newHeight;
                for (Element parent = Parent; parent != null; parent = parent.Parent)
                {
                    if (parent is DynamicViewCell dynamicViewCell)
                    {
                        dynamicViewCell.TriggerReload();
                        break;
                    }
                }
            }
        }
    }
}
