// Stand-in for the layers and graphics of ESRI.ArcGIS.Client (ArcGIS client API). Map service
// layers read their sublayers, tables and units from the map server stand-in (MapServer.cs).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using ESRI.ArcGIS.Client.FeatureService;
using ESRI.ArcGIS.Client.Symbols;

namespace ESRI.ArcGIS.Client
{
    public class Graphic
    {
        public Geometry.Geometry Geometry { get; set; }
        public Symbol Symbol { get; set; }
        public IDictionary<string, object> Attributes { get; } = new Dictionary<string, object>();
    }

    public class LayerInfo
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public bool DefaultVisibility { get; set; }
        public double MinScale { get; set; }
        public double MaxScale { get; set; }
        public int[] SubLayerIds { get; set; }
    }

    public class Table
    {
        public int ID { get; set; }
        public string Name { get; set; }
    }

    public class SimpleRenderer
    {
        public Symbol Symbol { get; set; }
    }

    public class Layer : DependencyObject
    {
        public string ID { get; set; }
        public string DisplayName { get; set; }
        public bool Visible { get; set; } = true;
        public double MinimumResolution { get; set; }   // 0: no limit
        public double MaximumResolution { get; set; }   // 0: no limit
        public bool IsInitialized { get; private set; }

        public event EventHandler Initialized;

        public virtual void Initialize()
        {
            IsInitialized = true;
            if (Initialized != null)
                Initialized(this, EventArgs.Empty);
        }
    }

    public class LayerCollection : ObservableCollection<Layer>
    {
        private bool _bLayersInitialized;

        // raised once, when every layer in the collection is initialized
        public event EventHandler LayersInitialized;

        protected override void InsertItem(int index, Layer item)
        {
            base.InsertItem(index, item);
            item.Initialized += Layer_Initialized;
        }

        private void Layer_Initialized(object sender, EventArgs e)
        {
            if (_bLayersInitialized || this.Any(l => !l.IsInitialized))
                return;
            _bLayersInitialized = true;
            if (LayersInitialized != null)
                LayersInitialized(this, EventArgs.Empty);
        }
    }

    public class GraphicCollection : ObservableCollection<Graphic>
    {
        internal void Reset()
        {
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }

    public class GraphicsLayer : Layer
    {
        public GraphicCollection Graphics { get; } = new GraphicCollection();
        public bool RendererTakesPrecedence { get; set; }

        // tells whatever watches the graphics that they changed
        public void Refresh()
        {
            Graphics.Reset();
        }
    }

    public class GroupLayer : Layer
    {
        public LayerCollection ChildLayers { get; } = new LayerCollection();
    }

    public class ArcGISDynamicMapServiceLayer : Layer
    {
        public string Url { get; set; }
        public string Units { get; set; }                 // as "esriFeet"
        public LayerInfo[] Layers { get; set; }
        public Table[] Tables { get; set; }
        public int[] VisibleLayers { get; set; }          // null: the service's default visibility

        public override void Initialize()
        {
            MapService svc = MapServer.Resolve(Url, out int iLayerId);
            // An unknown URL still initializes here, with empty Layers and Tables and null Units.
            // The real layer instead raises InitializationFailed after its request fails.
            List<ServiceLayer> lst = svc == null ? new List<ServiceLayer>() : svc.Layers;
            Units = svc == null ? null : svc.Units;
            Layers = lst.Where(l => l.Type != "Table").Select(l => new LayerInfo
            {
                ID = l.Id,
                Name = l.Name,
                DefaultVisibility = l.DefaultVisibility,
                MinScale = l.MinScale,
                MaxScale = l.MaxScale,
                SubLayerIds = l.SubLayerIds
            }).ToArray();
            Tables = lst.Where(l => l.Type == "Table").Select(l => new Table { ID = l.Id, Name = l.Name }).ToArray();
            base.Initialize();
        }

        // details of every sublayer and table of the service, by id
        public void GetAllDetails(Action<IDictionary<int, FeatureLayerInfo>, Exception> callback)
        {
            // The callback runs before GetAllDetails returns. The real layer answers only after a
            // web request completes.
            MapService svc = MapServer.Resolve(Url, out int iLayerId);
            if (svc == null)
            {
                callback(null, new InvalidOperationException("Service not found: " + Url));
                return;
            }
            callback(svc.Layers.ToDictionary(l => l.Id, l => (FeatureLayerInfo)l), null);
        }
    }

    public class ArcGISTiledMapServiceLayer : Layer
    {
        public string Units { get; set; }
    }

    /// <summary>
    /// Unlike the real FeatureLayer, which derives from GraphicsLayer and loads its features as
    /// graphics, this one holds only the sublayer's info.
    /// </summary>
    public class FeatureLayer : Layer
    {
        public string Url { get; set; }                   // .../FeatureServer/N
        public FeatureLayerInfo LayerInfo { get; private set; }

        public override void Initialize()
        {
            MapService svc = MapServer.Resolve(Url, out int iLayerId);
            LayerInfo = svc == null ? null : svc.Layers.FirstOrDefault(l => l.Id == iLayerId);
            base.Initialize();
        }
    }
}
