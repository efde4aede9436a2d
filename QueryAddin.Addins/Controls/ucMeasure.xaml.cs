/*
 * Provides a map measuring panel: the user sketches a line or polygon, or clicks a feature, and
 * the panel shows length, perimeter, area, last segment and bearing in the chosen units.
 * Initialize must run first. It wires a Draw object and the map's mouse moves into _GeomList, a
 * newest-first list whose first entry is the shape being measured. While a sketch is in progress,
 * Measure briefly adds the cursor point to that shape and calls UpdateMeasure, which walks the
 * list and writes the results text. Feature mode hands a clicked point to ucIdentify, whose
 * callback feeds the found geometry back into the same list. With sums on, finished sketches are
 * also drawn as tagged graphics on the shared results layer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;

using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Geometry;
using ESRI.ArcGIS.Client.Tasks;
using ESRI.ArcGIS.Client.Extensibility;
using ESRI.ArcGIS.Client.Symbols;

using MapHelpers;

using Geometry = ESRI.ArcGIS.Client.Geometry.Geometry;
using PointCollection = ESRI.ArcGIS.Client.Geometry.PointCollection;

namespace QueryAddin
{
    public partial class ucMeasure : UserControl
    {
        #region Private Variables

        /// <summary>
        /// Attribute key that marks graphics this panel adds to the shared layer. ClearGraphics
        /// removes only graphics carrying this key and ignores the stored value.
        /// </summary>
        const string sTag = "MeasureResult";
        /// <summary>
        /// Chooses both the draw mode and how UpdateMeasure computes and labels results. Feature
        /// mode skips the segment and bearing and keeps the area as computed.
        /// </summary>
        private enum MeasureMode { Line, Poly, Feature }
        /// <summary>
        /// Set at the end of Initialize, so repeated calls return early and the handlers are not
        /// wired twice.
        /// </summary>
        private bool _bInitialized = false;
        private Map _Map;
        private IParentWindow _pParent;
        private ucIdentify _ucIdentify;
        /// <summary>
        /// Units of the map's coordinates. Every length is computed in these units and converted to
        /// _DisplayUnits only when text is built.
        /// </summary>
        private esriUnits _MapUnits;
        private esriUnits _DisplayUnits;
        /// <summary>
        /// Area counterpart of _MapUnits. It stays Unknown when the map units are neither meters
        /// nor feet, and it is the source unit of every area conversion.
        /// </summary>
        private AreaUnit _MapAreaUnits;
        private AreaUnit _DisplayAreaUnits;
        private clsGeometryHelper _gh;
        private clsGraphicHelper _grh;
        private MeasureMode _Mode;
        private Draw _MeasureDrawObject;
        /// <summary>
        /// True while a line or polygon sketch is in progress. Map mouse moves reach Measure only
        /// while it is set.
        /// </summary>
        private bool _bRubberBand;
        /// <summary>
        /// Measured geometries, newest first. Index 0 is the current sketch or the last identified
        /// feature, and later entries matter only for sums.
        /// </summary>
        private List<Geometry> _GeomList;
        /// <summary>
        /// Flipped by the sum checkbox. When true, UpdateMeasure totals every geometry of the same
        /// kind, and finished sketches are drawn on the map.
        /// </summary>
        private bool _bShowSum;
        /// <summary>
        /// This layer also holds query results, so each graphic added here carries the sTag
        /// attribute.
        /// </summary>
        private GraphicsLayer _gSumLayer;

        #endregion Private Variables

        public ucMeasure()
        {
            InitializeComponent();
            // Runs before Initialize, while _GeomList and the draw object are still null. Both
            // flags are false at this point, so only the instructions text is set.
            ClearResults();
        }


        #region Public Methods

        /// <summary>
        /// Must be called before any measuring, because every handler relies on the fields set
        /// here. A second call returns immediately and keeps the first map, parent and identify
        /// control.
        /// </summary>
        public void Initialize(Map MyMap, IParentWindow pParent, ucIdentify Identify)
        {
            if (_bInitialized == true) { return; }

            this._Map = MyMap;
            this._Map.MouseMove += new MouseEventHandler(_Map_MouseMove);
            this._pParent = pParent;
            this._ucIdentify = Identify;

            _MapUnits = clsHelperCollection.MapUnits;
            _DisplayUnits = _MapUnits;

            // Set the default area unit based on the display units.
            _MapAreaUnits = AreaUnit.Unknown;
            // For example, map units of feet give SquareFeet. Any other map unit leaves Unknown,
            // which later becomes the source unit passed to ConvertAreaUnit.
            if (_DisplayUnits == esriUnits.esriMeters)
                _MapAreaUnits = AreaUnit.SquareMeters;
            else if (_DisplayUnits == esriUnits.esriFeet)
                _MapAreaUnits = AreaUnit.SquareFeet;

            _DisplayAreaUnits = _MapAreaUnits;

            _gh = clsHelperCollection.GeometryHelper;
            _grh = clsHelperCollection.GraphicHelper;

            _Mode = MeasureMode.Line;
            // The Draw object starts disabled until ActivateTool enables it. Its three events
            // create the sketch, add its vertices and deliver the final shape.
            _MeasureDrawObject = new Draw(this._Map);
            _MeasureDrawObject.DrawMode = DrawMode.Polyline;
            _MeasureDrawObject.IsEnabled = false;
            _MeasureDrawObject.DrawBegin += new EventHandler(_MeasureDrawObject_DrawBegin);
            _MeasureDrawObject.VertexAdded += new EventHandler<VertexAddedEventArgs>(_MeasureDrawObject_VertexAdded);
            _MeasureDrawObject.DrawComplete += new EventHandler<DrawEventArgs>(_MeasureDrawObject_DrawComplete);

            _GeomList = new List<Geometry>();

            _gSumLayer = QueryBehavior.ResultsLayer;

            // Click is wired rather than Checked. Clicking an option that is already selected
            // still runs its handler and clears the results.
            this.rbLine.Click += new RoutedEventHandler(rbLine_Checked);
            this.rbPoly.Click += new RoutedEventHandler(rbPoly_Checked);
            this.rbFeature.Click += new RoutedEventHandler(rbFeature_Checked);

            this.chkSum.Click += new RoutedEventHandler(chkSum_Checked);

            // Each unit item only changes the display unit and recomputes the text. Stored
            // geometries stay in map units, so switching units never loses precision.
            this.miKilometers.Click += new RoutedEventHandler(miKilometers_Click);
            this.miMeters.Click += new RoutedEventHandler(miMeters_Click);
            this.miDecimeters.Click += new RoutedEventHandler(miDecimeters_Click);
            this.miCentimeters.Click += new RoutedEventHandler(miCentimeters_Click);
            this.miMillimeters.Click += new RoutedEventHandler(miMillimeters_Click);
            this.miMiles.Click += new RoutedEventHandler(miMiles_Click);
            this.miNauticalMiles.Click += new RoutedEventHandler(miNauticalMiles_Click);
            this.miYards.Click += new RoutedEventHandler(miYards_Click);
            this.miFeet.Click += new RoutedEventHandler(miFeet_Click);
            this.miInches.Click += new RoutedEventHandler(miInches_Click);

            this.miSqKilometers.Click += new RoutedEventHandler(miSqKilometers_Click);
            this.miHectares.Click += new RoutedEventHandler(miHectares_Click);
            this.miSqMeters.Click += new RoutedEventHandler(miSqMeters_Click);
            this.miAres.Click += new RoutedEventHandler(miAres_Click);
            this.miSqMiles.Click += new RoutedEventHandler(miSqMiles_Click);
            this.miAcres.Click += new RoutedEventHandler(miAcres_Click);
            this.miSqFeet.Click += new RoutedEventHandler(miSqFeet_Click);
            this.miSqYards.Click += new RoutedEventHandler(miSqYards_Click);

            this.btnClear.Click += new RoutedEventHandler(btnClear_Click);

            // reset the defaults again
            _MeasureDrawObject.DrawMode = DrawMode.Polyline;
            _Mode = MeasureMode.Line;

            _bInitialized = true;
        }

        public void ActivateTool()
        {
            // Both calls are guarded, so calling this before Initialize does nothing instead of
            // throwing.
            if (_pParent != null) { _pParent.ShowWindow(); }
            if (_MeasureDrawObject != null) { _MeasureDrawObject.IsEnabled = true; }
        }

        public void DeactivateTool()
        {
            // ClearResults runs first. It restarts the draw object if a sketch is in progress, and
            // the object is then disabled here.
            ClearResults();
            if (_MeasureDrawObject != null) { _MeasureDrawObject.IsEnabled = false; }
        }

        public void IdentifyGeometryCallback(Geometry g)
        {
            // A null geometry means identify found nothing at the clicked point. The existing
            // results stay untouched in that case.
            if (g == null)
            {
                MessageBox.Show("No feature found.");
                return;
            }

            _grh.FlashGeometry(_Map, g);
            // A point has no length or area. It gets coordinate text instead and is not added to
            // the list used for sums.
            if (g is MapPoint)
            {
                UpdatePoint(g as MapPoint);
            }
            else
            {
                // Inserted at index 0 so that UpdateMeasure treats it as the current feature and
                // sets bLine from its type.
                _GeomList.Insert(0, g);
                UpdateMeasure();
            }
        }

        #endregion Public Methods

        #region Control Events

        // Line Option
        private void rbLine_Checked(object sender, RoutedEventArgs e)
        {
            // Each option discards earlier results first, so the list never mixes shapes from
            // different modes.
            ClearResults();
            _MeasureDrawObject.DrawMode = DrawMode.Polyline;
            _Mode = MeasureMode.Line;
        }

        // Polygon Option
        private void rbPoly_Checked(object sender, RoutedEventArgs e)
        {
            ClearResults();
            _MeasureDrawObject.DrawMode = DrawMode.Polygon;
            _Mode = MeasureMode.Poly;
        }

        // Feature Option
        private void rbFeature_Checked(object sender, RoutedEventArgs e)
        {
            ClearResults();
            // Feature mode draws a single point, which DrawComplete passes to identify instead of
            // measuring it.
            _MeasureDrawObject.DrawMode = DrawMode.Point;
            _Mode = MeasureMode.Feature;
        }

        // ShowSum checkbox
        private void chkSum_Checked(object sender, RoutedEventArgs e)
        {
            // ClearResults runs while the old flag still applies. Turning sums off therefore
            // removes the drawn sum graphics, and turning them on leaves the layer alone.
            ClearResults();

            this._bShowSum = !this._bShowSum;
        }

        // Units
        #region Units Menu Items

        private void miKilometers_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // UncheckLengths is called before the unit changes, and UpdateMeasure then redraws the
            // text in the new unit.
            UncheckLengths();
            _DisplayUnits = esriUnits.esriKilometers;
            UpdateMeasure();
        }
        private void miMeters_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            UncheckLengths();
            _DisplayUnits = esriUnits.esriMeters;
            UpdateMeasure();
        }
        private void miDecimeters_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            UncheckLengths();
            _DisplayUnits = esriUnits.esriDecimeters;
            UpdateMeasure();
        }
        private void miCentimeters_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            UncheckLengths();
            _DisplayUnits = esriUnits.esriCentimeters;
            UpdateMeasure();
        }
        private void miMillimeters_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            UncheckLengths();
            _DisplayUnits = esriUnits.esriMillimeters;
            UpdateMeasure();
        }
        private void miMiles_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            UncheckLengths();
            _DisplayUnits = esriUnits.esriMiles;
            UpdateMeasure();
        }
        private void miNauticalMiles_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            UncheckLengths();
            _DisplayUnits = esriUnits.esriNauticalMiles;
            UpdateMeasure();
        }
        private void miYards_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            UncheckLengths();
            _DisplayUnits = esriUnits.esriYards;
            UpdateMeasure();
        }
        private void miFeet_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            UncheckLengths();
            _DisplayUnits = esriUnits.esriFeet;
            UpdateMeasure();
        }
        private void miInches_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            UncheckLengths();
            _DisplayUnits = esriUnits.esriInches;
            UpdateMeasure();
        }

        /// <summary>
        /// Area items change only the area unit. Lengths and perimeters keep their current display
        /// unit.
        /// </summary>
        private void miSqKilometers_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            UncheckAreas();
            _DisplayAreaUnits = AreaUnit.SquareKilometers;
            UpdateMeasure();
        }
        private void miHectares_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            UncheckAreas();
            _DisplayAreaUnits = AreaUnit.Hectares;
            UpdateMeasure();
        }
        private void miSqMeters_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            UncheckAreas();
            _DisplayAreaUnits = AreaUnit.SquareMeters;
            UpdateMeasure();
        }
        private void miAres_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            UncheckAreas();
            _DisplayAreaUnits = AreaUnit.Ares;
            UpdateMeasure();
        }
        private void miSqMiles_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            UncheckAreas();
            _DisplayAreaUnits = AreaUnit.SquareMiles;
            UpdateMeasure();
        }
        private void miAcres_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            UncheckAreas();
            _DisplayAreaUnits = AreaUnit.Acres;
            UpdateMeasure();
        }
        private void miSqFeet_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            UncheckAreas();
            _DisplayAreaUnits = AreaUnit.SquareFeet;
            UpdateMeasure();
        }
        private void miSqYards_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            UncheckAreas();
            _DisplayAreaUnits = AreaUnit.SquareYards;
            UpdateMeasure();
        }
        #endregion Units

        // Clear
        private void btnClear_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ClearResults();
        }

        #endregion Control Events

        #region Map Events

        /// <summary>
        /// Fires when a sketch starts. An empty Polyline or Polygon goes to index 0 for Measure to
        /// grow, and DrawComplete later replaces it with the final geometry.
        /// </summary>
        private void _MeasureDrawObject_DrawBegin(object sender, EventArgs e)
        {
            _pParent.ShowWindow();

            switch (_Mode)
            {
                case MeasureMode.Line:
                    _GeomList.Insert(0, new Polyline());
                    _bRubberBand = true;
                    break;
                case MeasureMode.Poly:
                    _GeomList.Insert(0, new Polygon());
                    _bRubberBand = true;
                    break;
                // Feature clicks add nothing to the list here. The identified geometry arrives
                // later through IdentifyGeometryCallback.
                case MeasureMode.Feature:
                    _bRubberBand = false;
                    break;
            }
        }

        private void _Map_MouseMove(object sender, MouseEventArgs e)
        {
            if (_bRubberBand == false) return;

            // The cursor position is converted to map coordinates and measured as a temporary
            // vertex. Measure removes that vertex again, which gives live readings as the mouse
            // moves.
            MapPoint g = _Map.ScreenToMap(e.GetPosition(_Map));
            Measure(g, false);
        }

        private void _MeasureDrawObject_VertexAdded(object sender, VertexAddedEventArgs e)
        {
            MapPoint g = e.Vertex;
            // Passing true keeps the vertex in the working shape, so later readings build on it.
            Measure(g, true);
        }

        private void _MeasureDrawObject_DrawComplete(object sender, DrawEventArgs e)
        {
            // Cleared before the final update, so mouse moves after completion no longer change
            // the list.
            _bRubberBand = false;

            if (_Mode != MeasureMode.Feature)
            {
                // The working copy built by Measure is swapped for the Draw object's finished
                // geometry. The results and the sum graphic then use exactly the shape the map
                // produced.
                _GeomList.RemoveAt(0);
                _GeomList.Insert(0, e.Geometry);

                if (_bShowSum)
                    AddGraphic(e.Geometry);
                UpdateMeasure();
            }
            else
            {
                // The point itself is not measured. Identify looks for a feature at this point and
                // reports back through the callback.
                MapPoint pt = e.Geometry as MapPoint;
                _ucIdentify.IdentifyGeometry(pt, new IdentifyGeometryCallback(IdentifyGeometryCallback));
            }
        }
        #endregion Map Events

        #region Private Methods

        private void ClearResults()
        {
            // _GeomList is null only when this is called from the constructor.
            if (_GeomList != null) _GeomList.Clear();
            // a line or polygon in progress goes with the list: drop it and start afresh
            if (_bRubberBand) { _bRubberBand = false; _MeasureDrawObject.IsEnabled = false; _MeasureDrawObject.IsEnabled = true; }
            // Graphics are added only while sums are on, so they are removed only in that state.
            if (_bShowSum) ClearGraphics();
            string sMsg = "To measure a distance, draw a line.\n\n";
            sMsg += "To measure an area, click 'Measure An Area'\nthen draw a polygon.\n\n";
            sMsg += "To measure a feature, click 'Measure A Feature'\nthen click a feature.";
            txtResults.Text = sMsg;
        }

        private void UncheckLengths()
        {
        }
        private void UncheckAreas()
        {
        }

        /// <summary>
        /// Adds pt to the last part of the sketch at index 0, recomputes the results, and removes
        /// pt again unless bAddPoint is true. A polyline appends the point. A polygon ring keeps
        /// its first point duplicated at the end, so new points go just before that closing copy.
        /// For example, ring [A, B, A] with cursor C becomes [A, B, C, A] for the update, and
        /// RemoveAt(Count - 2) then restores [A, B, A].
        /// </summary>
        private void Measure(MapPoint pt, bool bAddPoint)
        {
            #region Rubber band hack
            // Relies on DrawBegin having put the sketch at index 0. Any geometry that is not a
            // Polyline is handled as a Polygon.
            Geometry g = _GeomList[0];

            bool bIsLine = (g is Polyline);
            PointCollection ptc;
            if (bIsLine)
            {
                Polyline poly = g as Polyline;
                if (poly.Paths.Count == 0)
                {
                    ptc = new PointCollection();
                    ptc.Add(pt);
                    poly.Paths.Add(ptc);
                }
                else
                {
                    ptc = poly.Paths[poly.Paths.Count - 1];
                    ptc.Add(pt);
                }
            }
            else
            {
                Polygon poly = g as Polygon;
                if (poly.Rings.Count == 0)
                {
                    // The first vertex is added twice so the ring is closed from the start: one
                    // vertex A gives [A, A].
                    ptc = new PointCollection();
                    ptc.Add(pt);
                    ptc.Add(pt);
                    poly.Rings.Add(ptc);
                }
                else
                {
                    ptc = poly.Rings[poly.Rings.Count - 1];
                    ptc.Insert(ptc.Count - 1, pt);
                }
            }
            #endregion Rubber band hack

            UpdateMeasure();

            // A real vertex stays in the shape. A mouse-move point is taken out below.
            if (bAddPoint == true) return;

            #region End Hack
            if (bIsLine)
            {
                Polyline poly = g as Polyline;
                ptc = poly.Paths[poly.Paths.Count - 1];
                // The temporary point was appended at the end of the path, so it is the last
                // element.
                ptc.RemoveAt(ptc.Count - 1);
            }
            else
            {
                Polygon poly = g as Polygon;
                ptc = poly.Rings[poly.Rings.Count - 1];
                // A count of two means this call created the ring as [pt, pt], so both copies go.
                // Otherwise the inserted point sits just before the closing copy.
                if (ptc.Count == 2)
                {
                    ptc.Clear();
                }
                else
                {
                    ptc.RemoveAt(ptc.Count - 2);
                }
            }
            #endregion End Hack
        }

        /// <summary>
        /// Builds the results text from _GeomList. The first entry decides whether lines or
        /// polygons are measured. It supplies the length and area, and for sketches also the last
        /// segment and bearing. With sums on, every later entry of the same kind adds to the
        /// totals; otherwise the loop stops after the first.
        /// </summary>
        private void UpdateMeasure()
        {
            #region Variables
            // An empty list leaves the current text, such as the instructions, in place.
            if (_GeomList.Count == 0) return;

            double dLen = 0.0;
            double dSegment = 0.0;
            string sBearing = "";

            double dArea = 0.0;
            double dSumLen = 0.0;
            double dSumArea = 0.0;

            bool bFirst = true;

            Geometry g0 = null;
            bool bLine = true;
            #endregion Variables

            foreach (Geometry g in _GeomList)
            {
                if (bFirst == true)
                {
                    g0 = g;
                    bLine = (g0 is Polyline);
                }

                // Entries of the other kind are skipped. A polygon left over from an earlier
                // sketch never counts toward a line sum, and the reverse holds too.
                if (!(bLine && g is Polygon) &&
                    !(!bLine && g is Polyline))
                {
                    double dL = 0.0;
                    double dA = 0.0;

                    ObservableCollection<PointCollection> parts;
                    if (bLine)
                    {
                        Polyline poly = g as Polyline;
                        parts = poly.Paths;
                        dL = Euclidian.Length(poly);
                    }
                    else
                    {
                        Polygon poly = g as Polygon;
                        parts = poly.Rings;
                        dL = Euclidian.Length(poly);
                        dA = Euclidian.Area(poly);
                        // Sketched areas are made non-negative with Math.Abs. Feature areas keep
                        // the value Euclidian.Area returns.
                        if (_Mode != MeasureMode.Feature)
                        {
                            dA = Math.Abs(dA);
                        }
                    }

                    dSumLen += dL;
                    dSumArea += dA;

                    if (bFirst == true)
                    {
                        dLen = dL;
                        dArea = dA;

                        // The segment is the last edge drawn. Path [A, B, C] gives nCount 2 and
                        // the segment B to C. Ring [A, B, C, A] also ignores the closing copy and
                        // gives B to C. The dLen check skips shapes with no extent, such as a
                        // one-point path or a fresh ring [A, A].
                        if (_Mode != MeasureMode.Feature && dLen > 0.0)
                        {
                            PointCollection ptc = parts[0];
                            int nCount = ptc.Count - 1;
                            if (!bLine) nCount = ptc.Count - 2;
                            MapPoint ptFirst = ptc[nCount - 1];
                            MapPoint ptLast = ptc[nCount];
                            dSegment = clsGeometryHelper.Distance(ptFirst, ptLast);

                            // A zero-length last segment, for example the cursor resting on the
                            // last vertex, returns before any text is built, so the previous
                            // reading stays on screen.
                            if (dSegment == 0.0) return;
                            sBearing = clsGeometryHelper.Bearing(ptFirst, ptLast);
                        }
                        bFirst = false;
                    }
                    // Without sums only the first matching entry is needed.
                    if (_bShowSum == false) break;
                }
            }

            #region Results Display
            StringBuilder agsMsg = new StringBuilder();
            switch (_Mode)
            {
                case MeasureMode.Line:
                    agsMsg.Append("Line measurement (Planar)");
                    break;
                case MeasureMode.Poly:
                    agsMsg.Append("Area measurement");
                    break;
                case MeasureMode.Feature:
                    if (bLine)
                    {
                        agsMsg.Append("Line feature (Planar)");
                    }
                    else
                    {
                        agsMsg.Append("Polygon feature");
                    }
                    break;
            }
            // Feature mode never computes a segment or bearing, so these lines are left out for
            // features.
            if (_Mode != MeasureMode.Feature)
            {
                agsMsg.Append("\n Segment: ");
                // Every length is converted from map units to the display unit only here. N6
                // formats it with six decimals and group separators.
                agsMsg.Append(_gh.ConvertLinearUnit(dSegment, _MapUnits, _DisplayUnits).ToString("N6"));
                agsMsg.Append(" " + DisplayUnitToString());
                agsMsg.Append("\n Bearing: " + sBearing);
            }
            if (bLine)
            {
                agsMsg.Append("\nLength: ");
                agsMsg.Append(_gh.ConvertLinearUnit(dLen, _MapUnits, _DisplayUnits).ToString("N6"));
                agsMsg.Append(" " + DisplayUnitToString());
                if (_bShowSum)
                {
                    agsMsg.Append("\n\nSum Lengths: ");
                    agsMsg.Append(_gh.ConvertLinearUnit(dSumLen, _MapUnits, _DisplayUnits).ToString("N6"));
                    agsMsg.Append(" " + DisplayUnitToString());
                }
            }
            else
            {
                agsMsg.Append("\nPerimeter: ");
                agsMsg.Append(_gh.ConvertLinearUnit(dLen, _MapUnits, _DisplayUnits).ToString("N6"));
                agsMsg.Append(" " + DisplayUnitToString() + "\nArea: ");
                // Areas are converted from _MapAreaUnits, which Initialize derived from the map
                // units.
                agsMsg.Append(_gh.ConvertAreaUnit(dArea, _MapAreaUnits, _DisplayAreaUnits).ToString("N6"));
                agsMsg.Append(" " + AreaUnitToString());
                if (_bShowSum)
                {
                    agsMsg.Append("\n\nSum Perimeters: ");
                    agsMsg.Append(_gh.ConvertLinearUnit(dSumLen, _MapUnits, _DisplayUnits).ToString("N6"));
                    agsMsg.Append(" " + DisplayUnitToString() + "\nSum Areas: ");
                    agsMsg.Append(_gh.ConvertAreaUnit(dSumArea, _MapAreaUnits, _DisplayAreaUnits).ToString("N6"));
                    agsMsg.Append(" " + AreaUnitToString());
                }
            }
            string sResult = agsMsg.ToString();
            #endregion Results Display

            txtResults.Text = sResult;
        }

        private void UpdatePoint(MapPoint pt)
        {
            string sPtMeasure = "Point feature\n";
            // Point coordinates are converted like lengths but use the default number format
            // rather than N6.
            sPtMeasure += "X: " + _gh.ConvertLinearUnit(pt.X, _MapUnits, _DisplayUnits);
            sPtMeasure += " " + DisplayUnitToString() + "\n";
            sPtMeasure += "Y: " + _gh.ConvertLinearUnit(pt.Y, _MapUnits, _DisplayUnits);
            sPtMeasure += " " + DisplayUnitToString();
            txtResults.Text = sPtMeasure;
        }

        /// <summary>
        /// Returns an empty string for any unit not listed, so the value is followed only by a
        /// space.
        /// </summary>
        private string DisplayUnitToString()
        {
            string sDisplayUnits = "";

            switch (_DisplayUnits)
            {
                case esriUnits.esriCentimeters:
                    sDisplayUnits = "Centimeters";
                    break;
                case esriUnits.esriDecimeters:
                    sDisplayUnits = "Decimeters";
                    break;
                case esriUnits.esriFeet:
                    sDisplayUnits = "Feet";
                    break;
                case esriUnits.esriInches:
                    sDisplayUnits = "Inches";
                    break;
                case esriUnits.esriKilometers:
                    sDisplayUnits = "Kilometers";
                    break;
                case esriUnits.esriMeters:
                    sDisplayUnits = "Meters";
                    break;
                case esriUnits.esriMiles:
                    sDisplayUnits = "Miles";
                    break;
                case esriUnits.esriMillimeters:
                    sDisplayUnits = "Millimeters";
                    break;
                case esriUnits.esriNauticalMiles:
                    sDisplayUnits = "Nautical Miles";
                    break;
                case esriUnits.esriYards:
                    sDisplayUnits = "Yards";
                    break;
            }

            return sDisplayUnits;
        }

        /// <summary>
        /// Covers more area units than the menu offers. Any unit not listed gives an empty string.
        /// </summary>
        private string AreaUnitToString()
        {
            string sAreaUnits = "";

            switch (_DisplayAreaUnits)
            {
                case AreaUnit.Acres:
                    sAreaUnits = "Acres";
                    break;
                case AreaUnit.Ares:
                    sAreaUnits = "Ares";
                    break;
                case AreaUnit.Hectares:
                    sAreaUnits = "Hectares";
                    break;
                case AreaUnit.SquareCentimeters:
                    sAreaUnits = "Square Centimeters";
                    break;
                case AreaUnit.SquareDecimeters:
                    sAreaUnits = "Square Decimeters";
                    break;
                case AreaUnit.SquareFeet:
                    sAreaUnits = "Square Feet";
                    break;
                case AreaUnit.SquareInches:
                    sAreaUnits = "Square Inches";
                    break;
                case AreaUnit.SquareKilometers:
                    sAreaUnits = "Square Kilometers";
                    break;
                case AreaUnit.SquareMeters:
                    sAreaUnits = "Square Meters";
                    break;
                case AreaUnit.SquareMiles:
                    sAreaUnits = "Square Miles";
                    break;
                case AreaUnit.SquareMillimeters:
                    sAreaUnits = "Square Millimeters";
                    break;
                case AreaUnit.SquareYards:
                    sAreaUnits = "Square Yards";
                    break;
            }

            return sAreaUnits;
        }

        /// <summary>
        /// Draws a finished sketch in red at width 2. Lines get a stroke, and polygons get an
        /// outline with a transparent fill so that features underneath stay visible.
        /// </summary>
        private void AddGraphic(Geometry geom)
        {
            Brush b = new SolidColorBrush(Colors.Red);
            Symbol s = null;

            if (geom is Polyline)
            {
                SimpleLineSymbol lineSymbol = new SimpleLineSymbol();
                lineSymbol.Color = b;
                lineSymbol.Width = 2;
                s = lineSymbol;
            }
            else
            {
                SimpleFillSymbol fillSymbol = new SimpleFillSymbol();
                fillSymbol.Fill = new SolidColorBrush(Colors.Transparent);
                fillSymbol.BorderBrush = b;
                fillSymbol.BorderThickness = 2;
                s = fillSymbol;
            }

            Graphic g = new Graphic();
            g.Geometry = geom;
            g.Symbol = s;

            // Store the Tag
            g.Attributes[sTag] = 1;
            // The tag set just above is what lets ClearGraphics tell these graphics apart from
            // query results on the same layer.
            _gSumLayer.Graphics.Add(g);
        }

        /// <summary>
        /// Removes only this panel's tagged graphics from the shared layer and leaves all others in
        /// place.
        /// </summary>
        private void ClearGraphics()
        {
            // Create a collection of graphics to delete
            List<Graphic> gDelete = new List<Graphic>();

            // Loop through all graphics in the GraphicsLayer to check for "Tag"
			foreach (Graphic g in _gSumLayer.Graphics)
            {
                // If the "Tag" is present in attributes, put it in the delete list
                if (g.Attributes.ContainsKey(sTag))
                {
                    gDelete.Add(g);
                }
            }

            // Loop through all of the graphics in the delete list
            foreach (Graphic g in gDelete)
            {
                // Removal happens after the scan, because changing the collection while the first
                // loop enumerates it would break that loop.
                _gSumLayer.Graphics.Remove(g);
            }
        }

        #endregion Private Methods
    }
}
