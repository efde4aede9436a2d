// Stand-in for ESRI.ArcGIS.Client.Geometry (ArcGIS client API): plain geometry classes
// holding their coordinates, with the extent, centre and planar measures computed from them.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ESRI.ArcGIS.Client.Geometry
{
    public abstract class Geometry
    {
        public SpatialReference SpatialReference { get; set; }

        // null when the geometry has no points
        public Envelope Extent
        {
            get
            {
                List<MapPoint> pts = AllPoints().ToList();
                if (pts.Count == 0)
                    return null;
                return new Envelope(pts.Min(p => p.X), pts.Min(p => p.Y), pts.Max(p => p.X), pts.Max(p => p.Y)) { SpatialReference = SpatialReference };
            }
        }

        public abstract Geometry Clone();

        internal abstract IEnumerable<MapPoint> AllPoints();

        internal static ObservableCollection<PointCollection> ClonePaths(IEnumerable<PointCollection> paths)
        {
            return new ObservableCollection<PointCollection>(paths.Select(pc => new PointCollection(pc.Select(p => new MapPoint(p.X, p.Y)))));
        }
    }

    public class MapPoint : Geometry
    {
        public double X { get; set; }
        public double Y { get; set; }

        public MapPoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        public override Geometry Clone()
        {
            return new MapPoint(X, Y) { SpatialReference = SpatialReference };
        }

        internal override IEnumerable<MapPoint> AllPoints()
        {
            yield return this;
        }
    }

    public class PointCollection : ObservableCollection<MapPoint>
    {
        public PointCollection() { }
        public PointCollection(IEnumerable<MapPoint> pts) : base(pts) { }
    }

    public class MultiPoint : Geometry
    {
        public PointCollection Points { get; set; } = new PointCollection();

        public override Geometry Clone()
        {
            return new MultiPoint { Points = ClonePaths(new[] { Points })[0], SpatialReference = SpatialReference };
        }

        internal override IEnumerable<MapPoint> AllPoints()
        {
            return Points;
        }
    }

    public class Polyline : Geometry
    {
        public ObservableCollection<PointCollection> Paths { get; set; } = new ObservableCollection<PointCollection>();

        public override Geometry Clone()
        {
            return new Polyline { Paths = ClonePaths(Paths), SpatialReference = SpatialReference };
        }

        internal override IEnumerable<MapPoint> AllPoints()
        {
            return Paths.SelectMany(p => p);
        }
    }

    public class Polygon : Geometry
    {
        public ObservableCollection<PointCollection> Rings { get; set; } = new ObservableCollection<PointCollection>();

        public override Geometry Clone()
        {
            return new Polygon { Rings = ClonePaths(Rings), SpatialReference = SpatialReference };
        }

        internal override IEnumerable<MapPoint> AllPoints()
        {
            return Rings.SelectMany(r => r);
        }
    }

    public class Envelope : Geometry
    {
        public double XMin { get; set; }
        public double YMin { get; set; }
        public double XMax { get; set; }
        public double YMax { get; set; }

        public Envelope(double xmin, double ymin, double xmax, double ymax)
        {
            XMin = xmin;
            YMin = ymin;
            XMax = xmax;
            YMax = ymax;
        }

        public double Width { get { return XMax - XMin; } }
        public double Height { get { return YMax - YMin; } }

        public bool Intersects(Envelope other)
        {
            if (other == null)
                return false;
            return other.XMin <= XMax && other.XMax >= XMin && other.YMin <= YMax && other.YMax >= YMin;
        }

        // grows (or shrinks) the envelope about its centre
        public Envelope Expand(double dFactor)
        {
            MapPoint c = GetCenter();
            double dHalfW = Width * dFactor / 2.0, dHalfH = Height * dFactor / 2.0;
            return new Envelope(c.X - dHalfW, c.Y - dHalfH, c.X + dHalfW, c.Y + dHalfH) { SpatialReference = SpatialReference };
        }

        public MapPoint GetCenter()
        {
            return new MapPoint((XMin + XMax) / 2.0, (YMin + YMax) / 2.0) { SpatialReference = SpatialReference };
        }

        public override Geometry Clone()
        {
            return new Envelope(XMin, YMin, XMax, YMax) { SpatialReference = SpatialReference };
        }

        internal override IEnumerable<MapPoint> AllPoints()
        {
            yield return new MapPoint(XMin, YMin);
            yield return new MapPoint(XMax, YMax);
        }
    }

    /// <summary>
    /// ESRI's SpatialReference can also be given by well-known text, through a WKT property and a
    /// string constructor; this stub holds only the WKID.
    /// </summary>
    public class SpatialReference
    {
        public int WKID { get; set; }

        public SpatialReference() { }

        public SpatialReference(int iWKID)
        {
            WKID = iWKID;
        }
    }

    // Planar measures in map units
    public static class Euclidian
    {
        public static double Length(Polyline line)
        {
            return line.Paths.Sum(p => PathLength(p, false));
        }

        // perimeter of every ring
        public static double Length(Polygon poly)
        {
            return poly.Rings.Sum(r => PathLength(r, true));
        }

        // signed: clockwise rings count positive, so counter-clockwise holes subtract
        public static double Area(Polygon poly)
        {
            double dArea = 0;
            foreach (PointCollection ring in poly.Rings)
            {
                for (int i = 0; i < ring.Count; i++)
                {
                    MapPoint a = ring[i], b = ring[(i + 1) % ring.Count];
                    dArea += (b.X - a.X) * (b.Y + a.Y);
                }
            }
            return dArea / 2.0;
        }

        private static double PathLength(PointCollection pts, bool bClose)
        {
            double dLen = 0;
            for (int i = 1; i < pts.Count; i++)
                dLen += Math.Sqrt(Math.Pow(pts[i].X - pts[i - 1].X, 2) + Math.Pow(pts[i].Y - pts[i - 1].Y, 2));
            if (bClose && pts.Count > 2)
                dLen += Math.Sqrt(Math.Pow(pts[0].X - pts[pts.Count - 1].X, 2) + Math.Pow(pts[0].Y - pts[pts.Count - 1].Y, 2));
            return dLen;
        }
    }
}
