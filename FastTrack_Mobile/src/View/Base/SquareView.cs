/*
 * Keeps the view square by requesting a height equal to its allocated width.
 */
using Xamarin.Forms;

namespace FastTrack_Mobile.View.Base
{
    public class SquareView : ContentView
    {
        public SquareView()
        {

        }
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // The height argument is ignored; after the base call, Width holds the newly allocated
            // width.
            this.HeightRequest = Width;
        }

    }
}
