using System.Net.Http;
using BruTile;

namespace FastTrack_Mobile.View.Base
{
    /// <summary>
    /// A tile server whose tiles are loaded with the given HttpClient, so that its headers (the
    /// User-Agent the tile server requires) go with every request. The url template takes {s} for
    /// one of the server nodes and {x}, {y}, {z} for the tile.
    /// </summary>
    public class MyHttpClientTileSource : ITileSource
    {
        public MyHttpClientTileSource(HttpClient httpClient, ITileSchema tileSchema, string urlFormatter, string[] serverNodes, string name = null, Attribution attribution = null)
        {
            HttpClient = httpClient;
            Schema = tileSchema;
            UrlFormatter = urlFormatter;
            ServerNodes = serverNodes;
            Name = name;
            Attribution = attribution;
        }

        public HttpClient HttpClient { get; }
        public string UrlFormatter { get; }
        public string[] ServerNodes { get; }

        public ITileSchema Schema { get; }
        public string Name { get; }
        public Attribution Attribution { get; }
    }
}
