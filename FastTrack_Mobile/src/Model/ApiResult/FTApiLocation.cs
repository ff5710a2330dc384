/*
 * Describes a named circle, its centre given by latitude and longitude, as the server sends it.
 */
namespace FastTrack_Mobile.Model.ApiResult
{
    public class FTApiLocation
    {
        public long LocationId { get; set; }
        public string Name { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        /// <summary>
        /// In metres.
        /// </summary>
        public double Radius { get; set; }
    }
}
