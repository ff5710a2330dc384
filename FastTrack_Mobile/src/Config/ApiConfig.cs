namespace FastTrack_Mobile.Config
{
    /// <summary>
    /// Where the FastTrack server is; the platform sets it before the app starts.
    /// </summary>
    public static class ApiConfig
    {
        public static string BaseUrl { get; set; }
    }
}
