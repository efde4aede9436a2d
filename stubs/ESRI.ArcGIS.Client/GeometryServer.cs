// Stand-in for an ArcGIS Server geometry service, in process: the work is handed to
// NetTopologySuite (buffer, intersect, difference, label points) and ProjNET (projection between
// geographic WKID 4326 or 4269 and Web Mercator 102100 or 3857).
using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Client.Geometry;
using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;
using Nts = NetTopologySuite.Geometries;

namespace ESRI.ArcGIS.Client
{
    internal static class GeometryServer
    {
        private static readonly Nts.GeometryFactory _factory = new Nts.GeometryFactory();
        private static readonly int[] _geographic = { 4326, 4269 };
        private static readonly int[] _mercator = { 102100, 3857 };

        public static IList<Graphic> LabelPoints(IList<Graphic> graphics)
        {
            // This stub takes an interior point of any geometry kind, whereas the ArcGIS Server
            // label points operation accepts polygons only.
            return graphics.Select(g => Result(ToNts(g.Geometry).InteriorPoint, g.Geometry)).ToList();
        }

        public static IList<Graphic> Buffer(IList<Graphic> graphics, IList<double> distances)
        {
            return distances.SelectMany(d => graphics.Select(g => Result(ToNts(g.Geometry).Buffer(d), g.Geometry))).ToList();
        }

        public static IList<Graphic> Intersect(IList<Graphic> graphics, Geometry.Geometry geometry)
        {
            Nts.Geometry other = ToNts(geometry);
            return graphics.Select(g => Result(ToNts(g.Geometry).Intersection(other), g.Geometry)).ToList();
        }

        public static IList<Graphic> Difference(IList<Graphic> graphics, Geometry.Geometry geometry)
        {
            Nts.Geometry other = ToNts(geometry);
            return graphics.Select(g => Result(ToNts(g.Geometry).Difference(other), g.Geometry)).ToList();
        }

        public static IList<Graphic> Project(IList<Graphic> graphics, SpatialReference outSR)
        {
            List<Graphic> results = new List<Graphic>();
            foreach (Graphic g in graphics)
            {
                SpatialReference inSR = g.Geometry.SpatialReference;
                if (inSR == null || outSR == null)
                    throw new ArgumentException("The geometry or the output has no spatial reference");
                ICoordinateTransformation ct;
                CoordinateTransformationFactory ctf = new CoordinateTransformationFactory();
                // Only the pairs between geographic and Web Mercator are handled. Projecting
                // 102100 to 102100, or to any other WKID, throws here, whereas the ArcGIS Server
                // geometry service projects between the many coordinate systems it knows.
                if (_geographic.Contains(inSR.WKID) && _mercator.Contains(outSR.WKID))
                    ct = ctf.CreateFromCoordinateSystems(GeographicCoordinateSystem.WGS84, ProjectedCoordinateSystem.WebMercator);
                else if (_mercator.Contains(inSR.WKID) && _geographic.Contains(outSR.WKID))
                    ct = ctf.CreateFromCoordinateSystems(ProjectedCoordinateSystem.WebMercator, GeographicCoordinateSystem.WGS84);
                else
                    throw new NotSupportedException("Projection from " + inSR.WKID + " to " + outSR.WKID + " is not supported");

                Nts.Geometry projected = ToNts(g.Geometry).Copy();
                projected.Apply(new ProjectFilter(ct.MathTransform));
                Graphic gr = Result(projected, g.Geometry);
                gr.Geometry.SpatialReference = new SpatialReference(outSR.WKID);
                results.Add(gr);
            }
            return results;
        }

        private static Graphic Result(Nts.Geometry g, Geometry.Geometry input)
        {
            return new Graphic { Geometry = ToEsri(g, input) };
        }

        #region Conversion

        internal static Nts.Geometry ToNts(Geometry.Geometry g)
        {
            if (g is MapPoint)
                return _factory.CreatePoint(Coord((MapPoint)g));
            if (g is MultiPoint)
                return _factory.CreateMultiPointFromCoords(((MultiPoint)g).Points.Select(Coord).ToArray());
            if (g is Envelope)
            {
                Envelope e = (Envelope)g;
                return _factory.ToGeometry(new Nts.Envelope(e.XMin, e.XMax, e.YMin, e.YMax));
            }
            if (g is Polyline)
                return _factory.CreateMultiLineString(((Polyline)g).Paths.Where(p => p.Count > 1)
                    .Select(p => _factory.CreateLineString(p.Select(Coord).ToArray())).ToArray());

            // clockwise rings are outer rings, counter-clockwise ones holes; a drawn polygon may run either way
            List<Nts.Polygon> shells = new List<Nts.Polygon>(), holes = new List<Nts.Polygon>();
            foreach (PointCollection ring in ((Polygon)g).Rings.Where(r => r.Count > 2))
            {
                List<Nts.Coordinate> coords = ring.Select(Coord).ToList();
                if (!coords[0].Equals2D(coords[coords.Count - 1]))
                    coords.Add(coords[0].Copy());
                Nts.Polygon p = _factory.CreatePolygon(coords.ToArray());
                (p.Shell.IsCCW ? holes : shells).Add(p);
            }
            if (shells.Count == 0)
                return _factory.BuildGeometry(holes).Union();
            return _factory.BuildGeometry(shells).Union().Difference(_factory.BuildGeometry(holes).Union());
        }

        // the highest-dimension parts of the result; an empty result is a geometry of the input's kind with no parts
        internal static Geometry.Geometry ToEsri(Nts.Geometry g, Geometry.Geometry input)
        {
            List<Nts.Geometry> parts = Enumerable.Range(0, g.NumGeometries).Select(g.GetGeometryN).Where(p => !p.IsEmpty).ToList();
            Geometry.Geometry result;
            int iDim = parts.Count == 0 ? -1 : parts.Max(p => (int)p.Dimension);
            if (iDim == 2 || (iDim < 0 && (input is Polygon || input is Envelope)))
            {
                Polygon poly = new Polygon();
                foreach (Nts.Polygon p in parts.Where(p => (int)p.Dimension == 2).Select(p => (Nts.Polygon)p.Normalized()))
                {
                    poly.Rings.Add(Points(p.Shell));
                    foreach (Nts.LinearRing hole in p.Holes)
                        poly.Rings.Add(Points(hole));
                }
                result = poly;
            }
            else if (iDim == 1 || (iDim < 0 && input is Polyline))
            {
                Polyline line = new Polyline();
                foreach (Nts.Geometry p in parts.Where(p => (int)p.Dimension == 1))
                    line.Paths.Add(Points(p));
                result = line;
            }
            else if (parts.Count == 1)
                result = new MapPoint(parts[0].Coordinate.X, parts[0].Coordinate.Y);
            else
                result = new MultiPoint { Points = new PointCollection(parts.Select(p => new MapPoint(p.Coordinate.X, p.Coordinate.Y))) };
            result.SpatialReference = input.SpatialReference;
            return result;
        }

        private static Nts.Coordinate Coord(MapPoint pt)
        {
            return new Nts.Coordinate(pt.X, pt.Y);
        }

        private static PointCollection Points(Nts.Geometry g)
        {
            return new PointCollection(g.Coordinates.Select(c => new MapPoint(c.X, c.Y)));
        }

        #endregion

        private class ProjectFilter : Nts.IEntireCoordinateSequenceFilter
        {
            private readonly ProjNet.CoordinateSystems.Transformations.MathTransform _transform;

            public ProjectFilter(ProjNet.CoordinateSystems.Transformations.MathTransform transform)
            {
                _transform = transform;
            }

            public bool Done { get { return false; } }
            public bool GeometryChanged { get { return true; } }

            public void Filter(Nts.CoordinateSequence seq)
            {
                for (int i = 0; i < seq.Count; i++)
                {
                    (double x, double y) = _transform.Transform(seq.GetX(i), seq.GetY(i));
                    seq.SetX(i, x);
                    seq.SetY(i, y);
                }
            }
        }
    }
}
