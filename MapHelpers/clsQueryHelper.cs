using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Linq;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Geometry;
using ESRI.ArcGIS.Client.Tasks;
using ESRI.ArcGIS.Client.FeatureService;
using ESRI.ArcGIS.Client.Symbols;

namespace MapHelpers
{
    //------------------------------------------------------------------------------------
    // Class: clsQueryHelper
    //
    // Purpose: Class to abstract and simplify mapping queries and information.
    //------------------------------------------------------------------------------------
    public class clsQueryHelper
    {
        // MUST call Init(theMap) before using the helper

        // IMPORTANT: Call QueryableLayers.Clear() before setting layers to only the one superlayer you want to query

        // Typical Usage: User clicks the "Query Layers" button to populate the layer list. Select a
        // single item on which to run queries; call QueryableLayers.Clear() and add that one item to
        // the collection

        // To update the list of visible layers, make sure the map is visible, then call UpdateLayers().

        // QueryableLayers is a list of the actual number indexes of queryable layers (points, polylines, 
        // or polygons) and their corresponding sublayer ids (from the flr.LayerInfo.Id property).
        // These items bind to a List box -- the correct labels are displayed by the DisplayMemberPath 
        // etticket of the corresponding ListBox item.

        // The "visible" layer list is built to avoid layers with visible=true but scales that display them as
        // invisible (off or on). Call GetQueryableSublayers(iLayerIndex) to get a list of the visible sublayer
        // ids for a particular visible layer.

        #region Initialization and Update

        public static List<QueryLayer> QueryableLayers = null;          // Only sublayers are queryable. Superlayers only query Active sublayers
        /// <summary>
        /// These lists are static, so all instances share them. LayerIndex values everywhere are
        /// positions in LayerList, not in Map.Layers.
        /// </summary>
        public static List<Layer> LayerList = null;
        public static Dictionary<string, IDictionary<int, FeatureLayerInfo>> DynamicLayerInfos = null;
        public static Dictionary<string, ArcGISDynamicMapServiceLayer> MapServiceLayers = null;

        /// <summary>
        /// Zoom and Pan set this so the flash waits until the map reports 100 percent progress.
        /// </summary>
        private static bool _bFlash = false;                     // app flash delayed due to progress
        private static bool _bInitialized = false;
        private static Map _Map = null;

        private static clsCommonHelper _ch;
        private static clsGeometryHelper _gh;
        private static clsGraphicHelper _grh;

        private static Geometry _geom;                    // Used for flash after progress completes

        public event EventHandler<EventArgs> QueryHelperInitialized;
        public event EventHandler<EventArgs> QueryHelperUpdated;

        public void Init(Map MyMap)
        {
            // _Map is static, so only the first call takes effect. Later calls, even with another
            // map, are ignored.
            if (_Map != null)
            {
                return;
            }
            _Map = MyMap;
            _Map.Progress += _Map_Progress;

            _ch = clsHelperCollection.CommonHelper;

            string sUrl = clsHelperCollection.GeometryHelper.Url;
            _gh = new clsGeometryHelper();
            _gh.Initialize(sUrl);
            _gh.GetCenterCompleted += _gh_GetCenterCompleted;
            _gh.Failed += _gh_Failed;

            _grh = clsHelperCollection.GraphicHelper;

            UpdateLayers();
        }
        
        // Separate the following two methods to allow for programmatic layer list changes
        // The typical approach is to have this method tied to the "Query Layers" button
        // Then, the Init method calls this during initialization
        public void UpdateLayers()
        {
            // The layer lists are rebuilt on every call, but the two caches below are kept.
            // Service details are therefore fetched only for URLs not seen before.
            QueryableLayers = new List<QueryLayer>();
            LayerList = new List<Layer>();
           

            if (DynamicLayerInfos == null)
            {
                DynamicLayerInfos = new Dictionary<string, IDictionary<int, FeatureLayerInfo>>();
            }
            if (MapServiceLayers == null)
            {
                MapServiceLayers = new Dictionary<string, ArcGISDynamicMapServiceLayer>();
            }

            // Build a flat list of layers for future indexing
            // Reverse the order to put superlayer sublayers ahead of the superlayers
            // This correctly models the draw order
            LayerCollection layers = _Map.Layers;
            int iCount = layers.Count;
            // Walks Map.Layers backwards, so LayerList index 0 is the last map layer. Children of
            // a group layer are added in their own forward order.
            for (int j = iCount - 1; j > -1; j--)
            {
                Layer lyr = layers[j];
                AddLayer(lyr);
            }

            // Now look for all dynamse service layers. Call GetAllDetails on the first instance of each to
            // get layer name and type information, then build queryable layers.
            // We won't be able to add non-dynamic map layers to the map for querying. These are either Feature Layers
            // (if we are lucky) or Tile Layers (some underlying map layers).... We can guess the main MapServer
            // from the Feature Layers, and get the rest of the information from the MapServer
            bool bReady = true;
            // AddLayer admits only dynamic and feature layers, so every non-dynamic entry can be
            // cast to FeatureLayer.
            foreach (Layer lyr in LayerList)
            {
                if (lyr is ArcGISDynamicMapServiceLayer)
                {
                    ArcGISDynamicMapServiceLayer dsLyr = (ArcGISDynamicMapServiceLayer)lyr;
                    string sUrl = dsLyr.Url;
                    if (!DynamicLayerInfos.ContainsKey(sUrl))
                    {
                        bReady = false;
                        // Details arrive asynchronously. The callback stores them and builds the
                        // list once every layer's details are present.
                        dsLyr.GetAllDetails((infos, ex) => { AddLayer(sUrl, infos, ex); });
                    }
                    continue;
                }
                // See if we can get the associated dynamic MapServer for the layer
                string sMs = GetMapServiceUri((FeatureLayer)lyr);
                if (!DynamicLayerInfos.ContainsKey(sMs))
                {
                    bReady = false;
                    // A feature layer gets an off-map dynamic layer for its derived MapServer URL.
                    // Its details are fetched once it has initialized.
                    ArcGISDynamicMapServiceLayer dsLyr = new ArcGISDynamicMapServiceLayer();
                    dsLyr.Url = sMs;
                    MapServiceLayers[sMs] = dsLyr;
                    dsLyr.Initialized += dsLyr_Initialized;
                    dsLyr.Initialize(); 
                }
            }
            // If anything is still being fetched, the last AddLayer callback builds the list
            // instead. Otherwise it is built here, synchronously.
            if (!bReady)
            {
                return;
            }
            BuildQueryableLayers();
        }

        // The caller does QueryableLayers.Clear() to avoid both visible and invisible identifies

        public static List<int> GetQueryableSublayers(int iLayerIndex, bool bVisOnly = false, double dScale = 0)
        {
            List<int> ids = new List<int>();
            // iLayerIndex must be a valid LayerList position. Feature layers and hidden layers
            // (when bVisOnly) return an empty list.
            Layer lyr = LayerList[iLayerIndex];

            // If the layer, or any of its parent layers are not visible, don't return it. ActiveIds are different.
            if ((bVisOnly) && (!lyr.Visible))
            {
                return ids;
            }
            if (!(lyr is ArcGISDynamicMapServiceLayer))
            {
                return ids;
            }
            ArcGISDynamicMapServiceLayer dsLyr = (ArcGISDynamicMapServiceLayer)lyr;

            // Might be visibility restrictions on some sublayers -- respect these
            bool bRestricted = false;
            // A null or empty VisibleLayers array means no sublayer restriction applies.
            int[] RestrictedIDs = dsLyr.VisibleLayers;      // Layers with visibility restrictions;
            if ((RestrictedIDs != null) && (RestrictedIDs.Count() > 0))
            {
                bRestricted = true;
            }

            // Build a dictionary of layerid to LayerInfo for faster access
            Dictionary<int, LayerInfo> infos = new Dictionary<int, LayerInfo>();
            // Parent links taken from SubLayerIds, used to walk a sublayer up to the top of its
            // tree.
            Dictionary<int, int> mapChildToParent = new Dictionary<int, int>();
            foreach (LayerInfo nfo in dsLyr.Layers)
            {
                infos[nfo.ID] = nfo;

                // Used to test visibility while traversing 
                if ((nfo.SubLayerIds != null) && (nfo.SubLayerIds.Count() != 0))
                {
                    foreach (int SubId in nfo.SubLayerIds)
                    {
                        mapChildToParent[SubId] = nfo.ID;
                    }
                }
            }

            // Return qualifying superlayer sublayer ids

            foreach (QueryLayer qlyr in QueryableLayers)
            {
                if (qlyr.LayerIndex == iLayerIndex)
                {
                    int iSubId = qlyr.SublayerID;
                    if (!bVisOnly)                          // Return visible and invisible superlayer sublayers
                    {
                        ids.Add(iSubId);
                    }
                    else                                    // For visible sublayers, get visible only
                    {
                        if (bRestricted && !RestrictedIDs.Contains(iSubId))
                        {
                            continue;
                        }
                        // Is the sublayer visible?
                        bool bVis = true;
                        // The sublayer counts as visible only if it and every ancestor have
                        // DefaultVisibility and pass the scale check. Every id reached must appear
                        // in dsLyr.Layers, or the dictionary lookup throws.
                        while (true)
                        {
                            LayerInfo nfo = infos[iSubId];          // Get the LayerInfo for this sublayer
                            bool bDefaultVis = nfo.DefaultVisibility;
                            if (!bDefaultVis)                       // Can't be visible if default is invisible
                            {
                                bVis = false;
                                break;
                            }

                            // Potential scale issue -- on or off scale dependent visibility
                            if (dScale > 0)
                            {
                                double dMinScale = nfo.MinScale;
                                double dMaxScale = nfo.MaxScale;
                                // Zero means no limit. With MinScale 50000 and MaxScale 1000, a
                                // scale of 60000 or 500 hides the layer and 10000 shows it. A
                                // dScale of 0 skips this check.
                                if (((dMinScale != 0) && (dScale > dMinScale)) || ((dMaxScale != 0) && (dScale < dMaxScale)))
                                {
                                    bVis = false;
                                    break;
                                }
                            }

                            // Scan the visible tree structure upward...
                            // Here if, at each level, we can make it to the top of the parent tree
                            if (!mapChildToParent.ContainsKey(iSubId))
                            {
                                break;
                            }
                            iSubId = mapChildToParent[iSubId];
                        }
                        if (bVis)                                // Return it up the tree
                        {
                            // iSubId has been walked upward, so the original sublayer id is added.
                            ids.Add(qlyr.SublayerID);
                        }
                    }
                }
            }

            return ids;
        }

        #endregion Initialization and Update

        #region Common Methods

        /// <summary>
        /// Returns null when no off-map layer was cached for the derived URL.
        /// </summary>
        public static ArcGISDynamicMapServiceLayer GetMapServiceLayer(FeatureLayer fLyr)
        {
            string sMs = GetMapServiceUri(fLyr);
            if (sMs == null)
            {
                return null;
            }
            if (MapServiceLayers.ContainsKey(sMs))
            {
                return MapServiceLayers[sMs];
            }
            return null;
        }

        public static FeatureLayerInfo GetFeatureLayerInfo(int iLayerIndex, int iSublayerID = -1)
        {
            Layer lyr = LayerList[iLayerIndex];
            if (lyr is ArcGISDynamicMapServiceLayer)
            {
                ArcGISDynamicMapServiceLayer dsLyr = (ArcGISDynamicMapServiceLayer)lyr;
                return GetFeatureLayerInfo(dsLyr, iSublayerID);
            }
            if (lyr is FeatureLayer)
            {
                FeatureLayer fLyr = (FeatureLayer)lyr;
                ArcGISDynamicMapServiceLayer dsLyr = GetMapServiceLayer(fLyr);
                return GetFeatureLayerInfo(dsLyr, iSublayerID);
            }
            return null;
        }
        public static FeatureLayerInfo GetFeatureLayerInfo(ArcGISDynamicMapServiceLayer dsLyr, int iSublayerID = -1)
        {
            // The URL must already have an entry in DynamicLayerInfos, or the indexer throws. An
            // unknown sublayer id returns null.
            IDictionary<int, FeatureLayerInfo> infos = DynamicLayerInfos[dsLyr.Url];
            if (infos.ContainsKey(iSublayerID))
            {
                return infos[iSublayerID];
            }
            return null;
        }

        /// <summary>
        /// Copies idItem.Value into an attribute only when one field is at once that attribute's
        /// key, the display field and the type id field, matched case-insensitively by name or
        /// alias.
        /// </summary>
        public static IdentifyFeature BuildIdentifyFeature(int iLayerIndex, int iSublayerID, IdentifyResult idItem)
        {
            Graphic Feat = idItem.Feature;
            try
            {
                //  Look to use an alias for this value: DisplayFieldName and TypeIdField

                FeatureLayerInfo fslInfo = GetFeatureLayerInfo(iLayerIndex, iSublayerID);
                if (fslInfo == null)
                {
                    return new IdentifyFeature() { LayerIndex = iLayerIndex, SublayerID = iSublayerID};
                }

                // Use the alias is its available
                // DisplayField names can conflict with actual DisplayNames (from LayerCollection)
                // The Value member is the value of the DisplayField in the Attribute member
                // and is not represented as a separate attribute in IdentifyFeature.Attributes

                string sDisplayFieldName = "";
                if (idItem.DisplayFieldName != null)
                {
                    sDisplayFieldName = idItem.DisplayFieldName.ToUpper();
                }

                string sTypeIdName = "";
                if (fslInfo.TypeIdField != null)
                {
                    sTypeIdName = fslInfo.TypeIdField.ToUpper();
                }

                bool bFound = false;
                foreach (string sKey in Feat.Attributes.Keys)
                {
                    string sUCkey = sKey.ToUpper();
                    foreach (Field fld in fslInfo.Fields)
                    {
                        string sUCname = fld.Name.ToUpper();
                        string sUCalias = (fld.Alias ?? fld.Name).ToUpper();

                        if ((sUCname != sUCkey) && (sUCalias != sUCkey))
                        {
                            continue;
                        }

                        // Must match the display field and the type id field

                        if ((sUCname != sDisplayFieldName) && (sUCalias != sDisplayFieldName))
                        {
                            continue;
                        }

                        if ((sUCname != sTypeIdName) && (sUCalias != sTypeIdName))
                        {
                            continue;
                        }

                        bool bOverwrite = false;
                        // Existing values are kept. Only null or empty-string values are
                        // overwritten.
                        if (Feat.Attributes[sKey] == null)
                        {
                            bOverwrite = true;
                        }
                        else if (Feat.Attributes[sKey].ToString() == "")
                        {
                            bOverwrite = true;
                        }
                        if (bOverwrite)
                        {
                            Feat.Attributes[sKey] = idItem.Value;
                        }
                        // The first qualifying field ends both loops.
                        bFound = true;
                        break;
                    }
                    if (bFound)
                    {
                        break;
                    }
                }
            }
            catch (Exception)
            { }

            // Any exception above is swallowed, and the feature is still built from whatever Feat
            // holds.
            return BuildIdentifyFeature(iLayerIndex, iSublayerID, Feat);
        }

        public static IdentifyFeature BuildIdentifyFeature(int iLayerIndex, int iSublayerID, Graphic Feat)
        {
            IdentifyFeature idFeat = new IdentifyFeature();
            idFeat.LayerIndex = iLayerIndex;
            idFeat.SublayerID = iSublayerID;
            try
            {
                FeatureLayerInfo fslInfo = GetFeatureLayerInfo(iLayerIndex, iSublayerID);
                if (fslInfo == null)
                {
                    // Without layer info, every attribute is listed raw and sorted by key.
                    BuildAttributes(idFeat, null, null, Feat);
                    return idFeat;
                }

                // Look for type value references:
                SetTypeValue(Feat, fslInfo);

                // Use the alias is its available
                // The Value member is the value of the DisplayField in the Attribute member
                string sDisplayFieldName = fslInfo.DisplayField;
                BuildAttributes(idFeat, sDisplayFieldName, fslInfo.Fields, Feat);
            }
            catch (Exception)
            {
            }
            return idFeat;
        }

        public static void Flash(Geometry g, bool bCrossHair = true)
        {
            if (_Map == null)
            {
                return;
            }

            // Each point flashes separately with its own timer, centred on itself.
            if (g is MultiPoint)                            // Make multipoints flashable with crosshairs
            {
                MultiPoint mp = (MultiPoint)g;

                foreach (MapPoint mapPoint in mp.Points)
                {
                    MapPoint cross = null;
                    if (bCrossHair)
                    {
                        cross = mapPoint;
                    }
                    _grh.FlashGeometry(_Map, mapPoint, cross);
                }
                return;
            }


            // Polylines, Polygons, and Points, optionally, with crosshairs
            if (!bCrossHair)
            {
                _grh.FlashGeometry(_Map, g, null);
                return;
            }

            // Add crosshairs regardless too, if the basic geometry wasn't a point...
            // Use the geometry center for cross hairs 
            _gh.GetCenterAsync(g, g);
        }

        public static void Zoom(Geometry g, bool bFlash)
        {
            if (_Map == null)
            {
                return;
            }
            // Only the latest geometry is kept. A second Zoom or Pan before loading finishes
            // replaces the first.
            _bFlash = bFlash;
            _geom = g;
            _ch.ZoomTo(_Map, g);
        }
        public static void Pan(Geometry g, bool bFlash)
        {
            if (_Map == null)
            {
                return;
            }
            _bFlash = bFlash;
            _geom = g;
            _Map.PanTo(g);
        }

        private void _Map_Progress(object sender, ProgressEventArgs e)
        {
            if (!_bFlash)
            {
                return;
            }
            if (e.Progress < 100)
            {
                return;
            }
            // Cleared before flashing, so each Zoom or Pan flashes once. The flash always uses
            // crosshairs.
            _bFlash = false;
            Flash(_geom);
        }

        private void _gh_GetCenterCompleted(object sender, GeometryResultArgs e)
        {
            Geometry geom = (Geometry)e.UserState;
            MapPoint cross = (MapPoint)e.Geometry;
            _grh.FlashGeometry(_Map, geom, cross);
        }

        private void _gh_Failed(object sender, HelperFailedArgs e)
        {
            Error("Geometry operation failed:\n" + e.Error.Message);
        }

        private void dsLyr_Initialized(object sender, EventArgs e)
        {
            ArcGISDynamicMapServiceLayer dsLyr = (ArcGISDynamicMapServiceLayer)sender;
            dsLyr.GetAllDetails((infos, ex) => { AddLayer(dsLyr.Url, infos, ex); });
        }

        #endregion Common Methods

        #region Private Methods

        private static void Error(string sErr)
        {
            MessageBox.Show(sErr, "Query Helper", MessageBoxButton.OK);
        }

        private static string GetMapServiceUri(FeatureLayer fLyr)
        {
            string sMapServiceUri = fLyr.Url;
            // Keeps everything up to and including the last slash, then swaps the service type.
            // For example, ".../Roads/FeatureServer/3" becomes ".../Roads/MapServer/". Replace is
            // case-sensitive and changes every occurrence.
            sMapServiceUri = sMapServiceUri.Substring(0, (sMapServiceUri.LastIndexOf("/") + 1));
            return sMapServiceUri.Replace("FeatureServer", "MapServer");
        }

        private void AddLayer(Layer Lyr)
        {
            if (Lyr is ArcGISDynamicMapServiceLayer)
            {
                LayerList.Add(Lyr);
                return;
            }

            if (Lyr is FeatureLayer)
            {
                LayerList.Add(Lyr);
                return;
            }

            // Group layers are flattened recursively. Any other layer type never enters LayerList,
            // which the casts elsewhere rely on.
            if (Lyr is GroupLayer)              // Need a view layer sublayer to query for identify/feature info
            {
                GroupLayer glyr = (GroupLayer)Lyr;
                foreach (Layer sLyr in glyr.ChildLayers)
                {
                    AddLayer(sLyr);
                }
                return;
            }

            // We never see ArcGISLocalDynamicServicelayer!!!
            // For use on the server....
        }

        private void AddLayer(string sUri, IDictionary<int, FeatureLayerInfo> details, Exception ex)
        {
            if (ex != null)
            {
                // On an error the details stay missing, so this callback does not build the list.
                string sErr = "Error getting service details:\n" + ex.ToString();
                MessageBox.Show(sErr, "Query Helper", MessageBoxButton.OK);
                return;
            }
            DynamicLayerInfos[sUri] = details;

            // See if we added it

            foreach (Layer Lyr in LayerList)
            {
                string sKey;

                if (Lyr is ArcGISDynamicMapServiceLayer)
                {
                    ArcGISDynamicMapServiceLayer dyLyr = (ArcGISDynamicMapServiceLayer)Lyr;
                    sKey = dyLyr.Url;
                }
                else
                {
                    FeatureLayer fLyr = (FeatureLayer)Lyr;
                    sKey = GetMapServiceUri(fLyr);
                }
                // The first layer whose details are still missing stops the build. Only the
                // callback that completes the set reaches BuildQueryableLayers.
                if (!DynamicLayerInfos.ContainsKey(sKey))
                {
                    return;
                }
            }
            BuildQueryableLayers();
        }

        private void BuildQueryableLayers()
        {
            // A new list replaces the old one, so a selection a caller made with Clear and Add is
            // discarded.
            QueryableLayers = new List<QueryLayer>();          // Only sublayers are queryable.

            for (int i = 0, iTot = LayerList.Count; i < iTot; i++)
            {
                Layer Lyr = LayerList[i];
                if (Lyr is FeatureLayer)
                {
                    FeatureLayer fLyr = (FeatureLayer)Lyr;

                    // Registered by index
                    QueryLayer ql = new QueryLayer
                    {
                        LayerIndex = i,
                        SublayerID = fLyr.LayerInfo.Id,
                        SublayerName = Lyr.DisplayName
                    };
                    QueryableLayers.Add(ql);
                    continue;
                }

                ArcGISDynamicMapServiceLayer dsLyr = (ArcGISDynamicMapServiceLayer)Lyr;

                // FLyr Ids are always 0. Passing dsLyr.LayerInfo.Id (always -1) will return the parent layer.

                IDictionary<int, FeatureLayerInfo> infos = DynamicLayerInfos[dsLyr.Url];
                foreach (LayerInfo nfo in dsLyr.Layers)
                {
                    int SubLayer = nfo.ID;
                    if (!infos.ContainsKey(SubLayer))             // Need QueryableLayers to be a subset of LayerLayerInfo
                    {
                        continue;
                    }
                    FeatureLayerInfo flInfo = infos[SubLayer];

                    // Only Feaure Layers and Annotation Layers are queryable -- Group Layers are not

                    bool isFeature = true;
                    // Exact, case-sensitive type names. Feature layers, annotation layers and
                    // tables are accepted; group layers and every other type are skipped.
                    switch (flInfo.Type)
                    {
                        case "Feature Layer":
                            break;
                        case "Annotation Layer":
                            break;
                        case "Table":
                            break;
                        default:
                            isFeature = false;
                            break;
                    }
                    if (!isFeature)
                    {
                        continue;
                    }

                    // Looks queryable -- we need to select it though....
                    QueryLayer ql = new QueryLayer
                    {
                        LayerIndex = i,
                        SublayerID = SubLayer,
                        SublayerName = flInfo.Name
                    };
                    QueryableLayers.Add(ql);
                }
            }

            // The first build raises QueryHelperInitialized and later builds raise
            // QueryHelperUpdated. The events are raised without a null check, so a handler must be
            // attached first.
            if (_bInitialized == false)
            {
                _bInitialized = true;
                QueryHelperInitialized(this, new EventArgs());
                return;
            }
            QueryHelperUpdated(this, new EventArgs());
        }

        /// <summary>
        /// Finds the type id attribute by field name or alias, case-insensitively. It replaces the
        /// value with the name of the feature type whose Id text equals it, and stops at the first
        /// replacement. If no type matches, the value is left as is.
        /// </summary>
        private static void SetTypeValue(Graphic Feat, FeatureLayerInfo fslInfo)
        {
            if (fslInfo.TypeIdField == null)
            {
                return;
            }

            string sUC = fslInfo.TypeIdField.ToUpper();
            foreach (string sKey in Feat.Attributes.Keys)
            {
                string sUCkey = sKey.ToUpper();
                foreach (Field fld in fslInfo.Fields)
                {
                    string sUCname = fld.Name.ToUpper();
                    string sUCalias = (fld.Alias ?? fld.Name).ToUpper();

                    if ((sUCname != sUCkey) && (sUCalias != sUCkey))
                    {
                        continue;
                    }

                    if ((sUCname != sUC) && (sUCalias != sUC))
                    {
                        continue;
                    }

                    string sVal = Convert.ToString(Feat.Attributes[sKey]);
                    foreach (FeatureType ftype in fslInfo.FeatureTypes.Values)
                    {
                        if (ftype.Id.ToString() != sVal)
                        {
                            continue;
                        }
                        Feat.Attributes[sKey] = ftype.Name;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the attribute list. With field info, there is one entry per field in field order,
        /// keyed by alias, and attributes outside the field list are left out.
        /// </summary>
        private static void BuildAttributes(IdentifyFeature idFeat, string sDisplayFieldName, IEnumerable<Field> FieldInfos, Graphic Feat)
        {
            string sDfldName = "";                  // Fullname field to be displayed as the value (if any)
            if (sDisplayFieldName != null)
            {
                sDfldName = sDisplayFieldName.ToUpper();
            }

            // Shown as the value when no field matches the display field.
            string sTrueVal = "Record";             // Full name recorded if found

            int iObjectId = -1;
            ObservableCollection<Attribute> attributes = new ObservableCollection<Attribute>();

            if (FieldInfos == null)
            {
                List<string> keys = new List<string>();
                foreach (string sKey in Feat.Attributes.Keys)
                {
                    keys.Add(sKey);
                }
                keys.Sort();

                foreach (string sName in keys)
                {
                    string sVal = "<null>";
                    object val = Feat.Attributes[sName];
                    if (val != null)
                    {
                        sVal = val.ToString();
                    }
                    Attribute attr = new Attribute();
                    attr.Key = sName;
                    attr.Value = sVal;
                    attributes.Add(attr);
                }
            }
            else
            {
                foreach (Field fInfo in FieldInfos)
                {

                    string sName = fInfo.Name;                      // fInfo.Name and fInfo.Alias are identical sometimes
                    string sAlias = fInfo.Alias;                    // Dispaly name
                    if (sAlias == null)
                    {
                        sAlias = sName;
                    }
                    string sVal = "<not returned>";
                    foreach (string sKey in Feat.Attributes.Keys)
                    {
                        // Matching is case-insensitive on either name or alias. A field with no
                        // matching attribute stays "<not returned>".
                        if (sKey.ToUpper() != sName.ToUpper() && sKey.ToUpper() != sAlias.ToUpper())
                        {
                            continue;
                        }
                        object val = Feat.Attributes[sKey];
                        if (val == null)
                        {
                            sVal = "<null>";
                            break;
                        }
                        // The text "Null" is treated the same as a null value.
                        if (val.ToString() == "Null")
                        {
                            sVal = "<null>";
                            break;
                        }
                        sVal = val.ToString();
                        if (fInfo.Type == Field.FieldType.OID)
                        {
                            int ival = -1;
                            // The id stays in the list as text. An unparsable id leaves ObjectID
                            // at -1.
                            if (!int.TryParse(sVal, out ival))
                            {
                                break;
                            }
                            iObjectId = ival;
                            break;
                        }
                        if ((fInfo.Domain == null) || (!(fInfo.Domain is CodedValueDomain)))
                        {
                            break;
                        }
                        CodedValueDomain cvd = (CodedValueDomain)fInfo.Domain;
                        // A coded value is shown as its description. A code not in the domain
                        // stays as its raw text.
                        foreach (object o in cvd.CodedValues.Keys)
                        {
                            if (o.ToString() != sVal)
                            {
                                continue;
                            }
                            sVal = cvd.CodedValues[o];
                            break;
                        }
                        break;
                    }

                    Attribute attr = new Attribute();             // Issue with binding to the list box without associativity
                                                                  // ListView updates with a single collection element change
                    attr.Key = sAlias;
                    attr.Value = sVal;
                    attributes.Add(attr);

                    // If more than one field matches the display field, the last one wins.
                    if (sDfldName == sName.ToUpper() || sDfldName == sAlias.ToUpper())
                    {
                        sTrueVal = sVal;                    // The value being displPed in attributes
                    }
                }
            }

            idFeat.Value = sTrueVal;
            idFeat.IsExpanded = false;
            idFeat.IsSelected = false;
            idFeat.Attributes = attributes;
            idFeat.Geometry = Feat.Geometry;
            idFeat.ObjectID = iObjectId;
            idFeat.RelatedRecords = new ObservableCollection<IdentifyFeature>();
        }              // Attribute Fied name display common code

        #endregion Private Methods
    }
}
