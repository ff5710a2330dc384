/*
 * Plain data for one filled map circle, read by MapsUIView: center in degrees, radius and fill
 * color.
 */
using Mapsui.Styles;

namespace FastTrack_Mobile.View.Base
{
    public class MapCircle
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Radius { get; set; }
        public Color Color { get; set; }
    }
}
