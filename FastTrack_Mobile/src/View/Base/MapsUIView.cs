/*
 * Wraps a Mapsui map in a Xamarin.Forms view. The constructor sets up a white, rotation-locked map
 * with a bottom-left scale bar and an OpenStreetMap tile layer fetched through an HttpClient.
 * Bound MapCircle items become a semi-transparent vector layer that is rebuilt whenever Circles
 * changes. OnMapClicked and NavigateTo pass clicks and navigation requests on to the MapClicked
 * event, ClickCommand and NavigateToAction.
 */
using Mapsui;
using Mapsui.Geometries;
using Mapsui.Layers;
using Mapsui.Projection;
using Mapsui.Providers;
using Mapsui.Styles;
using Mapsui.Tiling;
using Mapsui.Widgets;
using Mapsui.Widgets.ScaleBar;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Windows.Input;
using Xamarin.Forms;
using Point = Mapsui.Geometries.Point;
using Brush = Mapsui.Styles.Brush;

namespace FastTrack_Mobile.View.Base
{
    public class MapsUIView : Xamarin.Forms.View
    {
        public Map NativeMap { get; }
        private MemoryLayer AnnotationsLayer { get; set; }
        /// <summary>
        /// A single collection reused on every refresh: it is cleared and refilled, and each new
        /// MemoryProvider is given it.
        /// </summary>
        private Features Annotations { get; set; } = new Features();

        protected internal MapsUIView()
        {
            NativeMap = new Map();
            NativeMap.BackColor = Mapsui.Styles.Color.White;
            NativeMap.RotationLock = true;
            NativeMap.Widgets.Add(new ScaleBarWidget(NativeMap) { TextAlignment = Alignment.Center, HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Bottom });

            var httpClient = new HttpClient();
            httpClient.DefaultRequestHeaders.Add("User-Agent", "FastTrack_Mobile Client"); // Required for OSM
            var attribution = new BruTile.Attribution("© OpenStreetMap contributors", "https://www.openstreetmap.org/copyright");
            // The a, b and c subdomains are substituted for {s}; the Spherical Mercator scheme
            // matches the SphericalMercator.FromLonLat projection used in CirclePolygon.
            var source = new MyHttpClientTileSource(httpClient,
                new BruTile.Predefined.GlobalSphericalMercator(),
                "https://{s}.tile.openstreetmap.org/{z}/{x}/{y}.png",
                new[] { "a", "b", "c" },
                name: "OpenStreetMap",
                attribution: attribution);
            var tileLayer = new TileLayer(source) { Name = "OpenStreetMap" };
            // Added first, so it lies under the annotations layer that RefreshAnnotations appends
            // later.
            NativeMap.Layers.Add(tileLayer);
        }

        public event EventHandler<Mapsui.UI.MapInfoEventArgs> MapClicked;
        /// <summary>
        /// The event is raised before the command runs, and the command receives only the MapInfo,
        /// not the whole event args.
        /// </summary>
        public void OnMapClicked(Mapsui.UI.MapInfoEventArgs args)
        {
            MapClicked?.Invoke(this, args);
            if (ClickCommand != null && ClickCommand.CanExecute(args.MapInfo))
                ClickCommand.Execute(args.MapInfo);
        }

        public static readonly BindableProperty ClickCommandProperty = BindableProperty.Create(
            "ClickCommand",
            typeof(ICommand),
            typeof(MapsUIView),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: ClickCommandPropertyChanged);
        public ICommand ClickCommand
        {
            get { return (ICommand)GetValue(ClickCommandProperty); }
            set { SetValue(ClickCommandProperty, value); }
        }
        public static void ClickCommandPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
        }


        public static readonly BindableProperty CirclesProperty = BindableProperty.Create(
            "Circles",
            typeof(IEnumerable),
            typeof(MapsUIView),
            defaultValue: null,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: CirclesPropertyChanged);
        public IEnumerable Circles
        {
            get { return (IEnumerable<MapCircle>)GetValue(CirclesProperty); }
            // A value set through this setter that is not a sequence of MapCircle is stored as
            // null, which leaves the map with no circles.
            set { SetValue(CirclesProperty, value as IEnumerable<MapCircle>); }
        }
        public static void CirclesPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as MapsUIView)?.RefreshAnnotations();
        }

        private void RefreshAnnotations()
        {
            // The old layer is removed and a new one appended, which keeps the annotations drawn
            // above the tiles.
            if (AnnotationsLayer != null)
            {
                NativeMap.Layers.Remove(AnnotationsLayer);
                AnnotationsLayer = null;
            }
            
            // This runs even when Circles is null, so setting Circles to null leaves an empty
            // annotations layer on the map.
            Annotations.Clear();
            if (Circles != null)
            {
                foreach (MapCircle circle in Circles)
                {
                    Feature annotation = new Feature();
                    annotation.Geometry = CirclePolygon(circle.Latitude, circle.Longitude, circle.Radius);
                    annotation.Styles.Add(new VectorStyle() { Fill = new Brush(circle.Color) });
                    Annotations.Add(annotation);
                }
            }

            AnnotationsLayer = new MemoryLayer("Annotations");
            AnnotationsLayer.DataSource = new MemoryProvider(Annotations);
            // Half opacity lets the tiles show through the filled circles.
            AnnotationsLayer.Opacity = 0.5;
            NativeMap.Layers.Add(AnnotationsLayer);
        }

        private static Polygon CirclePolygon(double lat, double lon, double radius, double increment = 1)
        { 
            Point coord = SphericalMercator.FromLonLat(lon, lat);
            // Mercator stretches lengths by 1 / cos(latitude), so the radius is scaled to match
            // projected coordinates, e.g. 100 at latitude 60 becomes 200.
            radius /= Math.Cos(lat / 180 * Math.PI);
            LinearRing polyCoords = new LinearRing();
            // With the default step of 1 this adds 361 vertices; the last one, at 360 degrees,
            // repeats the first and closes the ring, and sin for X with cos for Y starts the
            // outline due north.
            for (double angle = 0; angle<=360; angle+=increment)
            {
                var rad = angle / 180 * Math.PI;
                polyCoords.Vertices.Add(new Point(radius*Math.Sin(rad) + coord.X, radius*Math.Cos(rad) + coord.Y));
            }
            return new Polygon(polyCoords);
        }

        /// <summary>
        /// NavigateTo does nothing until this action is assigned.
        /// </summary>
        public Action<Point, double> NavigateToAction { get; set; }        
        public void NavigateTo(Point point, double resolution)
        {
            NavigateToAction?.Invoke(point, resolution);
        }
    }
}
