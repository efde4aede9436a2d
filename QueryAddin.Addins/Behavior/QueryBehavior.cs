/*
 * Attaches to the map as an exported behavior and publishes itself through the static Current
 * property, along with a shared identify control and a results graphics layer. On attach it adds
 * that hidden layer, creates the query helper and listens to the map's layers. When the layers
 * first initialize, it sets up the helper collection and points the geometry helper at a geometry
 * service beside the first dynamic map service. It then starts the query helper, whose completion
 * event sets IsInitialized and raises Initialized, which the query commands wait for. Later layer
 * changes refresh the helper and raise LayersUpdated.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Interactivity;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Extensibility;
using ESRI.ArcGIS.Client.Geometry;
using ESRI.ArcGIS.Client.Symbols;
using MapHelpers;
using System;

namespace QueryAddin
{
    [DisplayName("Query Behavior")]
    [Export(typeof(Behavior<Map>))]
    public class QueryBehavior : Behavior<Map>
    {
        /// <summary>
        /// Static, so the last attached instance replaces any earlier one for every command that
        /// reads it.
        /// </summary>
        public static QueryBehavior Current { get; private set; }

        public static GraphicsLayer ResultsLayer { get; private set; }
        public static ucIdentify IdentifyEngine { get; private set; }

        public bool IsInitialized{ get; private set; }

        clsQueryHelper _qHelper;

        #region custom events

        public event EventHandler<EventArgs> Initialized;
        public event EventHandler<EventArgs> LayersUpdated;

        #endregion

        #region behavior overrides

        protected override void OnAttached()
        {
            // store a reference to this QueryBehavior via the Current property
            base.OnAttached();
            Current = this;
            IsInitialized = false;

            IdentifyEngine = new ucIdentify();

            // setup the ResultsLayer for final map display
            Map MyMap = MapApplication.Current.Map;
            LayerCollection MyLayers = MyMap.Layers;
            ResultsLayer = new GraphicsLayer();
            ResultsLayer.ID = "QueryAddinResultsLayer";

            SimpleRenderer MyRenderer = new SimpleRenderer();
            MyRenderer.Symbol = new SimpleMarkerSymbol();
            ResultsLayer.RendererTakesPrecedence = false;
            ResultsLayer.Visible = true;
            LayerProperties.SetIsVisibleInMapContents(ResultsLayer, false);
            LayerProperties.SetIsPopupEnabled(ResultsLayer, false);

            // Added before the CollectionChanged subscription below, so this add does not reach
            // UpdateLayers.
            MyLayers.Add(ResultsLayer);

            _qHelper = new clsQueryHelper();
            _qHelper.QueryHelperInitialized += QueryHelperInitialized;
            _qHelper.QueryHelperUpdated += QueryHelperUpdated;

            MyLayers.LayersInitialized += MyLayers_LayersInitialized;
            MyLayers.CollectionChanged += MyLayers_CollectionChanged;
        }

        #endregion

        #region layers events

        void MyLayers_LayersInitialized(object sender, EventArgs args)
        {
            // Returns at once after the query helper has reported completion, so later calls do
            // not repeat the setup.
            if (IsInitialized)
                return;

            Map MyMap = MapApplication.Current.Map;
            clsHelperCollection.InitializeHelpers();
            clsCommonHelper CommonHelper = clsHelperCollection.CommonHelper;
            clsHelperCollection.MapUnits = CommonHelper.GetMapUnits(MyMap);

            ArcGISDynamicMapServiceLayer MapLayer = null;

            foreach (Layer MyLayer in MyMap.Layers)
            {
                if (MyLayer is ArcGISDynamicMapServiceLayer)
                {
                    MapLayer = (ArcGISDynamicMapServiceLayer)MyLayer;
                    break;
                }
            }

            // Without any dynamic map service layer, setup stops here, IsInitialized stays false
            // and QueryCommand.CanExecute keeps returning false.
            if (MapLayer == null)
                return;

            string sGeoMapServerUrl = MapLayer.Url; // this is the URL of the first dynamic map service in the map
            // 8 is the length of "ervices/", so the cut keeps everything through "services/":
            // ".../rest/services/Foo/MapServer" becomes
            // ".../rest/services/Utilities/Geometry/GeometryServer".
            int iFoundServices = sGeoMapServerUrl.IndexOf("ervices/");
            sGeoMapServerUrl = sGeoMapServerUrl.Substring(0, iFoundServices + 8);
            sGeoMapServerUrl += "Utilities/Geometry/GeometryServer";

            clsGeometryHelper MyGeometryHelper = clsHelperCollection.GeometryHelper;

            if (!MyGeometryHelper.Initialized)
                MyGeometryHelper.Initialize(sGeoMapServerUrl);

            // IsInitialized is set only when the helper raises QueryHelperInitialized, not here.
            _qHelper.Init(MyMap);
        }

        void MyLayers_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            _qHelper.UpdateLayers();
        }

        #endregion

        #region QueryHelper events

        void QueryHelperInitialized(object sender, EventArgs e)
        {
            IsInitialized = true;
            if (Initialized != null)
                Initialized(this, new EventArgs());
        }

        void QueryHelperUpdated(object sender, EventArgs e)
        {
            if (LayersUpdated != null)
                LayersUpdated(this, new EventArgs());
        }

        #endregion
    }
}
