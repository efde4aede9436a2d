// Stand-in for ESRI.ArcGIS.Client.Map (ArcGIS client API): a map control that keeps the extent,
// converts screen points to map points and initializes its layers on Loaded. It draws no layers.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ESRI.ArcGIS.Client.Geometry;

namespace ESRI.ArcGIS.Client
{
    public class ProgressEventArgs : EventArgs
    {
        public int Progress { get; set; }
    }

    public class Map : Control
    {
        public Map()
        {
            Loaded += Map_Loaded;
        }

        public LayerCollection Layers { get; } = new LayerCollection();
        public SpatialReference SpatialReference { get; set; }
        public Envelope Extent { get; set; }

        // map units per pixel
        public double Resolution { get { return Extent.Width / ActualWidth; } }

        public double Scale { get { return Resolution * 96 * InchesPerUnit(); } }

        public event EventHandler ExtentChanged;
        public event EventHandler<ProgressEventArgs> Progress;

        // shows the extent of the geometry, widened to the control's aspect
        public void ZoomTo(Geometry.Geometry g)
        {
            Envelope env = g.Extent;
            if (ActualWidth > 0 && ActualHeight > 0 && env.Height > 0)
            {
                double dAspect = ActualWidth / ActualHeight;
                MapPoint c = env.GetCenter();
                double dHalfW = Math.Max(env.Width, env.Height * dAspect) / 2.0;
                double dHalfH = dHalfW / dAspect;
                env = new Envelope(c.X - dHalfW, c.Y - dHalfH, c.X + dHalfW, c.Y + dHalfH);
            }
            SetExtent(env);
        }

        // keeps the size of the extent, centred on the geometry
        public void PanTo(Geometry.Geometry g)
        {
            MapPoint c = g.Extent.GetCenter();
            double dHalfW = Extent.Width / 2.0, dHalfH = Extent.Height / 2.0;
            SetExtent(new Envelope(c.X - dHalfW, c.Y - dHalfH, c.X + dHalfW, c.Y + dHalfH));
        }

        public MapPoint ScreenToMap(Point pt)
        {
            double dX = Extent.XMin + pt.X * Extent.Width / ActualWidth;
            double dY = Extent.YMax - pt.Y * Extent.Height / ActualHeight;
            return new MapPoint(dX, dY) { SpatialReference = SpatialReference };
        }

        // a background, so that the map takes the mouse input the Draw stand-in needs
        protected override void OnRender(DrawingContext dc)
        {
            dc.DrawRectangle(Background ?? Brushes.Transparent, null, new Rect(RenderSize));
        }

        private void SetExtent(Envelope env)
        {
            env.SpatialReference = SpatialReference;
            Extent = env;
            if (ExtentChanged != null)
                ExtentChanged(this, EventArgs.Empty);
            if (Progress != null)
                Progress(this, new ProgressEventArgs { Progress = 100 });
        }

        private double InchesPerUnit()
        {
            if (SpatialReference != null && (SpatialReference.WKID == 4326 || SpatialReference.WKID == 4269))
                return 4382657;     // one degree at the equator
            ArcGISDynamicMapServiceLayer dyn = Layers.FirstOrDefault() as ArcGISDynamicMapServiceLayer;
            ArcGISTiledMapServiceLayer tiled = Layers.FirstOrDefault() as ArcGISTiledMapServiceLayer;
            string sUnits = dyn != null ? dyn.Units : tiled != null ? tiled.Units : null;
            return sUnits == "esriFeet" ? 12 : 39.37;
        }

        private void Map_Loaded(object sender, RoutedEventArgs e)
        {
            foreach (Layer lyr in Layers.ToList())
            {
                if (!lyr.IsInitialized)
                    lyr.Initialize();
            }
        }
    }
}
