// Stands in for Mapsui 2.x: holds the map, its layers, widgets and features as the app sets them (no rendering);
// SphericalMercator is the real projection maths.
using System;
using System.Collections.Generic;
using System.Linq;
using BruTile;
using BruTile.Predefined;
using Mapsui.Geometries;
using Mapsui.Layers;
using Mapsui.Styles;
using Mapsui.Tiling;
using Mapsui.Widgets;

namespace Mapsui
{
    public interface INavigator
    {
        void NavigateTo(Point center, double resolution);
    }

    public class Map
    {
        private sealed class MapNavigator : INavigator
        {
            private readonly Map map;
            public MapNavigator(Map map) => this.map = map;

            public void NavigateTo(Point center, double resolution)
            {
                // Only stores the target as Center and Resolution. Mapsui's navigator moves a
                // rendered viewport and can animate, and none of that happens here.
                map.Center = center;
                map.Resolution = resolution;
            }
        }

        public Map() => Navigator = new MapNavigator(this);

        public Color BackColor { get; set; } = Color.White;
        public bool RotationLock { get; set; }
        public List<IWidget> Widgets { get; } = new List<IWidget>();
        public List<BaseLayer> Layers { get; } = new List<BaseLayer>();

        /// <summary>Where the map goes when it is first shown (the map renderer, here the phone host, calls it once with Navigator).</summary>
        public Action<INavigator> Home { get; set; }

        public INavigator Navigator { get; }

        /// <summary>Viewport centre and resolution, as last navigated to.</summary>
        public Point Center { get; private set; }
        public double Resolution { get; private set; }

        /// <summary>Zoom levels of the first tile layer's schema, or of the global web-mercator schema.</summary>
        public IReadOnlyList<double> Resolutions
            => Layers.OfType<TileLayer>().Select(l => l.TileSource.Schema?.Resolutions).FirstOrDefault(r => r != null)
               ?? new GlobalSphericalMercator().Resolutions;
    }
}

namespace Mapsui.Geometries
{
    public abstract class Geometry { }

    public class Point : Geometry
    {
        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }
    }

    public class LinearRing : Geometry
    {
        public List<Point> Vertices { get; } = new List<Point>();
    }

    public class Polygon : Geometry
    {
        public Polygon(LinearRing exteriorRing) => ExteriorRing = exteriorRing;
        public LinearRing ExteriorRing { get; }
    }
}

namespace Mapsui.Styles
{
    public class Color
    {
        public Color(int r, int g, int b, int a = 255)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public int R { get; }
        public int G { get; }
        public int B { get; }
        public int A { get; }

        public static Color White => new Color(255, 255, 255);
        public static Color FromArgb(int a, int r, int g, int b) => new Color(r, g, b, a);
    }

    public class Brush
    {
        public Brush(Color color) => Color = color;
        public Color Color { get; set; }
    }

    public interface IStyle { }

    public class VectorStyle : IStyle
    {
        public Brush Fill { get; set; }
    }
}

namespace Mapsui.Providers
{
    public class Feature
    {
        public Geometry Geometry { get; set; }
        public List<IStyle> Styles { get; } = new List<IStyle>();
    }

    public class Features : List<Feature> { }

    public class MemoryProvider
    {
        /// <summary>Keeps a copy of the features as they are now.</summary>
        public MemoryProvider(IEnumerable<Feature> features) => Features = features.ToList();
        public IReadOnlyList<Feature> Features { get; }
    }
}

namespace Mapsui.Layers
{
    public abstract class BaseLayer
    {
        public string Name { get; set; }
        public double Opacity { get; set; } = 1;
    }

    public class MemoryLayer : BaseLayer
    {
        public MemoryLayer(string name) => Name = name;
        public Providers.MemoryProvider DataSource { get; set; }
    }
}

namespace Mapsui.Tiling
{
    public class TileLayer : BaseLayer
    {
        public TileLayer(ITileSource tileSource)
        {
            TileSource = tileSource;
            Name = tileSource.Name;
        }

        public ITileSource TileSource { get; }
    }
}

namespace Mapsui.Projection
{
    /// <summary>Spherical (web) mercator: degrees to metres on a sphere of the WGS84 equatorial radius.</summary>
    public static class SphericalMercator
    {
        private const double Radius = 6378137;
        private const double MaxLatitude = 85.05112878; // where the projected map becomes square

        public static Point FromLonLat(double lon, double lat)
        {
            lat = Math.Max(-MaxLatitude, Math.Min(MaxLatitude, lat));
            double x = Radius * lon * Math.PI / 180;
            double y = Radius * Math.Log(Math.Tan(Math.PI / 4 + lat * Math.PI / 360));
            return new Point(x, y);
        }

        public static Point ToLonLat(double x, double y)
        {
            double lon = x / Radius * 180 / Math.PI;
            double lat = (2 * Math.Atan(Math.Exp(y / Radius)) - Math.PI / 2) * 180 / Math.PI;
            return new Point(lon, lat);
        }
    }
}

namespace Mapsui.UI
{
    public class MapInfo
    {
        /// <summary>The tapped position in map (spherical-mercator) coordinates.</summary>
        public Point WorldPosition { get; set; }
    }

    public class MapInfoEventArgs : EventArgs
    {
        public MapInfo MapInfo { get; set; }
    }
}

namespace Mapsui.Widgets
{
    public interface IWidget { }

    public enum Alignment { Center }
    public enum HorizontalAlignment { Left }
    public enum VerticalAlignment { Bottom }
}

namespace Mapsui.Widgets.ScaleBar
{
    public class ScaleBarWidget : IWidget
    {
        public ScaleBarWidget(Map map) => Map = map;

        public Map Map { get; }
        public Alignment TextAlignment { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
    }
}
