/*
 * Tests clsGeometryHelper in two groups: plain calculations (unit conversion, degree-minute-second
 * text, distance and bearing) that return at once, and geometry operations that report through
 * events. Helper wires every completion event and Failed into one list, so each test reads results
 * by index in the order of its calls. That only works because each call raises exactly one event
 * before it returns. The last test shows that skipping Initialize turns every operation into a
 * Failed event.
 */
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Geometry;
using ESRI.ArcGIS.Client.Tasks;
using MapHelpers;
using Xunit;

namespace QueryAddin.Tests
{
    public class GeometryHelperTests
    {
        // the geometry service stand-in answers before the call returns, so the helper's events are read right after
        private static clsGeometryHelper Helper(List<object> results)
        {
            clsGeometryHelper gh = new clsGeometryHelper();
            // Every operation needs this service address first; without it each one reports
            // "Geometry service not initialized" through Failed.
            gh.Initialize("http://localhost/arcgis/rest/services/Utilities/Geometry/GeometryServer");
            // All handlers append to the same list, so results[i] is the answer to the i-th call,
            // whether it is a geometry, a list of graphics or an exception.
            gh.GetCenterCompleted += (s, e) => results.Add(e.Geometry);
            gh.ProjectPointCompleted += (s, e) => results.Add(e.Geometry);
            gh.BufferCompleted += (s, e) => results.Add(e.Geometry);
            gh.IntersectCompleted += (s, e) => results.Add(e.Geometry);
            gh.DifferenceCompleted += (s, e) => results.Add(e.Result);
            gh.Failed += (s, e) => results.Add(e.Error);
            return gh;
        }

        private static PointCollection Points(params double[] xy)
        {
            PointCollection pc = new PointCollection();
            // Reads the arguments as x,y pairs, so it needs an even count; Points(0, 0, 10, 0)
            // gives the two points (0,0) and (10,0).
            for (int i = 0; i < xy.Length; i += 2)
                pc.Add(new MapPoint(xy[i], xy[i + 1]));
            return pc;
        }

        private static Polygon Square(double x, double y, double size)
        {
            // Five points, with the first repeated at the end to close the ring. The ring runs up,
            // right, then down, which is clockwise with y pointing up, so Euclidian.Area gives
            // +size², for example 100 for size 10.
            return new Polygon { Rings = { Points(x, y, x, y + size, x + size, y + size, x + size, y, x, y) } };
        }

        // every unit on ucMeasure's length menu, from one meter
        [Theory]
        [InlineData(esriUnits.esriKilometers, 0.001)]
        [InlineData(esriUnits.esriMeters, 1)]
        [InlineData(esriUnits.esriDecimeters, 10)]
        [InlineData(esriUnits.esriCentimeters, 100)]
        [InlineData(esriUnits.esriMillimeters, 1000)]
        [InlineData(esriUnits.esriMiles, 1 / 1609.344)]
        [InlineData(esriUnits.esriNauticalMiles, 1 / 1852.0)]
        [InlineData(esriUnits.esriYards, 1 / 0.9144)]
        [InlineData(esriUnits.esriFeet, 1 / 0.3048)]
        [InlineData(esriUnits.esriInches, 1 / 0.0254)]
        public void LinearUnitsConvertBothWays(esriUnits unit, double dPerMeter)
        {
            clsGeometryHelper gh = new clsGeometryHelper();
            Assert.Equal(dPerMeter, gh.ConvertLinearUnit(1, esriUnits.esriMeters, unit), 9);
            // Converts the other way, which must give back exactly one meter.
            Assert.Equal(1, gh.ConvertLinearUnit(dPerMeter, unit, esriUnits.esriMeters), 9);
            // One foot is 0.3048 m, so feet to any unit is the per-meter factor times 0.3048; for
            // kilometers, 0.001 × 0.3048 = 0.0003048.
            Assert.Equal(dPerMeter * 0.3048, gh.ConvertLinearUnit(1, esriUnits.esriFeet, unit), 9);
        }

        // every unit on ucMeasure's area menu, from one square meter
        [Theory]
        [InlineData(AreaUnit.SquareKilometers, 1e-6)]
        [InlineData(AreaUnit.Hectares, 1e-4)]
        [InlineData(AreaUnit.SquareMeters, 1)]
        [InlineData(AreaUnit.Ares, 0.01)]
        [InlineData(AreaUnit.SquareMiles, 1 / 2589988.110336)]
        [InlineData(AreaUnit.Acres, 1 / 4046.8564224)]
        [InlineData(AreaUnit.SquareFeet, 1 / 0.09290304)]
        [InlineData(AreaUnit.SquareYards, 1 / 0.83612736)]
        public void AreaUnitsConvertBothWays(AreaUnit unit, double dPerSquareMeter)
        {
            clsGeometryHelper gh = new clsGeometryHelper();
            Assert.Equal(1, gh.ConvertAreaUnit(dPerSquareMeter, unit, AreaUnit.SquareMeters), 9);
            // Twelve decimal places, because factors as small as 1e-6 would hardly be tested at
            // nine.
            Assert.Equal(dPerSquareMeter, gh.ConvertAreaUnit(1, AreaUnit.SquareMeters, unit), 12);
            Assert.Equal(dPerSquareMeter * 0.09290304, gh.ConvertAreaUnit(1, AreaUnit.SquareFeet, unit), 12);
        }

        [Fact]
        public void UnknownUnitsAndDegreesGiveZero()
        {
            clsGeometryHelper gh = new clsGeometryHelper();
            Assert.Equal(0, gh.ConvertLinearUnit(5, esriUnits.esriUnknownUnits, esriUnits.esriMeters));
            // Decimal degrees are not a linear unit, so a conversion to them gives 0 just as an
            // unknown unit does.
            Assert.Equal(0, gh.ConvertLinearUnit(5, esriUnits.esriMeters, esriUnits.esriDecimalDegrees));
            Assert.Equal(0, gh.ConvertAreaUnit(5, AreaUnit.Unknown, AreaUnit.Acres));
        }

        [Fact]
        public void DmsRoundTripsWithHemispheres()
        {
            clsGeometryHelper gh = new clsGeometryHelper();
            // Seconds are written with three decimals. The second argument picks the E/W letters
            // instead of N/S, and the sign of the value picks the hemisphere.
            Assert.Equal("45°10'10.456\"N", gh.ToDMS(45 + 10 / 60.0 + 10.456 / 3600, false));
            Assert.Equal("122°30'0.000\"W", gh.ToDMS(-122.5, true));
            // An S (or W) suffix makes the parsed value negative, with or without spaces between
            // the parts.
            Assert.Equal(-(33 + 52 / 60.0 + 4.5 / 3600), gh.FromDMS("33°52'4.5\"S"), 9);
            Assert.Equal(-(33 + 52 / 60.0 + 4.5 / 3600), gh.FromDMS("33° 52' 4.5\" S"), 9);
            Assert.True(double.IsNaN(gh.FromDMS("12x 30'")));      // Go To XY reads NaN as an invalid entry
            Assert.Equal(-122.5, gh.FromDMS(gh.ToDMS(-122.5, true)), 9);
            // Only six places, since three-decimal seconds can lose up to 0.0005/3600 ≈ 1.4e-7
            // degrees on a round trip.
            Assert.Equal(151.2, gh.FromDMS(gh.ToDMS(151.2, true)), 6);
        }

        [Fact]
        public void DistanceAndBearing()
        {
            MapPoint a = new MapPoint(0, 0);
            // A 3-4-5 triangle: √(3² + 4²) = 5.
            Assert.Equal(5, clsGeometryHelper.Distance(a, new MapPoint(3, 4)), 9);
            // The first letter comes from the sign of dy, the last from the sign of dx, and the
            // angle is measured from the north-south axis, so (1,1) is 45° toward east.
            Assert.Equal("N 45° E", clsGeometryHelper.Bearing(a, new MapPoint(1, 1)));
            Assert.Equal("N 45° W", clsGeometryHelper.Bearing(a, new MapPoint(-1, 1)));
            Assert.Equal("S 45° E", clsGeometryHelper.Bearing(a, new MapPoint(1, -1)));
        }

        [Fact]
        public void CentreOfLinePolygonAndPoint()
        {
            List<object> results = new List<object>();
            clsGeometryHelper gh = Helper(results);
            gh.GetCenterAsync(new Polyline { Paths = { Points(0, 0, 10, 0, 10, 10) } });
            gh.GetCenterAsync(Square(0, 0, 10));
            gh.GetCenterAsync(new MapPoint(3, 4));

            MapPoint line = (MapPoint)results[0], poly = (MapPoint)results[1], pt = (MapPoint)results[2];
            // The line is 20 units long and its halfway point falls on the corner (10,0), not on
            // the centre of its extent (5,5). A point is its own centre.
            Assert.Equal((10.0, 0.0), (line.X, line.Y));
            Assert.Equal((5.0, 5.0), (poly.X, poly.Y));
            Assert.Equal((3.0, 4.0), (pt.X, pt.Y));
        }

        [Fact]
        public void ProjectsBetweenGeographicAndWebMercator()
        {
            List<object> results = new List<object>();
            clsGeometryHelper gh = Helper(results);
            // WKID 4269 is geographic and 102100 is Web Mercator. The expected x is 6378137 × (−74
            // × π/180) ≈ −8237642.3187.
            gh.ProjectPointAsync(new MapPoint(-74, 40.7) { SpatialReference = new SpatialReference(4269) }, new SpatialReference(102100));
            MapPoint merc = (MapPoint)results[0];
            Assert.Equal(-8237642.3187, merc.X, 3);
            Assert.Equal(4968191.9302, merc.Y, 3);
            Assert.Equal(102100, merc.SpatialReference.WKID);

            // back as Go To XY does (4269), and as Identify shows a 102100 map's location (4326)
            gh.ProjectPointAsync(merc, new SpatialReference(4269));
            gh.ProjectPointAsync(merc, new SpatialReference(4326));
            // Both geographic targets give back the original coordinates; only the first result's
            // WKID is checked.
            foreach (MapPoint geo in new[] { (MapPoint)results[1], (MapPoint)results[2] })
            {
                Assert.Equal(-74, geo.X, 9);
                Assert.Equal(40.7, geo.Y, 9);
            }
            Assert.Equal(4269, ((MapPoint)results[1]).SpatialReference.WKID);
        }

        [Fact]
        public void ProjectFailsForUnsupportedOrMissingSpatialReference()
        {
            List<object> results = new List<object>();
            clsGeometryHelper gh = Helper(results);
            // Errors arrive as Failed events rather than thrown exceptions. An unsupported WKID
            // gives NotSupportedException, and a point without a spatial reference gives
            // ArgumentException.
            gh.ProjectPointAsync(new MapPoint(1, 2) { SpatialReference = new SpatialReference(2230) }, new SpatialReference(4326));
            gh.ProjectPointAsync(new MapPoint(1, 2), new SpatialReference(4326));
            Assert.IsType<NotSupportedException>(results[0]);
            Assert.IsType<ArgumentException>(results[1]);
        }

        [Fact]
        public void BufferIntersectAndDifferenceComputeFromTheirInput()
        {
            List<object> results = new List<object>();
            clsGeometryHelper gh = Helper(results);
            Polyline line = new Polyline { Paths = { Points(0, 0, 10, 0) }, SpatialReference = new SpatialReference(102100) };

            gh.BufferAsync(line, 1);
            Polygon buffer = (Polygon)results[0];
            // Euclidian.Area is signed, so this also requires the buffer ring to run clockwise;
            // the result must keep the input's spatial reference.
            Assert.Equal(20 + Math.PI, Euclidian.Area(buffer), 1);      // 10 x 2, plus two half-discs of radius 1
            Assert.Equal(102100, buffer.SpatialReference.WKID);

            gh.IntersectionAsync(line, new Envelope(4, -1, 6, 1));
            Envelope hit = ((Polyline)results[1]).Extent;
            // Clipping the line from x 0 to 10 with the envelope from 4 to 6 leaves the piece from
            // 4 to 6.
            Assert.Equal((4.0, 6.0), (hit.XMin, hit.XMax));

            gh.IntersectionAsync(line, new Envelope(20, 20, 30, 30));
            // With no overlap the result is a polyline with no points, whose Extent is null.
            Assert.Null(((Polyline)results[2]).Extent);

            gh.DifferenceAsync(new Graphic { Geometry = line }, Square(4, -1, 2));
            Polyline pieces = (Polyline)((IList<Graphic>)results[3])[0].Geometry;
            // Removing the square from x 4 to 6 splits the line into two paths, 0–4 and 6–10, with
            // 4 + 4 = 8 units left.
            Assert.Equal(2, pieces.Paths.Count);
            Assert.Equal(8, Euclidian.Length(pieces), 9);
        }

        [Fact]
        public void GeometryOperationsFailBeforeInitialize()
        {
            List<Exception> errors = new List<Exception>();
            clsGeometryHelper gh = new clsGeometryHelper();
            gh.Failed += (s, e) => errors.Add(e.Error);
            gh.GetCenterAsync(Square(0, 0, 1));
            gh.ProjectPointAsync(new MapPoint(0, 0), new SpatialReference(4326));
            gh.BufferAsync(new MapPoint(0, 0), 1);
            gh.IntersectionAsync(new MapPoint(0, 0), new MapPoint(0, 0));
            gh.DifferenceAsync(new Graphic(), new MapPoint(0, 0));
            Assert.False(gh.Initialized);
            // One Failed event for each of the five operations, each with the same message.
            Assert.Equal(5, errors.Count);
            Assert.All(errors, e => Assert.Equal("Geometry service not initialized", e.Message));
        }
    }
}
