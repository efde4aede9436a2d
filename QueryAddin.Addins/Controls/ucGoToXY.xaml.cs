/*
 * Lets the user type a coordinate pair in map units, decimal degrees or degrees-minutes-seconds,
 * then pan, zoom, flash or drop a marker at that spot on the map. Each action button stores its
 * choice in _Operation and calls GetEntry. If the typed point matches the current result, the
 * action runs at once. Otherwise GetEntry starts an asynchronous projection and returns false, and
 * the projection callback fills in the missing half of a GoToResult, lists it first in the results
 * menu and then runs the pending action through CompleteOperation. Entry units and the DMS flag
 * are shared state read by parsing, header formatting and labelling, so changing units rebuilds
 * the text of every stored result. Initialize must run before the map actions can work.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Geometry;
using ESRI.ArcGIS.Client.Symbols;
using MapHelpers;
using ESRI.ArcGIS.Client.Tasks;
using System.Windows.Input;

namespace QueryAddin
{
    public partial class ucGoToXY : UserControl
    {
        /// <summary>
        /// Attribute name and value stamped on every graphic this control adds, so btnClear_Click
        /// removes only these from a layer that may hold other graphics.
        /// </summary>
        const string sGraphicField = "ResultID";
        const string sGraphicValue = "GoToXY";
        /// <summary>
        /// Set at the end of Initialize, so later calls return early and do not attach the geometry
        /// helper handlers a second time.
        /// </summary>
        bool _bInitialized;
        Map _Map;
        GraphicsLayer _ResultsLayer;
        MapHelpers.IParentWindow _pParent;
        /// <summary>
        /// _MapUnits is the map's own unit; _EntryUnits is either that or decimal degrees, and
        /// together with _bDMS it decides how typed text is parsed and how results are shown.
        /// </summary>
        esriUnits _MapUnits;
        esriUnits _EntryUnits;
        bool _bDMS;
        clsGeometryHelper _gh;
        /// <summary>
        /// The last point entered or picked from the results menu; GetEntry compares new input
        /// against it to avoid projecting the same coordinates again.
        /// </summary>
        GoToResult _CurrentResult;
        /// <summary>
        /// Kept in a field because, when projection is needed, the action runs later from the
        /// asynchronous callback rather than from the button handler.
        /// </summary>
        EntryOperation _Operation;

        public ucGoToXY()
        {
            // Only the buttons, unit menu items and Enter keys are wired here; state that needs
            // the map waits for Initialize.
            InitializeComponent();
            this.btnPan.Click += new RoutedEventHandler(btnPan_Click);
            this.btnZoom.Click += new RoutedEventHandler(btnZoom_Click);
            this.btnFlash.Click += new RoutedEventHandler(btnFlash_Click);
            this.btnMarker.Click += new RoutedEventHandler(btnMarker_Click);
            this.btnMarkerXY.Click += new RoutedEventHandler(btnMarkerXY_Click);
            this.btnBalloon.Click += new RoutedEventHandler(btnBalloon_Click);
            this.btnClear.Click += new RoutedEventHandler(btnClear_Click);
            this.btnClearResults.Click += new RoutedEventHandler(btnClearResults_Click);
            // Units
            this.miMapUnits.Click += new RoutedEventHandler(miMapUnits_Click);
            this.miDD.Click += new RoutedEventHandler(miDD_Click);
            this.miDMS.Click += new RoutedEventHandler(miDMS_Click);
            // Text Box
            this.txtX.KeyUp += new KeyEventHandler(txtX_KeyUp);
            this.txtY.KeyUp += new KeyEventHandler(txtY_KeyUp);
        }

        // Public Functions
        public void Initialize(Map MyMap, GraphicsLayer MyGraphicsLayer, MapHelpers.IParentWindow pParent)
        {
            // Repeat calls do nothing, so the first map, layer and parent stay in use.
            if (_bInitialized) { return; }

            _Map = MyMap;
            _ResultsLayer = MyGraphicsLayer;
            _pParent = pParent;
            _MapUnits = MapHelpers.clsHelperCollection.MapUnits;
            _EntryUnits = _MapUnits;
            // The menu label names meters or feet when the map uses them; any other unit gets a
            // generic label.
            if (_MapUnits == esriUnits.esriMeters)
            {
                this.miMapUnits.Header = "Meters";
            }
            else if (_MapUnits == esriUnits.esriFeet)
            {
                this.miMapUnits.Header = "Feet";
            }
            else
            {
                this.miMapUnits.Header = "Map Units";
            }
            // Prepare geometry helper
            string url = clsHelperCollection.GeometryHelper.Url;
            _gh = new clsGeometryHelper();
            _gh.Initialize(url);
            // Projection results arrive through events rather than return values, so the handlers
            // are attached before any ProjectPointAsync call.
            _gh.ProjectPointCompleted += new EventHandler<GeometryResultArgs>(_gh_ProjectPointCompleted);
            _gh.Failed += new EventHandler<HelperFailedArgs>(_gh_Failed);
            _CurrentResult = null;
            // Last so the initial state is lat/long
            miDMS_Click(null, null);
            _bInitialized = true;
        }

        // Event Handlers
        void btnPan_Click(object sender, RoutedEventArgs e)
        {
            // Every action button follows this pattern: record the action, then run it now only if
            // GetEntry says the point is already known.
            _Operation = EntryOperation.Pan;
            if (GetEntry())
            {
                CompleteOperation();
            }
        }

        void btnZoom_Click(object sender, RoutedEventArgs e)
        {
            _Operation = EntryOperation.Zoom;
            if (GetEntry())
            {
                CompleteOperation();
            }
        }

        void btnFlash_Click(object sender, RoutedEventArgs e)
        {
            _Operation = EntryOperation.Flash;
            if (GetEntry())
            {
                CompleteOperation();
            }
        }

        void btnMarker_Click(object sender, RoutedEventArgs e)
        {
            _Operation = EntryOperation.Marker;
            if (GetEntry())
            {
                CompleteOperation();
            }
        }

        void btnMarkerXY_Click(object sender, RoutedEventArgs e)
        {
            _Operation = EntryOperation.MarkerXY;
            if (GetEntry())
            {
                CompleteOperation();
            }
        }

        void btnBalloon_Click(object sender, RoutedEventArgs e)
        {
            _Operation = EntryOperation.Balloon;
            if (GetEntry())
            {
                CompleteOperation();
            }
        }

        void btnClear_Click(object sender, RoutedEventArgs e)
        {
            // Matches are collected first and removed after the loop, because removing from
            // Graphics while enumerating it would break the enumeration.
            System.Collections.Generic.List<Graphic> GraphicsToDelete = new System.Collections.Generic.List<Graphic>();
            foreach (Graphic g in _ResultsLayer.Graphics)
            {
                if (g.Attributes.ContainsKey(sGraphicField))
                {
                    if (g.Attributes[sGraphicField].ToString() == sGraphicValue)
                    {
                        GraphicsToDelete.Add(g);
                    }
                }
            }
            foreach (Graphic g in GraphicsToDelete)
            {
                _ResultsLayer.Graphics.Remove(g);
            }
        }

        void btnResults_Click(object sender, RoutedEventArgs e)
        {
            // With no stored results the menu is not opened.
            if (this.cmResults.Items.Count == 0) { return; }
            this.cmResults.IsOpen = true;
        }

        void btnClearResults_Click(object sender, RoutedEventArgs e)
        {
            // Clearing _CurrentResult also means the next entry is always projected again.
            _CurrentResult = null;
            this.cmResults.Items.Clear();
            this.txtX.Text = "";
            this.txtY.Text = "";
        }

        void btnUnits_Click(object sender, RoutedEventArgs e)
        {
            this.cmUnits.IsOpen = true;
        }

        void miMapUnits_Click(object sender, RoutedEventArgs e)
        {
            // Each unit choice clears the boxes, since text typed in the old units would be
            // misread, and reformats stored result headers for the new units.
            _EntryUnits = _MapUnits;
            _bDMS = false;
            UpdateResults(true);
        }

        void miDD_Click(object sender, RoutedEventArgs e)
        {
            _EntryUnits = esriUnits.esriDecimalDegrees;
            _bDMS = false;
            UpdateResults(true);
        }

        void miDMS_Click(object sender, RoutedEventArgs e)
        {
            _EntryUnits = esriUnits.esriDecimalDegrees;
            _bDMS = true;
            UpdateResults(true);
        }

        void txtX_KeyUp(object sender, KeyEventArgs e)
        {
            // Enter in either box acts like the Pan button.
            if (e.Key != Key.Enter) { return; }
            this.btnPan_Click(null, null);
        }

        void txtY_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter) { return; }
            this.btnPan_Click(null, null);
        }

        void miResult_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = (MenuItem)sender;
            // The menu item's Header holds the GoToResult itself, and its ToString supplies the
            // text shown.
            _CurrentResult = (GoToResult)mi.Header;
            // Copies the result's header into the text boxes, so a later button press can match
            // _CurrentResult and skip projection.
            UpdateResults(false);
            // Flashes the stored map point directly, with no projection.
            clsQueryHelper.Flash(_CurrentResult.ptMap, true);
        }

        // Geometry Helper event handlers
        void _gh_ProjectPointCompleted(object sender, GeometryResultArgs e)
        {
            // Fill in whichever point is still missing
            MapPoint ptProjected = (MapPoint)e.Geometry;
            // GetEntry leaves null exactly the half it needs, so a null ptDD means the entry was
            // in map units and this projection produced the geographic point; otherwise it
            // produced the map point.
            if (_CurrentResult.ptDD == null)
            {
                _CurrentResult.ptDD = ptProjected;
            }
            else
            {
                _CurrentResult.ptMap = ptProjected;
            }
            SetHeader(_CurrentResult);
            MenuItem mi = new MenuItem();
            mi.Header = _CurrentResult;
            mi.Click += new RoutedEventHandler(miResult_Click);
            // Inserted at position 0 so the newest result is listed first.
            this.cmResults.Items.Insert(0, mi);
            UpdateResults(false);
            // Runs the action that GetEntry deferred while projection was pending.
            CompleteOperation();
        }

        void _gh_Failed(object sender, HelperFailedArgs e)
        {
            _CurrentResult = null;                          // Half filled: no point to compare or use
            string message = "Geometry operation failed:\n" + e.Error.Message;
            MessageBox.Show(message, "GoTo", MessageBoxButton.OK);
        }

        private bool GetEntry()
        {
            MapPoint Pt = null;

            // An empty box makes the press do nothing, with no message.
            if ((txtX.Text == "") || (txtY.Text == "")) { return false; }

            // Input depends on the units they were entered in
            bool bDegrees = (_EntryUnits == esriUnits.esriDecimalDegrees);
            // Each value is parsed according to _bDMS; NaN marks an entry that could not be read.
            double dX = GetEntryAsDouble(txtX);
            if (double.IsNaN(dX))
            {
                MessageBox.Show("Invalid X or Longitude value");
                return false;
            }
            double dY = GetEntryAsDouble(txtY);
            if (double.IsNaN(dY))
            {
                MessageBox.Show("Invalid Y or Latitude value");
                return false;
            }
            Pt = new MapPoint(dX, dY);
            // Do not recalc the same point
            MapPoint ptCmp;
            if (_CurrentResult != null)
            {
                // Compares in the units of the entry: degrees against ptDD, otherwise against
                // ptMap; equality is exact, so any change in the typed digits triggers a new
                // projection.
                if (bDegrees)
                {
                    ptCmp = _CurrentResult.ptDD;
                }
                else
                {
                    ptCmp = _CurrentResult.ptMap;
                }
                if ((ptCmp.X == Pt.X) && (ptCmp.Y == Pt.Y))
                {
                    return true; // Go ahead and do the opreation
                }
            }
            // Otherwise we will do the operation from the async call
            _CurrentResult = new GoToResult();
            SpatialReference sr = new SpatialReference();
            // Fixed geographic reference, identified by WKID, used as the degrees side of every
            // projection.
            sr.WKID = 4269;
            SpatialReference srTo;
            // Degree entries project from geographic to map coordinates; map-unit entries project
            // the other way.
            if (bDegrees)
            {
                Pt.SpatialReference = sr;
                _CurrentResult.ptDD = Pt;
                _CurrentResult.ptMap = null;
                srTo = _Map.SpatialReference;
            }
            else
            {
                Pt.SpatialReference = _Map.SpatialReference;
                _CurrentResult.ptMap = Pt;
                _CurrentResult.ptDD = null;
                srTo = sr;
            }
            _gh.ProjectPointAsync(Pt, srTo, null);
            // False tells the caller not to act yet; _gh_ProjectPointCompleted calls
            // CompleteOperation once the point is known.
            return false;
        }

        private void UpdateResults(bool bUnitsChanged)
        {
            string[] s;
            if (bUnitsChanged == false)
            {
                // Assumes the first two space-separated parts of the header are X and Y, in the
                // order SetHeader writes them.
                s = _CurrentResult.Header.Split(' ');
                txtX.Text = s[0];
                txtY.Text = s[1];
                return;
            }
            this.txtX.Text = "";
            this.txtY.Text = "";
            bool bDegrees = (_EntryUnits == esriUnits.esriDecimalDegrees);
            // Header
            string sTitle = "Go To XY (";
            // DMS is checked first because DMS entry also sets _EntryUnits to decimal degrees.
            if (_bDMS)
            {
                sTitle += "Degrees Minutes Seconds)";
            }
            else if (bDegrees)
            {
                sTitle += "Decimal Degrees)";
            }
            else
            {
                sTitle += this.miMapUnits.Header.ToString() + ")";
            }
            _pParent.SetTitle(sTitle);
            // Labels
            if (bDegrees)
            {
                this.lblX.Content = "Long:";
                this.lblY.Content = "Lat:";
            }
            else
            {
                this.lblX.Content = "X:";
                this.lblY.Content = "Y:";
            }
            // Modify result headers if required
            System.Collections.Generic.List<GoToResult> GTResults = new System.Collections.Generic.List<GoToResult>();
            foreach (MenuItem m in this.cmResults.Items)
            {
                GoToResult gtr = (GoToResult)m.Header;
                SetHeader(gtr);
                GTResults.Add(gtr);
            }
            this.cmResults.Items.Clear();
            foreach (GoToResult gtr in GTResults)
            {
                MenuItem m = new MenuItem();
                m.Header = gtr;
                m.Click += new RoutedEventHandler(miResult_Click);
                this.cmResults.Items.Add(m);
            }
        }

        // Utility
        private double GetEntryAsDouble(TextBox txt)
        {
            // NaN stays in place when parsing throws, giving callers a single failure signal.
            double d = double.NaN;
            if (_bDMS)
            {
                d = _gh.FromDMS(txt.Text);
            }
            else
            {
                try
                {
                    d = Convert.ToDouble(txt.Text);
                }
                catch
                {
                }
            }
            return d;
        }

        private void SetHeader(GoToResult gtResult)
        {
            MapPoint pt;
            bool bDegrees = (_EntryUnits == esriUnits.esriDecimalDegrees);
            // Degree results show as DMS or with three decimals, for example -77.0365 becomes
            // -77.037; map-unit results always use three decimals.
            if (bDegrees)
            {
                pt = gtResult.ptDD;
                if (_bDMS)
                {
                    gtResult.Header = _gh.ToDMS(pt.X, true) + " " + _gh.ToDMS(pt.Y, false);
                }
                else
                {
                    gtResult.Header = pt.X.ToString("N3") + " " + pt.Y.ToString("N3");
                }
            }
            else
            {
                pt = gtResult.ptMap;
                gtResult.Header = pt.X.ToString("N3") + " " + pt.Y.ToString("N3");
            }
        }

        private void CompleteOperation()
        {
            // Returns without acting when a failed projection has cleared the result.
            if (_CurrentResult == null) { return; }
            // Do whatever is required with the point
            Graphic g = null;
            // Pan, Zoom and Flash act on the map view; the marker variants differ only in the
            // symbol taken from the control's resources.
            switch (_Operation)
            {
                case EntryOperation.Pan:
                    clsQueryHelper.Pan(_CurrentResult.ptMap, true);
                    break;
                case EntryOperation.Zoom:
                    clsQueryHelper.Zoom(_CurrentResult.ptMap, true);
                    break;
                case EntryOperation.Flash:
                    clsQueryHelper.Flash(_CurrentResult.ptMap, true);
                    break;
                case EntryOperation.Marker:
                    g = new Graphic();
                    g.Symbol = (Symbol)this.Resources["ResultMarkerSymbol"];
                    break;
                case EntryOperation.MarkerXY:
                    g = new Graphic();
                    g.Symbol = (Symbol)this.Resources["ResultXYMarkerSymbol"];
                    break;
                case EntryOperation.Balloon:
                    g = new Graphic();
                    g.Symbol = (Symbol)this.Resources["ResultBalloonMarkerSymbol"];
                    break;
            }
            if (g != null)
            {
                g.Geometry = _CurrentResult.ptMap.Clone();
                // The tag lets btnClear_Click find this graphic, and VALUE carries the header text
                // shown for the point.
                g.Attributes[sGraphicField] = sGraphicValue;
                g.Attributes["VALUE"] = _CurrentResult.Header;
                _ResultsLayer.Graphics.Add(g);
            }
        }

        /// <summary>
        /// One location held in both map and geographic coordinates, plus its display text;
        /// ToString returns Header so a MenuItem whose Header is this object shows that text.
        /// </summary>
        private class GoToResult
        {
            public MapPoint ptMap;
            public MapPoint ptDD;
            public string Header;
            public override string ToString()
            {
                return Header;
            }

        }

        private enum EntryOperation
        {
            Pan,
            Zoom,
            Flash,
            Marker,
            MarkerXY,
            Balloon
        }

    }
}
