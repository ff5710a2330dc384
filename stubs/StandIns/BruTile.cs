// Stands in for BruTile: tile-source and tile-schema shapes, and the global spherical-mercator schema.
using System;
using System.Collections.Generic;

namespace BruTile
{
    public class Attribution
    {
        public Attribution(string text = null, string url = null)
        {
            Text = text;
            Url = url;
        }

        public string Text { get; }
        public string Url { get; }
    }

    public interface ITileSchema
    {
        string Name { get; }
        /// <summary>Map units (metres) per pixel at each zoom level, coarsest first.</summary>
        IReadOnlyList<double> Resolutions { get; }
    }

    public interface ITileSource
    {
        ITileSchema Schema { get; }
        string Name { get; }
        Attribution Attribution { get; }
    }
}

namespace BruTile.Predefined
{
    /// <summary>The web-mercator tile pyramid: 256-pixel tiles, the whole world in one tile at level 0.</summary>
    public class GlobalSphericalMercator : ITileSchema
    {
        private const double EarthRadius = 6378137;
        private const int TileSize = 256;

        public GlobalSphericalMercator(int minZoomLevel = 0, int maxZoomLevel = 19)
        {
            var resolutions = new List<double>();
            double level0 = 2 * Math.PI * EarthRadius / TileSize; // 156543.03392804097 m per pixel
            for (int z = minZoomLevel; z <= maxZoomLevel; z++)
                resolutions.Add(level0 / Math.Pow(2, z));
            Resolutions = resolutions;
        }

        public string Name => "GlobalSphericalMercator";
        public IReadOnlyList<double> Resolutions { get; }
    }
}
