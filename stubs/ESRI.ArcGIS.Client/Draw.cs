// Stand-in for ESRI.ArcGIS.Client.Draw (ArcGIS client API): while enabled it turns mouse input on
// the map into map geometry (a point, a rectangle, a polyline, a polygon or a freehand line).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using ESRI.ArcGIS.Client.Geometry;
using ESRI.ArcGIS.Client.Symbols;

namespace ESRI.ArcGIS.Client
{
    /// <summary>
    /// ESRI's DrawMode also has further modes such as Arrow, Triangle, Circle, Ellipse and
    /// LineSegment; this stub offers only these six.
    /// </summary>
    public enum DrawMode { None, Point, Polyline, Polygon, Rectangle, Freehand }

    public class DrawEventArgs : EventArgs
    {
        public Geometry.Geometry Geometry { get; set; }
    }

    public class VertexAddedEventArgs : EventArgs
    {
        public MapPoint Vertex { get; set; }
    }

    public class Draw
    {
        private Map _map;
        private bool _bEnabled;
        private DrawMode _mode;
        private List<MapPoint> _pts = new List<MapPoint>();

        public Draw(Map map)
        {
            _map = map;
            _map.MouseLeftButtonDown += Map_MouseLeftButtonDown;
            _map.MouseMove += Map_MouseMove;
            _map.MouseLeftButtonUp += Map_MouseLeftButtonUp;
        }

        /// <summary>
        /// The stub stores LineSymbol but never draws with it. ESRI's Draw shows the shape in
        /// progress on the map using its symbols.
        /// </summary>
        public SimpleLineSymbol LineSymbol { get; set; }

        public DrawMode DrawMode
        {
            get { return _mode; }
            set
            {
                _mode = value;
                _pts.Clear();       // a drawing in progress is dropped
            }
        }

        public bool IsEnabled
        {
            get { return _bEnabled; }
            set
            {
                _bEnabled = value;
                _pts.Clear();       // a drawing in progress is dropped
            }
        }

        public event EventHandler DrawBegin;
        public event EventHandler<VertexAddedEventArgs> VertexAdded;
        public event EventHandler<DrawEventArgs> DrawComplete;

        private void Map_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!_bEnabled || DrawMode == DrawMode.None)
                return;
            MapPoint pt = _map.ScreenToMap(e.GetPosition(_map));
            switch (DrawMode)
            {
                case DrawMode.Point:
                    Begin();
                    Complete(pt);
                    break;

                case DrawMode.Polyline:
                case DrawMode.Polygon:
                    // a double-click ends the shape
                    if (e.ClickCount > 1 && _pts.Count > 1)
                    {
                        PointCollection pc = new PointCollection(_pts);
                        if (DrawMode == DrawMode.Polyline)
                            Complete(new Polyline { Paths = { pc } });
                        else
                        {
                            pc.Add(new MapPoint(_pts[0].X, _pts[0].Y));
                            Complete(new Polygon { Rings = { pc } });
                        }
                        break;
                    }
                    if (_pts.Count == 0)
                        Begin();
                    _pts.Add(pt);
                    if (VertexAdded != null)
                        VertexAdded(this, new VertexAddedEventArgs { Vertex = pt });
                    break;

                default:
                    // rectangle and freehand: press, drag, release
                    Begin();
                    _pts.Add(pt);
                    _map.CaptureMouse();
                    break;
            }
        }

        private void Map_MouseMove(object sender, MouseEventArgs e)
        {
            if (_bEnabled && DrawMode == DrawMode.Freehand && _pts.Count > 0 && _map.IsMouseCaptured)
                _pts.Add(_map.ScreenToMap(e.GetPosition(_map)));
        }

        private void Map_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!_bEnabled || _pts.Count == 0 || (DrawMode != DrawMode.Rectangle && DrawMode != DrawMode.Freehand))
                return;
            _map.ReleaseMouseCapture();
            _pts.Add(_map.ScreenToMap(e.GetPosition(_map)));
            if (DrawMode == DrawMode.Rectangle)
                Complete(new Envelope(_pts.Min(p => p.X), _pts.Min(p => p.Y), _pts.Max(p => p.X), _pts.Max(p => p.Y)));
            else
                Complete(new Polyline { Paths = { new PointCollection(_pts) } });
        }

        private void Begin()
        {
            _pts.Clear();
            if (DrawBegin != null)
                DrawBegin(this, EventArgs.Empty);
        }

        private void Complete(Geometry.Geometry g)
        {
            g.SpatialReference = _map.SpatialReference;
            _pts = new List<MapPoint>();
            if (DrawComplete != null)
                DrawComplete(this, new DrawEventArgs { Geometry = g });
        }
    }
}
