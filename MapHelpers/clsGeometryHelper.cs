using System;
using System.Collections.Generic;
using System.Text;
using ESRI.ArcGIS.Client.Tasks;
using ESRI.ArcGIS.Client.Geometry;
using ESRI.ArcGIS.Client;

namespace MapHelpers
{
    /// <summary>
    /// Wraps one GeometryService and re-raises its results as GeometryResultArgs or
    /// DifferenceResultArgs. The caller's userToken travels as UserState, so results can be matched
    /// to requests. Subscribe to the completed events and Failed before calling, because they are
    /// invoked directly.
    /// </summary>
    public class clsGeometryHelper
    {
        //
        // Result events
        //
        public event EventHandler<GeometryResultArgs> GetCenterCompleted;
        public event EventHandler<GeometryResultArgs> ProjectPointCompleted;
        public event EventHandler<GeometryResultArgs> BufferCompleted;
        public event EventHandler<GeometryResultArgs> IntersectCompleted;
        public event EventHandler<DifferenceResultArgs> DifferenceCompleted;

        //
        // Error handling function
        //
        public event EventHandler<HelperFailedArgs> Failed;

        #region private variables

        private string _sUrl;
        private GeometryService _geomService;

        #endregion

        //
        // Constructor
        //
        public clsGeometryHelper()
        {
           // Flags that init function not called
            Initialized = false;
        }

        //
        // Initialize function to set up the object with necessary data
        //
        public void Initialize(string sGeometryServiceUrl)
	    {
            // initialize  -- save url and create geometry service
            _sUrl = sGeometryServiceUrl;
            // Calling Initialize again builds a new service for the new URL. The previous service
            // keeps its handlers pointing at this helper.
            _geomService = new GeometryService();
            _geomService.Url = sGeometryServiceUrl;
            _geomService.LabelPointsCompleted += new EventHandler<GraphicsEventArgs>(_geomService_LabelPointsCompleted);
            _geomService.ProjectCompleted += new EventHandler<GraphicsEventArgs>(_geomService_ProjectCompleted);
            _geomService.BufferCompleted += new EventHandler<GraphicsEventArgs>(_geomService_BufferCompleted);
            _geomService.IntersectCompleted += new EventHandler<GraphicsEventArgs>(_geomService_IntersectCompleted);
            _geomService.DifferenceCompleted += new EventHandler<GraphicsEventArgs>(_geomService_DifferenceCompleted);
            _geomService.Failed += new EventHandler<TaskFailedEventArgs>(_geomService_Failed);

            Initialized = true;
        }

        //
        // Properties
        //

        //
        // Initialized -- true once Initialize has been called
        //
        public bool Initialized { get; private set; }

        //
        // Url -- readonly property for the geometry service url
        //
        public string Url { get { return _sUrl; } }

        //
        // Methods
        //

        // if gemetery is polygon, doesn't return centroid, but rather "label point" which
        //  is a point located in the polygon that is a good center for an annotation.
        // Usually centroid, but it isn't guaranteed, especially for odd geometeries.
        public void GetCenterAsync(Geometry g, object userToken = null)
        {
            // Polylines and other non-polygon geometries finish synchronously, so
            // GetCenterCompleted fires before this method returns. Only polygons go to the
            // service, and only they need Initialize.
            MapPoint ptCenter = null;

            if (g is Polyline)
            {
                // This will give a point 50% along the polyline... could be off the line if it does a turn
                // at that point, but it is reasonable.
                ptCenter = Along((Polyline)g, .5, true);
            }
            else if (g is Polygon)
            {
                // Use geometry services labelpoint to center
                if (_geomService == null)
                {
                    // if no geometry service, then fail
                    IntFailed("Geometry service not initialized", userToken);
                    return;
                }

                // we're going to ask geometry service for label point of the polygon
                Graphic inp = new Graphic();
                inp.Geometry = g;
                IList<Graphic> geos = new List<Graphic>();
                geos.Add(inp);
                // The answer arrives in _geomService_LabelPointsCompleted, which uses only the
                // first returned graphic.
                _geomService.LabelPointsAsync(geos, userToken);
                return;
            }
            else
            {
                // for any other geometry, then mid of extent in XY
                ptCenter = g.Extent.GetCenter();
            }

            GeometryResultArgs rgs = new GeometryResultArgs();
            rgs.Geometry = ptCenter;
            rgs.UserState = userToken;
            GetCenterCompleted(this, rgs);
        }

        //
        // ProjectPointAsync -- calls geometry service Project
        //
        public void ProjectPointAsync(MapPoint ptMap, SpatialReference outSR, object userToken = null)
        {
            // Without Initialize, Failed is raised synchronously with the same token, and no
            // request is sent.
            if (_geomService == null)
            {
                // if no geometry service, then fail
                IntFailed("Geometry service not initialized", userToken);
                return;
            }

            Graphic inp = new Graphic();
            inp.Geometry = ptMap;
            IList<Graphic> geos = new List<Graphic>();
            geos.Add(inp);
            // One graphic is sent, and only the first result is relayed, so each call projects a
            // single point.
            _geomService.ProjectAsync(geos, outSR, userToken);
        }

        // BufferAsync -- buffers the given geometry by the given distance
        public void BufferAsync(Geometry g, double dBufferSize, object userToken = null)
        {
            if (_geomService == null)
            {
                // if no geometry service, then fail
                IntFailed("Geometry service not initialized", userToken);
                return;
            }

            // take the given geometry and buffer it by the amount given... asynchronous operation
            Graphic gr = new Graphic();
            gr.Geometry = g;
            BufferParameters buffParams = new BufferParameters();
            buffParams.Features.Add(gr);
            buffParams.Distances.Add(dBufferSize);
            _geomService.BufferAsync(buffParams, userToken);
        }

        // IntersectionAsync -- gets the intersection of the two given geometries
        public void IntersectionAsync(Geometry g1, Geometry g2, object userToken = null)
        {
            if (_geomService == null)
            {
                // if no geometry service, then fail
                IntFailed("Geometry service not initialized", userToken);
                return;
            }

            Graphic gr = new Graphic();
            gr.Geometry = g1;
            IList<Graphic> geos = new List<Graphic>();
            geos.Add(gr);
            // g1 is the only input graphic and g2 the geometry it is intersected with. Only the
            // first result reaches IntersectCompleted.
            _geomService.IntersectAsync(geos, g2, userToken);
        }

        // DifferenceAsync -- gets the difference of the given graphic and geometry
        public void DifferenceAsync(Graphic grIn, Geometry g, object userToken = null)
        {
            if (_geomService == null)
            {
                // if no geometry service, then fail
                IntFailed("Geometry service not initialized", userToken);
                return;
            }

            List<Graphic> geos = new List<Graphic>();
            geos.Add(grIn);
            // Unlike the other operations, the whole result list is relayed through
            // DifferenceResultArgs.Result.
            _geomService.DifferenceAsync(geos, g, userToken);
        }

        // Distance -- gets the distance between the two given points. Returns the distance in coordinates
        // Caller needs to project to angular units for real world distance
        public static double Distance(MapPoint pt1, MapPoint pt2)
        {
            // dist is the square root of sums of squares of the distances, just like pythagorean theorem
            double dX = pt2.X - pt1.X;
            double dY = pt2.Y - pt1.Y;
            // Planar distance in map coordinate units: (0,0) to (3,4) gives 5.
            return Math.Sqrt(dX * dX + dY * dY);
        }

        // Bearing -- gets a string for the bearing between 2 given points
        public static string Bearing(MapPoint pt1, MapPoint pt2)
        {
            // Angle is truncated to whole degrees, then read from north or south. (0,0) to (1,1)
            // gives "N 45° E", to (-1,1) gives "N 45° W", and to (1,-1) gives "S 45° E". Due east
            // gives "N 90° E". Exactly 90 degrees either way appends nothing after the letter.
            StringBuilder sb = new StringBuilder();

            double dX = pt2.X - pt1.X;
            double dY = pt2.Y - pt1.Y;
            // atan 2 gives the angle of the point relative to the x-axis, between -180 and 180
            int iAngle = (int)(Math.Atan2(dY, dX) * 180 / Math.PI);
            // but we want N, S, E, and W directions
            if (iAngle < 0)
            {
                iAngle = Math.Abs(iAngle);
                sb.Append("S");
            }
            else
            {
                sb.Append("N");
            }

            // next go up or down by 90 deg. so what's left puts us in correct quadrant
            if (iAngle > 90)
            {
                iAngle -= 90;
                sb.Append(" " + iAngle.ToString() + "° W");

            }
            else if (iAngle < 90)
            {
                iAngle = 90 - iAngle;
                sb.Append(" " + iAngle.ToString() + "° E");
            }
            return sb.ToString();
        }

        //
        // ConvertLinearUnits - utility functions convert between units
        //
        public double ConvertLinearUnit(double dVal, esriUnits inUnits, esriUnits outUnits)
        {
            // var for eventual return result
            double dRes = 0;

            // Equal units return the input unchanged, even when unknown or in degrees. Otherwise
            // unknown units or degrees on either side return 0.
            if (inUnits == outUnits)
            {
                return dVal;
            }
            else if (inUnits == esriUnits.esriUnknownUnits || outUnits == esriUnits.esriUnknownUnits)
            {
                // we don't know how to convert unknown
                return dRes;
            }
            else if (inUnits == esriUnits.esriDecimalDegrees || outUnits == esriUnits.esriDecimalDegrees)
            {
                // don't know how to handle degrees
                return dRes;
            }

            // proceed to convert, normalizing to a defined kind of unit, then convert to output following same
            // pattern;converting 1st to prime group: Meters if Metric; Feet if English

            // conver feet to meters
            const double dConv = .3048; 

            if (LinearIsMetric(inUnits))
            {
                // First convert input to meters
                dRes = LinearMetricToMeters(dVal, inUnits);

                if (LinearIsMetric(outUnits))
                {
                    return LinearMetersToMetric(dRes, outUnits);
                }
                
                // to convert from metric to english, convert to feet first
                dRes /= dConv;
                return LinearFeetToEnglish(dRes, outUnits);
            }

            // first convert input to feet
            dRes = LinearEnglishToFeet(dVal, inUnits);

            if (!LinearIsMetric(outUnits))
            {
                return LinearFeetToEnglish(dRes, outUnits);
            }

            // to convert from english to metric, convert to meters first
            dRes *= dConv;
            return LinearMetersToMetric(dRes, outUnits);
        }

        /// <summary>
        /// Equal units return the input unchanged; an unknown unit on either side returns 0. Any
        /// unit not listed in AreaIsMetric goes through the square-foot path.
        /// </summary>
        public double ConvertAreaUnit(double dVal, AreaUnit inUnits, AreaUnit outUnits)
        {
            // var for eventual return result
            double dRes = 0;

            if (inUnits == outUnits)
            {
                return dVal;
            }
            else if (inUnits == AreaUnit.Unknown || outUnits == AreaUnit.Unknown)
            {
                // we don't know how to convert unknown
                return dRes;
            }

            // proceed to convert, normalizing to a defined kind of unit, then convert to output following same
            // pattern;converting 1st to prime group: Meters if Metric; Feet if English

            // conver feet to meters
            const double dConv = 0.09290304;

            if (AreaIsMetric(inUnits))
            {
                // First convert input to meters
                dRes = AreaMetricToMeters(dVal, inUnits);

                if (AreaIsMetric(outUnits))
                {
                    return AreaMetersToMetric(dRes, outUnits);
                }

                // to convert from metric to english, convert to feet first
                dRes /= dConv;
                return AreaFeetToEnglish(dRes, outUnits);
            }

            // first convert input to feet
            dRes = AreaEnglishToFeet(dVal, inUnits);

            if (!AreaIsMetric(outUnits))
            {
                return AreaFeetToEnglish(dRes, outUnits);
            }

            // to convert from english to metric, convert to meters first
            dRes *= dConv;
            return AreaMetersToMetric(dRes, outUnits);
        }

        //
        // ToDMS - converts double degrees to nice readable string like 45°10'10.456"N
        //
        public string ToDMS(double d, bool bLong)
        {
            // convert degrees to deg, min, sec and get nice formatted text as output

            // get integer part of absolute value of degree result (minus decimal part) to get degree
            int iDeg = (int)Math.Floor(Math.Abs(d));
            // Sign is dropped here and shown only by the final letter. -45.5125 with bLong false
            // gives 45°30'45.000"S. Zero gets E or N.
            string s = iDeg.ToString() + "°";

            // remaining part after degree * 60 gives decmial part of minutes
            double dREm = (Math.Abs(d) - iDeg) * 60;
            // get integer part of remaining which is minutes
            int iREm = (int)Math.Floor(Math.Abs(dREm));
            s += iREm.ToString() + "'";

            // remaining decimal part times 60 gives seconds + any decimal part after that
            double dREs = (dREm - iREm) * 60;
            s += dREs.ToString("N3") + "\"";

            // Append cardinal direction
            if (bLong)
            {
                // append east or west after minutes
                if (d < 0)
                {
                    s += "W";
                }
                else
                {
                    s += "E";
                }
            }
            else
            {
                if (d < 0)
                {
                    s += "S";
                }
                else
                {
                    s += "N";
                }
            }
            return s;
        }

        //
        // FromDMS - converts a string in degree, minute, seconds to decimal degrees
        //
        public double FromDMS(string sDegrees)
        {
            // init result only large initially but will replace lower if smaller larger unit in input text
            double dRes = 0;

            // Case-insensitive. A W or S anywhere in the text makes the result negative; N and E
            // only act as separators.
            string sTest = sDegrees.ToUpper();
            // only tells us true if negative... default is east or north positive
            bool bNeg = sTest.Contains("W") || sTest.Contains("S");

            char[] charSeparators = new char[] {'°', '\'', '"', 'W', 'E', 'S', 'N', ' '};
            // split out the characters of interest
            string[] infoPieces = sTest.Split(charSeparators, StringSplitOptions.RemoveEmptyEntries);

            // Initialize the current index
            // We need to add different divisors to deg min, or sec results depending on 
            // which one we are adding. index will show which we know as we read i nthe loop
            int i = 0;

            // Each piece is a fraction of deg, min, or sec
            foreach (string s in infoPieces)
            {
                double dPiece = double.NaN;
                // test if this is number, since string will have not only numbers, but our unit identifiers
                try
                {
                    dPiece = Convert.ToDouble(s);
                }
                catch
                {
                }

                if (dPiece == double.NaN)
                {
                    // don't recognize... bad format string, or start piece.. then return what we have so far
                    return dRes;
                }

                switch (i)
                {
                        // in case of deg, just add
                    case 0:
                        dRes += dPiece;
                        break;
                        // in case of min, divide by 60 since min is 1/60 of a deg
                    case 1:
                        dRes += dPiece / 60.0;
                        break;
                        // we're only expecting up to 2 digits after the decimal, so third convert is for secs
                    case 2:
                        dRes += dPiece / 3600.0;
                        break;
                }

                // next piece is the next smaller unit
                i++;
            }

            if (bNeg)
            {
                dRes = -dRes;
            }

            return dRes;
        }
        #region private methods

        //
        // event handlers from geometry service
        //

        // Label Points

        void _geomService_LabelPointsCompleted(object sender, GraphicsEventArgs e)
        {
            // Each input request sends one graphic, so only the first result is read. The service
            // must return at least one graphic.
            IList<Graphic> graphics = e.Results;

            // gets points for our one geometry
            Graphic gr = graphics[0];

            GeometryResultArgs rgs = new GeometryResultArgs();
            rgs.Geometry = gr.Geometry;
            rgs.UserState = e.UserState;
            GetCenterCompleted(this, rgs);
        }


        // Project Points

        void _geomService_ProjectCompleted(object sender, GraphicsEventArgs e)
        {
            IList<Graphic> graphics = e.Results;

            // gets points for our one geometry
            Graphic gr = graphics[0];

            GeometryResultArgs rgs = new GeometryResultArgs();
            rgs.Geometry = gr.Geometry;
            rgs.UserState = e.UserState;
            ProjectPointCompleted(this, rgs);
        }


        // _geomService_BufferCompleted

        void _geomService_BufferCompleted(object sender, GraphicsEventArgs e)
        {
            IList<Graphic> graphics = e.Results;

            // buffered geo is 1st item in results
            Graphic gr = graphics[0];

            GeometryResultArgs rgs = new GeometryResultArgs();
            rgs.Geometry = gr.Geometry;
            rgs.UserState = e.UserState;
            BufferCompleted(this, rgs);
        }

        // _geomService_IntersectCompleted

        void _geomService_IntersectCompleted(object sender, GraphicsEventArgs e)
        {
            IList<Graphic> graphics = e.Results;

            // intersection geometry is 1st item in results
            Graphic gr = graphics[0];

            GeometryResultArgs rgs = new GeometryResultArgs();
            rgs.Geometry = gr.Geometry;
            rgs.UserState = e.UserState;
            IntersectCompleted(this, rgs);
        }

        // _geomService_DifferenceCompleted
        void _geomService_DifferenceCompleted(object sender, GraphicsEventArgs e)
        {
            IList<Graphic> graphics = e.Results;

            DifferenceResultArgs rgs = new DifferenceResultArgs();
            rgs.Result = graphics;
            rgs.UserState = e.UserState;
            DifferenceCompleted(this, rgs);
        }

        //
        // error handler
        //
        void _geomService_Failed(object sender, TaskFailedEventArgs e)
        {
            // Service errors and IntFailed both surface through Failed with the caller's
            // UserState, so one handler covers both.
            HelperFailedArgs failArgs = new HelperFailedArgs();
            failArgs.Error = e.Error;
            failArgs.UserState = e.UserState;
            Failed(this, failArgs);
        }

        
        // Make a failed event
        private void IntFailed(string sErr, object userToken)
        {
            // Wraps the message as an Exception so local precondition failures look like service
            // failures to the Failed handler.
            Exception ex = new Exception(sErr);

            // create event args with err and usertoken
            HelperFailedArgs failArgs = new HelperFailedArgs();
            failArgs.Error = ex;
            failArgs.UserState = userToken;

            // raise the event
            Failed(this, failArgs);
        }
        
    // Take Line and produce point at a ratio (bAsRatio == true) or specific distance
    private MapPoint Along(Polyline Line, double dDistance, bool bAsRatio)
    {
        // dDistance is a fraction of the total length when bAsRatio is true, otherwise a distance
        // in map units. Segments of all paths are chained into one sequence. The gaps between
        // paths are not counted. Returns null for a line with no segments or on any exception.
        MapPoint ptResult = null;

        try
        {
            // since straightforward along distance along line is down every path in the line,
            // we need to know what path we're on to solve. Need class to contain a 
            // segment and solve from there down, then keep track of total length for coming from previous segments
            List<LineSegment> segs = new List<LineSegment>();

            // keep track of lengths of each segment too so we don't have to calculate length multiple times
            List<double> lenSegs = new List<double>();

            // total length of all segments
            double dTotLen = 0;

            // total number of segments for enum
            int iSegs = 0;
            // iterate over all paths to make sefments even for 0 or 1 paths
            foreach (PointCollection pts in Line.Paths)
            {
                // the start point for segments is the previous point. It starts where previous
                // one ended. null means to start new line
                MapPoint ptPrev = null;

                // loop throug points
                foreach (MapPoint pt in pts)
                {
                    if (ptPrev == null)
                    {
                        // first point of path, start segment
                        ptPrev = pt;
                    }
                    else
                    {
                        // If segment, make next & update total length
                        LineSegment seg = new LineSegment(ptPrev, pt);
                        double dLen = seg.Length;

                        // keep seg, seg length; next to handle
                        segs.Add(seg);
                        lenSegs.Add(dLen);

                        // running distance off of line
                        dTotLen += dLen;
                        iSegs++;

                        // for next segment, start where last one ended
                        ptPrev = pt;
                    }
                }
            }

            // we have our sements, now solve. sDist total along line could be computed as % of distance instead of 
            // direct value
            double dSol = dDistance;
            if (bAsRatio)
            {
                dSol *= dTotLen;
            }

            // iterate down line until we reach the distance along line we want to find
            double dTotDist = 0;
            // With segments of length 3 and 4 and a target of 5, the total reaches 7 on the second
            // segment. dSolve is 4 - (7 - 5) = 2 into that segment.
            for (int i = 0; i < iSegs; i++)
            {
                double dLen = lenSegs[i];

                // run total distance
                dTotDist += dLen;

                // if we have arrived down distance or extrapolating down last segment, compute solution
                if (dTotDist >= dSol || i >= iSegs - 1)
                {
                    // solve is position down last segment.
                    double dSolve = dLen - (dTotDist - dSol);

                    LineSegment seg = segs[i];
                    ptResult = seg.Along(dSolve, false);

                    if (ptResult == null)
                    {
                        // failed, so not on segment
                        break;
                    }

                    // be sure output in same spatial reference as input
                    ptResult.SpatialReference = Line.SpatialReference;
                    break;
                }
            }

            // failure cases return null
        }
        catch
        {
        }
        return ptResult;
    }

        // 
        // until something better can be done, share class to define 
        // a segment and has function to find a point a measure down
        // the segment
        //
        private class LineSegment
        {
            /// <summary>
            /// Interpolates linearly in planar coordinates: fraction 0 is From and 1 is To. From
            /// (0,0) to (10,0), a distance of 4 becomes fraction 0.4 and returns (4,0). Values
            /// outside 0..1 extrapolate along the same direction.
            /// </summary>
            public MapPoint From;
            public MapPoint To;

            // Constructor
            public LineSegment(MapPoint ptFrom, MapPoint ptTo)
            {
                From = ptFrom;
                To = ptTo;
            }

            // Length -  just calls utility for + i^2/j^2 = r^2
            public double Length
            {
                get
                {
                    return Distance(From, To);
                }
            }

            // Along -  for now, 
            // It gets linearly, can be modified later for other methods of
            //    solution, like geodetic solution
            public MapPoint Along(double dDistance, bool bAsRatio)
            {
                // find point at a distance along line
                double dSol = dDistance;
                if (!bAsRatio)
                {
                    dSol /= Distance(From, To);
                }

                // Consider C#'s operator + to be vector addition of the points
                // think of each point as vector starting at 0, 0
                // so from_point is vector U
                // to_point is V
                // seg vector is V - U since we start from U and move toward V

                double dX = this.From.X + (To.X - From.X) * dSol;
                double dY = this.From.Y + (To.Y - From.Y) * dSol;

                return new MapPoint(dX, dY);
            }
        }

        // 
        // Convert Utility Functions
        // 

        // LinearIsMetric - tells us if the linear unit is metric
        private bool LinearIsMetric(esriUnits Units)
        {
            // Nautical miles count as metric because they convert through 1852 meters. Degrees and
            // every unlisted value count as non-metric.
            switch (Units)
            {
                case esriUnits.esriNauticalMiles:
                case esriUnits.esriMillimeters:
                case esriUnits.esriCentimeters:
                case esriUnits.esriMeters:
                case esriUnits.esriKilometers:
                case esriUnits.esriDecimeters:
                    return true;
                case esriUnits.esriDecimalDegrees:
                default:
                    return false;
            }
        }
        // metric to meters
        private double LinearMetricToMeters(double dVal, esriUnits inUnits)
        {
            // Meters and any unlisted unit pass through unchanged.
            double dRes = dVal;
            switch (inUnits)
            {
                // reverses the metric conversion we had
                case esriUnits.esriCentimeters:
                    dRes /= 100;
                    break;
                case esriUnits.esriDecimeters:
                    dRes /= 10;
                    break;
                case esriUnits.esriKilometers:
                    dRes *= 1000;
                    break;
                case esriUnits.esriMillimeters:
                    dRes /= 1000;
                    break;
                case esriUnits.esriNauticalMiles:
                    dRes *= 1852;
                    break;
            }
            return dRes;
        }
        // convert meters to metric output
        private double LinearMetersToMetric(double dVal, esriUnits outUnits)
        {
            double dRes = dVal;
            switch (outUnits)
            {
                case esriUnits.esriCentimeters:
                    dRes *= 100;
                    break;
                case esriUnits.esriDecimeters:
                    dRes *= 10;
                    break;
                case esriUnits.esriKilometers:
                    dRes /= 1000;
                    break;
                case esriUnits.esriMillimeters:
                    dRes *= 1000;
                    break;
                case esriUnits.esriNauticalMiles:
                    dRes /= 1852;
                    break;
            }
            return dRes;
        }

        // convert the english to feet
        private double LinearEnglishToFeet(double dVal, esriUnits inUnits)
        {
            // Feet and any unlisted unit pass through unchanged. A point is 1/72 inch, so a foot
            // holds 72 × 12 = 864 points.
            double dRes = dVal;
            switch (inUnits)
            {
                // reverses the conversions
                case esriUnits.esriInches:
                    dRes /= 12;
                    break;
                case esriUnits.esriMiles:
                    dRes *= 5280;
                    break;
                case esriUnits.esriPoints:
                    dRes /= 864;
                    break;
                case esriUnits.esriYards:
                    dRes *= 3;
                    break;
            }
            return dRes;
        }

        // convert feet to english output
        private double LinearFeetToEnglish(double dVal, esriUnits outUnits)
        {
            double dRes = dVal;
            switch (outUnits)
            {
                // reverses the conversions
                case esriUnits.esriInches:
                    dRes *= 12;
                    break;
                case esriUnits.esriMiles:
                    dRes /= 5280;
                    break;
                case esriUnits.esriPoints:
                    dRes *= 864;
                    break;
                case esriUnits.esriYards:
                    dRes /= 3;
                    break;
            }
            return dRes;
        }
        // area convert

        // AreaIsMetric - tells us if the area unit is metric
        private bool AreaIsMetric(AreaUnit Units)
        {
            // Mu and Ares count as metric because they are defined in square meters.
            switch (Units)
            {
                case AreaUnit.SquareCentimeters:
                case AreaUnit.SquareDecimeters:
                case AreaUnit.Hectares:
                case AreaUnit.SquareKilometers:
                case AreaUnit.SquareMeters:
                case AreaUnit.SquareMillimeters:
                case AreaUnit.Mu:
                case AreaUnit.Ares:
                    return true;
                default:
                    return false;
            }
        }
        // metric to meters
        private double AreaMetricToMeters(double dVal, AreaUnit inUnits)
        {
            double dRes = dVal;
            switch (inUnits)
            {
                // reverses the metric conversion we had
                case AreaUnit.SquareCentimeters:
                    dRes *= 0.0001;
                    break;
                case AreaUnit.SquareDecimeters:
                    dRes *= 0.01;
                    break;
                case AreaUnit.Hectares:
                    dRes *= 10000;
                    break;
                case AreaUnit.SquareKilometers:
                    dRes *= 1000000;
                    break;
                case AreaUnit.SquareMillimeters:
                    dRes *= 0.000001;
                    break;
                case AreaUnit.Mu:
                    // One mu is 10000 / 15, about 666.67 square meters.
                    dRes *= 10000.0 / 15;
                    break;
                case AreaUnit.Ares:
                    dRes *= 100;
                    break;
            }
            return dRes;
        }
        // convert meters to metric output
        private double AreaMetersToMetric(double dVal, AreaUnit outUnits)
        {
            double dRes = dVal;
            switch (outUnits)
            {
                case AreaUnit.SquareCentimeters:
                    dRes /= 0.0001;
                    break;
                case AreaUnit.SquareDecimeters:
                    dRes /= 0.01;
                    break;
                case AreaUnit.Hectares:
                    dRes /= 10000;
                    break;
                case AreaUnit.SquareKilometers:
                    dRes /= 1000000;
                    break;
                case AreaUnit.SquareMillimeters:
                    dRes /= 0.000001;
                    break;
                case AreaUnit.Mu:
                    dRes /= 10000.0 / 15;
                    break;
                case AreaUnit.Ares:
                    dRes /= 100;
                    break;
            }
            return dRes;
        }

        // convert the english to feet
        private double AreaEnglishToFeet(double dVal, AreaUnit inUnits)
        {
            // Square feet and any unlisted unit pass through unchanged. One square mile is 5280 ×
            // 5280 = 27,878,400 square feet, which still fits in an int before widening to double.
            double dRes = dVal;
            switch (inUnits)
            {
                // reverses the conversions
                case AreaUnit.Acres:
                    dRes *= 43560;
                    break;
                // assume international
                case AreaUnit.SquareInches:
                    dRes /= 144;
                    break;
                case AreaUnit.SquareMiles:
                    dRes *= 5280 * 5280;
                    break;
                case AreaUnit.SquareYards:
                    dRes *= 3 * 3;
                    break;
            }
            return dRes;
        }

        // convert feet to english output
        private double AreaFeetToEnglish(double dVal, AreaUnit outUnits)
        {
            double dRes = dVal;
            switch (outUnits)
            {
                // reverses the conversions
                case AreaUnit.Acres:
                    dRes /= 43560;
                    break;
                // assume international
                case AreaUnit.SquareInches:
                    dRes *= 144;
                    break;
                case AreaUnit.SquareMiles:
                    dRes /= 5280 * 5280;
                    break;
                case AreaUnit.SquareYards:
                    dRes /= 3 * 3;
                    break;
            }
            return dRes;
        }

    #endregion
    }
}
