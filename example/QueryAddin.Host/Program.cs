// Host example: does the map viewer's part and no more. It registers a small demo service with the
// map server stand-in, shows a window with a map, sets MapApplication.Current, attaches the add-in's
// behaviours and puts every command the add-in exports on a toolbar button. WPF: opens on Windows only.
using System;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Media;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Extensibility;
using ESRI.ArcGIS.Client.FeatureService;
using ESRI.ArcGIS.Client.Geometry;
using Geometry = ESRI.ArcGIS.Client.Geometry.Geometry;
using PointCollection = ESRI.ArcGIS.Client.Geometry.PointCollection;

namespace QueryAddin.Host
{
    public static class Program
    {
        // the services live in process (MapServer stand-in); the URL only names them
        const string sServiceUrl = "http://localhost/arcgis/rest/services/Demo";

        /// <summary>
        /// WPF builds windows and controls only on a single-threaded apartment thread, so without
        /// this attribute creating the window throws.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            Application app = new Application();
            // The service is registered before any layer exists. When a layer initializes it
            // resolves its URL through MapServer and must find the service there; an unknown URL
            // would leave the map layer with no sublayers and the feature layer with a null
            // LayerInfo.
            RegisterDemoService();

            Map map = new Map { SpatialReference = new SpatialReference(102100), Background = Brushes.White };
            // The extent is a 4000 m square in the service's own reference, 102100. Every demo
            // feature lies inside it: the farthest parcel spans x -8237500 to -8236700 and y
            // 4968500 to 4969300, below the extent's maxima of -8236000 and 4970000.
            map.Extent = new Envelope(-8240000, 4966000, -8236000, 4970000) { SpatialReference = map.SpatialReference };
            // Resolve strips the /MapServer suffix, so this URL names the whole Demo service. The
            // wells URL below ends in 1, which Resolve reads as the sublayer id, matching the
            // Wells layer registered with Id 1.
            ArcGISDynamicMapServiceLayer demo = new ArcGISDynamicMapServiceLayer { ID = "Demo", DisplayName = "Demo", Url = sServiceUrl + "/MapServer" };
            demo.SetValue(MapApplication.LayerNameProperty, "Demo");
            FeatureLayer wells = new FeatureLayer { ID = "Wells", DisplayName = "Wells", Url = sServiceUrl + "/FeatureServer/1" };
            wells.SetValue(MapApplication.LayerNameProperty, "Wells");
            map.Layers.Add(demo);
            map.Layers.Add(wells);
            // Current is set before the container below creates and attaches the exports, so any
            // export that reads it meets this map.
            MapApplication.Current = new MapApplication { Map = map };

            // the add-in's exports: behaviours first (QueryBehavior, then ToolBehavior), then the commands, bound before the map loads
            CompositionContainer container = new CompositionContainer(new AssemblyCatalog(typeof(QueryBehavior).Assembly));
            // OrderBy is stable: QueryBehavior sorts with key 0 and all other behaviours with key
            // 1, so the others keep the order the container returns them in.
            foreach (Behavior<Map> behavior in container.GetExportedValues<Behavior<Map>>().OrderBy(b => b is QueryBehavior ? 0 : 1))
                behavior.Attach(map);
            ToolBar bar = new ToolBar();
            foreach (ICommand cmd in container.GetExportedValues<ICommand>())
            {
                // Every exported command class needs a DisplayName attribute. Without one,
                // GetCustomAttribute gives null and name.Name throws out of Main.
                DisplayNameAttribute name = (DisplayNameAttribute)Attribute.GetCustomAttribute(cmd.GetType(), typeof(DisplayNameAttribute));
                bar.Items.Add(new Button { Content = name.Name, Command = cmd });
            }

            DockPanel panel = new DockPanel();
            DockPanel.SetDock(bar, Dock.Top);
            panel.Children.Add(bar);
            panel.Children.Add(map);
            app.Run(new Window { Title = "Query Add-in", Width = 1000, Height = 700, Content = panel });
        }

        // parcels (polygons with a coded-value domain and type ids), wells (points) and a table of owners related to the parcels
        static void RegisterDemoService()
        {
            // Identify reports the PARCELID value as a parcel's display value. USECODE holds the
            // type id that selects one of the FeatureTypes below, with 1 for Single Family and 2
            // for Retail.
            ServiceLayer parcels = new ServiceLayer { Id = 0, Name = "Parcels", DisplayField = "PARCELID", TypeIdField = "USECODE" };
            parcels.Fields.Add(new Field { Name = "OBJECTID", Alias = "Object ID", Type = Field.FieldType.OID });
            parcels.Fields.Add(new Field { Name = "PARCELID", Alias = "Parcel", Type = Field.FieldType.String });
            CodedValueDomain zoning = new CodedValueDomain();
            zoning.CodedValues[1] = "Residential";
            zoning.CodedValues[2] = "Commercial";
            parcels.Fields.Add(new Field { Name = "ZONING", Alias = "Zoning", Type = Field.FieldType.Integer, Domain = zoning });
            parcels.Fields.Add(new Field { Name = "USECODE", Alias = "Use", Type = Field.FieldType.Integer });
            parcels.FeatureTypes[1] = new FeatureType { Id = 1, Name = "Single Family" };
            parcels.FeatureTypes[2] = new FeatureType { Id = 2, Name = "Retail" };
            // Relationship 0 joins the parcels to layer 2, the owners table, on PARCELID. Traced
            // through QueryRelated, object id 1 (P-100) gives two owners and id 2 (P-200) gives
            // one. Id 3 (P-300) matches none and gets no entry in the groups.
            parcels.Relationships.Add(new Relationship { Id = 0, RelatedTableId = 2, KeyField = "PARCELID", RelatedKeyField = "PARCELID" });
            parcels.Features.Add(Feature(Square(-8239500, 4967000), "OBJECTID", 1, "PARCELID", "P-100", "ZONING", 1, "USECODE", 1));
            parcels.Features.Add(Feature(Square(-8238500, 4967000), "OBJECTID", 2, "PARCELID", "P-200", "ZONING", 2, "USECODE", 2));
            parcels.Features.Add(Feature(Square(-8237500, 4968500), "OBJECTID", 3, "PARCELID", "P-300", "ZONING", 1, "USECODE", 1));

            ServiceLayer wellLayer = new ServiceLayer { Id = 1, Name = "Wells", DisplayField = "WELLNAME" };
            wellLayer.Fields.Add(new Field { Name = "OBJECTID", Alias = "Object ID", Type = Field.FieldType.OID });
            wellLayer.Fields.Add(new Field { Name = "WELLNAME", Alias = "Well", Type = Field.FieldType.String });
            wellLayer.Fields.Add(new Field { Name = "DEPTH", Alias = "Depth", Type = Field.FieldType.Double });
            wellLayer.Features.Add(Feature(new MapPoint(-8239200, 4967300), "OBJECTID", 1, "WELLNAME", "North Well", "DEPTH", 120.5));
            wellLayer.Features.Add(Feature(new MapPoint(-8237200, 4968800), "OBJECTID", 2, "WELLNAME", "East Well", "DEPTH", 85.0));

            // Type Table lists this layer under the map layer's Tables, not its Layers. Its
            // records have no geometry, so Identify passes over them while Find and related
            // queries still return them.
            ServiceLayer owners = new ServiceLayer { Id = 2, Name = "Owners", Type = "Table", DisplayField = "OWNER" };
            owners.Fields.Add(new Field { Name = "OBJECTID", Alias = "Object ID", Type = Field.FieldType.OID });
            owners.Fields.Add(new Field { Name = "PARCELID", Alias = "Parcel", Type = Field.FieldType.String });
            owners.Fields.Add(new Field { Name = "OWNER", Alias = "Owner", Type = Field.FieldType.String });
            owners.Features.Add(Feature(null, "OBJECTID", 1, "PARCELID", "P-100", "OWNER", "J. Smith"));
            owners.Features.Add(Feature(null, "OBJECTID", 2, "PARCELID", "P-100", "OWNER", "A. Smith"));
            owners.Features.Add(Feature(null, "OBJECTID", 3, "PARCELID", "P-200", "OWNER", "Main Street Shops"));

            MapService svc = new MapService { Units = "esriMeters", SpatialReference = new SpatialReference(102100) };
            svc.Layers.Add(parcels);
            svc.Layers.Add(wellLayer);
            svc.Layers.Add(owners);
            MapServer.Register(sServiceUrl, svc);
        }

        /// <summary>
        /// Attributes come as name, value pairs. Each even index must hold a string and the count
        /// must be even, else the cast or attributes[i + 1] throws. A repeated name keeps its last
        /// value.
        /// </summary>
        static Graphic Feature(Geometry g, params object[] attributes)
        {
            Graphic feat = new Graphic { Geometry = g };
            for (int i = 0; i < attributes.Length; i += 2)
                feat.Attributes[(string)attributes[i]] = attributes[i + 1];
            return feat;
        }

        // a clockwise 800 m square with its lower left corner at x, y
        static Polygon Square(double x, double y)
        {
            // The ring is closed by repeating the first point. With y pointing up this order turns
            // clockwise, so ToNts treats the ring as an outer ring; a counter-clockwise ring
            // beside it would be cut out as a hole.
            PointCollection ring = new PointCollection { new MapPoint(x, y), new MapPoint(x, y + 800), new MapPoint(x + 800, y + 800), new MapPoint(x + 800, y), new MapPoint(x, y) };
            return new Polygon { Rings = { ring } };
        }
    }
}
