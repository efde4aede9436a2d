/*
 * Runs identify queries against the map's query layers and shows the hits as a tree of layer,
 * sublayer and feature nodes, with the selected feature's attributes in a grid and its location in
 * a chosen coordinate format. A drawn shape or point starts DoIdentify, which resets the shared
 * cursor _iLayerIndex. IdentifyNextLayer and IdTask_ExecuteCompleted then pass control back and
 * forth, one asynchronous IdentifyTask per layer, until the search type says to stop.
 * Related-record queries hang further nodes under each feature as their results arrive. Selecting
 * a tree item starts an asynchronous center calculation, whose result drives flashing and the
 * coordinate text.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Collections.ObjectModel;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Extensibility;
using ESRI.ArcGIS.Client.Geometry;
using ESRI.ArcGIS.Client.Symbols;
using ESRI.ArcGIS.Client.Tasks;
using ESRI.ArcGIS.Client.FeatureService;
using System.Collections.Generic;
using System.Windows.Controls.Primitives;
using Geometry = ESRI.ArcGIS.Client.Geometry.Geometry;

namespace QueryAddin
{
  public partial class ucIdentify : UserControl
  {
    #region Private
    /// <summary>
    /// Height the results row shrinks to while the expander is collapsed.
    /// </summary>
    const Double ExpanderHeight = 25;

    /// <summary>
    /// Row height saved on collapse and restored on expand; zero means no collapse has happened
    /// yet.
    /// </summary>
    private Double _dExpanderRowHeight;

    private Boolean _bQueryRelated;

    /// <summary>
    /// Window host for the control; it is shown when a tool activates or a search starts.
    /// </summary>
    private MapHelpers.IParentWindow _pParent;
    private MapHelpers.clsCommonHelper _ch;
    private MapHelpers.clsGeometryHelper _gh;
    private MapHelpers.clsGraphicHelper _grh;
    
    private Map _Map;
    private esriUnits _MapUnits;
    private esriUnits _DisplayUnits;
    private bool _bDMS;

    private MapPoint _ptLocation;

    /// <summary>
    /// Cursor into clsQueryHelper.LayerList and into _IdentifyTasks, which are built in the same
    /// order. IdentifyNextLayer, the identify completion handler and GetRelatedRecords all read it,
    /// so it must still point at the answering layer when its results come back.
    /// </summary>
    private int _iLayerIndex;
    /// <summary>
    /// One task per LayerList entry, rebuilt by RefreshLayers; a task's index equals its layer's
    /// index.
    /// </summary>
    private List<IdentifyTask> _IdentifyTasks;
    private MapHelpers.LayerSearchType _SearchType;
    private Geometry _geomSearch;
    /// <summary>
    /// Running total of features placed in the tree across all layers of one search; it decides
    /// whether an empty final layer still shows earlier results.
    /// </summary>
    private int _iResultCount;
    /// <summary>
    /// When false, the next center calculation does not flash the selected feature; it is set false
    /// after a search because every hit was already flashed while the tree was built.
    /// </summary>
    private bool _bFlashItem;
    /// <summary>
    /// Set by IdentifyGeometry: the search forces Topmost, skips the window and tree, and hands the
    /// first geometry found to _callback.
    /// </summary>
    private bool _bGeometryOnly;
    private MapHelpers.IdentifyGeometryCallback _callback;
    /// <summary>
    /// Root collection bound to the tree; each layer with hits adds one node here.
    /// </summary>
    private ObservableCollection<MapHelpers.IdentifyFeature> _TreeViewData;
    /// <summary>
    /// Deferred step that publishes a tree, run directly or after related records arrive.
    /// </summary>
    private delegate void PostAction();
    #endregion

    #region Constructor
    /// <summary>
    /// Hooks the expander and tree selection events; the map and helpers are only set later by
    /// Initialize.
    /// </summary>
    public ucIdentify()
    {
      this.InitializeComponent();
      expResults.Collapsed += new RoutedEventHandler(expResults_Collapsed);
      expResults.Expanded += new RoutedEventHandler(expResults_Expanded);
      tvFeatures.SelectedItemChanged += new RoutedPropertyChangedEventHandler<object>(tvFeatures_SelectedItemChanged);
    }
    #endregion

    #region Public methods
    /// <summary>
    /// Must run before any search. It stores the map and parent window and creates a geometry
    /// helper whose completion events feed the location display. It also subscribes to layer
    /// updates so the task list is rebuilt, and builds the first task list and search options.
    /// Display units start equal to the map units.
    /// </summary>
    public void Initialize(Map MyMap, bool bQueryRelatedRecords, MapHelpers.IParentWindow pParent)
    {
      _Map = MyMap;
      _pParent = pParent;
      _bQueryRelated = bQueryRelatedRecords;

      String sGeometryService = MapHelpers.clsHelperCollection.GeometryHelper.Url;
      
      _ch = MapHelpers.clsHelperCollection.CommonHelper;
     
      _gh = new MapHelpers.clsGeometryHelper();
      _gh.Initialize(sGeometryService);
      _gh.GetCenterCompleted += new EventHandler<MapHelpers.GeometryResultArgs>(_gh_GetCenterCompleted);
      _gh.ProjectPointCompleted += new EventHandler<MapHelpers.GeometryResultArgs>(_gh_ProjectPointCompleted);
      _gh.Failed += new EventHandler<MapHelpers.HelperFailedArgs>(_gh_Failed);

      _grh = MapHelpers.clsHelperCollection.GraphicHelper;
      
      _MapUnits = MapHelpers.clsHelperCollection.MapUnits;
      _DisplayUnits = _MapUnits;

      QueryBehavior qb = QueryBehavior.Current;
      qb.LayersUpdated += new EventHandler<EventArgs>(qb_LayersUpdated);

      // Wire coordinate display format menu event handlers
      miMeters.Click += new RoutedEventHandler(miMeters_Click);
      miFeet.Click += new RoutedEventHandler(miFeet_Click);
      miDD.Click += new RoutedEventHandler(miDD_Click);
      miDMS.Click += new RoutedEventHandler(miDMS_Click);

      // Initialize controls and objects with the embedded layers
      RefreshLayers();            
    }

    /// <summary>
    /// Only shows the host window; searches start through DrawComplete.
    /// </summary>
    public void ActivateTool()
    {
      if (_pParent != null)
        _pParent.ShowWindow();
    }

    /// <summary>
    /// Pads a degenerate extent by five map resolutions on each side. For example, a click at
    /// resolution 2 gives dRangeFactor 10, so the zero-size extent becomes a 20 by 20 box. A line
    /// with zero width only pads X.
    /// </summary>
    public void DrawComplete(Geometry g)
    {
      // Expand the geometry a bit so thin features are still found.
      Double dRangeFactor = _Map.Resolution * 5;

      Envelope rect = g.Extent;
      if (rect.Width == 0)
      {
        rect.XMin -= dRangeFactor;
        rect.XMax += dRangeFactor;
      }
      if (rect.Height == 0)
      {
        rect.YMin -= dRangeFactor;
        rect.YMax += dRangeFactor;
      }
      DoIdentify(rect);
    }

    public void DeactivateTool()
    { }

    /// <summary>
    /// Shows one already-built feature without running an identify. It builds a tree of the layer
    /// node, then a sublayer node for dynamic services, then the feature. The tree is published by
    /// the post action, either at once or after related records load. If the sublayer metadata is
    /// missing, the tree stays cleared and nothing is shown.
    /// </summary>
    public void IdentifyFeature(MapHelpers.IdentifyFeature idFeat, Boolean bQueryRelated = false)
    {
      // Resetting the flash flag means the selection made while the post action publishes is not
      // flashed; later selections are.
      _bGeometryOnly = false;
      _bFlashItem = false;

      // Clear the selected identified feature and its attributes if any
      idFeat.IsExpanded = bQueryRelated;
      idFeat.IsSelected = true;
      tvFeatures.ItemsSource = null;
      dgFields.ItemsSource = null;

      // Get layer properties
      int iLayerIndex = idFeat.LayerIndex;
      // GetRelatedRecords reads the layer index from this field, so it is set before any related
      // query starts.
      _iLayerIndex = iLayerIndex;
      Layer layer = MapHelpers.clsQueryHelper.LayerList[iLayerIndex];

      MapHelpers.IdentifyFeature idLayer = new MapHelpers.IdentifyFeature();
      idLayer.Value = layer.DisplayName;
      idLayer.LayerIndex = iLayerIndex;
      idLayer.IsExpanded = true;
      idLayer.IsSelected = false;
      idLayer.RelatedRecords = new ObservableCollection<MapHelpers.IdentifyFeature>();

      // Define the action that shows the results
      PostAction post = () =>
        {
          _TreeViewData = new ObservableCollection<MapHelpers.IdentifyFeature>();
          _TreeViewData.Add(idLayer);
          _bFlashItem = true;
          tvFeatures.ItemsSource = _TreeViewData;
          _pParent.ShowWindow();
        };

      if (layer is ArcGISDynamicMapServiceLayer)
      {
        // Get the sublayer ID
        int iSublayerID = idFeat.SublayerID;

        // Get the layer
        ArcGISDynamicMapServiceLayer dynLayer = (ArcGISDynamicMapServiceLayer)layer;

        // Get dyn service metadata
        FeatureLayerInfo featInfo = MapHelpers.clsQueryHelper.GetFeatureLayerInfo(iLayerIndex, iSublayerID);
        if (featInfo == null)
          return;

        MapHelpers.IdentifyFeature idSublayer = new MapHelpers.IdentifyFeature();
        idSublayer.Value = featInfo.Name;
        idSublayer.LayerIndex = iLayerIndex;
        idSublayer.SublayerID = iSublayerID;
        idSublayer.IsExpanded = true;
        idSublayer.IsSelected = false;
        idSublayer.RelatedRecords = new ObservableCollection<MapHelpers.IdentifyFeature>();

        idSublayer.RelatedRecords.Add(idFeat);
        idLayer.RelatedRecords.Add(idSublayer);

        // With related records, post runs from the query handler after the nodes are attached, or
        // straight away when the sublayer has no relationships.
        if (bQueryRelated)
          GetRelatedRecords(dynLayer, iSublayerID, idSublayer, post);
        else
          post();
      }
      else if (layer is FeatureLayer)
      {
        // Add the feature under the layer
        idLayer.RelatedRecords.Add(idFeat);

        if (bQueryRelated)
        {
          FeatureLayer featLayer = (FeatureLayer)layer;
          // A feature layer's related records are queried through its parent map service, using
          // the layer's own ID as the sublayer.
          int iSublayerID = featLayer.LayerInfo.Id;

          // Get the layer
          ArcGISDynamicMapServiceLayer dynLayer = MapHelpers.clsQueryHelper.GetMapServiceLayer(featLayer);
          GetRelatedRecords(dynLayer, iSublayerID, idLayer, post);
        }
        else
          post();
      }
    }

    /// <summary>
    /// Identifies at a point for a caller that only needs a geometry. The callback receives the
    /// first hit's geometry, or null when no layer returns a result.
    /// </summary>
    public void IdentifyGeometry(MapPoint pt, MapHelpers.IdentifyGeometryCallback callback)
    {
      _bGeometryOnly = true;
      _callback = callback;

      DoIdentify(pt);
    }
      #endregion

    #region Event handlers
    #region TreeView item events
    /// <summary>
    /// Each context menu item's DataContext is the tree node it was opened on, so the node's
    /// geometry is passed to the query helper.
    /// </summary>
    private void miFlash_Click(object sender, RoutedEventArgs e)
    {
      MenuItem mi = (MenuItem)sender;
      MapHelpers.IdentifyFeature idFeat = (MapHelpers.IdentifyFeature)mi.DataContext;

      Geometry g = idFeat.Geometry;
      MapHelpers.clsQueryHelper.Flash(g, true);
    }

    private void miZoomTo_Click(object sender, RoutedEventArgs e)
    {
      MenuItem mi = (MenuItem)sender;
      MapHelpers.IdentifyFeature idFeat = (MapHelpers.IdentifyFeature)mi.DataContext;

      Geometry g = idFeat.Geometry;
      MapHelpers.clsQueryHelper.Zoom(g, true);
    }

    private void miPanTo_Click(object sender, RoutedEventArgs e)
    {
      MenuItem mi = (MenuItem)sender;
      MapHelpers.IdentifyFeature idFeat = (MapHelpers.IdentifyFeature)mi.DataContext;

      Geometry g = idFeat.Geometry;
      MapHelpers.clsQueryHelper.Pan(g, true);
    }
    #endregion
    #region UI events
    /// <summary>
    /// Saves the user's row size before forcing the collapsed height, and disables the splitter so
    /// the collapsed row cannot be dragged open.
    /// </summary>
    private void expResults_Collapsed(object sender, RoutedEventArgs e)
    {
      // Save current row height and set mimimum for expander row
      _dExpanderRowHeight = grdIdentify.RowDefinitions[1].ActualHeight;
      grdIdentify.RowDefinitions[1].Height = new GridLength(ExpanderHeight);
      gsResults.IsEnabled = false;
    }

    /// <summary>
    /// Skips restoring when no height was ever saved, which leaves the layout's initial row height.
    /// </summary>
    private void expResults_Expanded(object sender, RoutedEventArgs e)
    {
      // Restore the results row height
      if (_dExpanderRowHeight == 0)
        return;

      grdIdentify.RowDefinitions[1].Height = new GridLength(_dExpanderRowHeight);
      gsResults.IsEnabled = true;
    }

    /// <summary>
    /// Binds the selected node's attributes to the grid, then starts an asynchronous center
    /// calculation. The geometry is passed as user state so the completion handler can flash it.
    /// Nodes without geometry, such as layer headers, clear the location text, because _ptLocation
    /// is null when SetLocation runs.
    /// </summary>
    private void tvFeatures_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
      Object oValue = e.NewValue;
      if (oValue == null)
        return;
      if (!(oValue is MapHelpers.IdentifyFeature))
        return;
      
      MapHelpers.IdentifyFeature idSelFeat = (MapHelpers.IdentifyFeature)oValue;

      dgFields.ItemsSource = idSelFeat.Attributes;

      // Determine identified feature's display position (at the center of geometry's bounding box).
      _ptLocation = null;
      if (idSelFeat.Geometry != null)
        _gh.GetCenterAsync(idSelFeat.Geometry, idSelFeat.Geometry);
      else
      {
        _bFlashItem = true;
        SetLocation();
      }
    }

    
    /// <summary>
    /// Handles one layer's identify reply. An empty reply moves to the next layer, except in Single
    /// mode. A reply with hits is grouped by sublayer name into a tree node. All and Visible keep
    /// searching further layers, while Topmost and Single stop at the first layer with hits. When
    /// the search ends, the first feature is selected and the tree is bound.
    /// </summary>
    private void IdTask_ExecuteCompleted(object sender, IdentifyEventArgs e)
    {
      // In case of no results.
      Boolean bNothing = false;
      if (e.IdentifyResults == null)
        bNothing = true;
      else if (e.IdentifyResults.Count == 0)
        bNothing = true;
      if (bNothing)
      {
        // Topmost also advances on an empty reply, so it returns the first layer that has hits
        // rather than only the first layer.
        if (_SearchType != MapHelpers.LayerSearchType.Single)
        {
          // Search next layer
          _iLayerIndex++;
          if (IdentifyNextLayer())
            return;
        }
        // Earlier layers found features: show them
        if (_iResultCount > 0)
          goto ShowResults;
        Status("No features found.");

        // If GeometryOnly then we are done.
        if (_bGeometryOnly)
        {
          _bGeometryOnly = false;
          _callback(null);
        }
        return;
      }
      Status("Building results...");

      // Get the layer
      Layer layer = MapHelpers.clsQueryHelper.LayerList[this._iLayerIndex];

      // Create temp object that will come in handy later
      Dictionary<string, List<MapHelpers.IdentifyFeature>> idLayers = new Dictionary<string, List<MapHelpers.IdentifyFeature>> ();
      Dictionary<int, string> idSublayerNames = new Dictionary<int, string>();
      String sSublayerName;
      int iSublayerID;
      MapHelpers.IdentifyFeature idVisItem;
      List<MapHelpers.IdentifyFeature> lst;

      // Add to temp object
      foreach (IdentifyResult result in e.IdentifyResults)
      {
        // In geometry-only mode, the first result ends the whole search, and the rest of the reply
        // is ignored.
        if (_bGeometryOnly)
        {
          Status("Identified 1 feature");
          _bGeometryOnly = false;
          _callback(result.Feature.Geometry);
          return;
        }
        sSublayerName = result.LayerName;
        iSublayerID = result.LayerId;

        idVisItem = MapHelpers.clsQueryHelper.BuildIdentifyFeature(_iLayerIndex, iSublayerID, result);

        // Features are grouped by sublayer name, and the name is also recorded under its numeric
        // ID so groups can later be visited in ID order.
        if (!idLayers.ContainsKey(sSublayerName))
        {
          lst = new List<MapHelpers.IdentifyFeature>();
          idLayers[sSublayerName] = lst;
          idSublayerNames[result.LayerId] = sSublayerName;
        }
        else
        {
          lst = idLayers[sSublayerName];
        }
        lst.Add(idVisItem);

        // Flash it.
        _grh.FlashGeometry(_Map, result.Feature.Geometry);
      }

      // Sort temp object
      List<int> alSortedSublayerIDs = new List<int>();
      // Sublayer nodes appear in ascending ID order. For example, hits in sublayers 7, 2 and 5
      // give 2, 5 and 7.
      foreach (int key in idSublayerNames.Keys)
      {
        alSortedSublayerIDs.Add(key);
      }
      alSortedSublayerIDs.Sort();

      // Create root item
      MapHelpers.IdentifyFeature idLayer = new MapHelpers.IdentifyFeature();
      // Get display name
      String sDisplayName = layer.GetValue(MapApplication.LayerNameProperty) as String;
      idLayer.Value = sDisplayName;
      idLayer.LayerIndex = this._iLayerIndex;
      idLayer.IsExpanded = true;
      idLayer.IsSelected = false;
      idLayer.RelatedRecords = new ObservableCollection<MapHelpers.IdentifyFeature>();

      // Build identify hierarchy
      if (layer is FeatureLayer)
      {
        // A feature layer maps to a single sublayer, so only the lowest-ID group is used. Its
        // features go straight under the layer node, with no sublayer level.
        FeatureLayer featLayer = (FeatureLayer)layer;

        // Get the parent layer
        ArcGISDynamicMapServiceLayer dynLayer = MapHelpers.clsQueryHelper.GetMapServiceLayer(featLayer);

        // Get first (probably only) sublayer
        int iFirstSublayer = alSortedSublayerIDs.FirstOrDefault();

        // Get results for that sublayer name
        sSublayerName = idSublayerNames[iFirstSublayer];
        lst = idLayers[sSublayerName];

        // Create the sublayer item
        foreach (MapHelpers.IdentifyFeature idch in lst)
        {
          idLayer.RelatedRecords.Add(idch);
          _iResultCount++;
        }
        
        // No post action is passed here. Related nodes are added into collections the tree already
        // shows, after the tree is bound.
        if(_bQueryRelated)
          // Get related records
          GetRelatedRecords(dynLayer, iFirstSublayer, idLayer);
      }
      else
      {
        ArcGISDynamicMapServiceLayer dynLayer = (ArcGISDynamicMapServiceLayer)layer;
        foreach(int iSublayerKey in alSortedSublayerIDs)
        {
          sSublayerName = idSublayerNames[iSublayerKey];
          // This sublayer node gets no LayerIndex or SublayerID, unlike the one built in
          // IdentifyFeature.
          MapHelpers.IdentifyFeature idSublayer = new MapHelpers.IdentifyFeature();
          idSublayer.Value = sSublayerName;
          idSublayer.IsExpanded = true;
          idSublayer.IsSelected = false;
          idSublayer.RelatedRecords = new ObservableCollection<MapHelpers.IdentifyFeature>();

          lst = idLayers[sSublayerName];
          foreach (MapHelpers.IdentifyFeature idch in lst)
          {
            idSublayer.RelatedRecords.Add(idch);
            _iResultCount++;
          }

          idLayer.RelatedRecords.Add(idSublayer);

          if(_bQueryRelated)
          // Get related records
            GetRelatedRecords(dynLayer, iSublayerKey, idSublayer);
        }
      }
      _TreeViewData.Add(idLayer);

      // Look for more feature
      if ((_SearchType == MapHelpers.LayerSearchType.All) || (_SearchType == MapHelpers.LayerSearchType.Visible))
      {
        _iLayerIndex++;
        if (IdentifyNextLayer())
          return;
      }

      // Also reached by goto when the last layer was empty. In that case idLayer is reassigned
      // from the first tree entry below. The plural suffix follows the count: 1 gives "feature"
      // and 3 gives "features".
      ShowResults:
      Status("Identified " + this._iResultCount.ToString() + " feature" + ((this._iResultCount > 1) ? "s" : ""));

      // Selects the first feature of the first layer. Feature layers hold features directly, while
      // dynamic services hold them one level down under a sublayer node.
      idLayer = _TreeViewData[0];
      if (MapHelpers.clsQueryHelper.LayerList[idLayer.LayerIndex] is FeatureLayer)
      {
        MapHelpers.IdentifyFeature idFeatCh = idLayer.RelatedRecords[0];
        idFeatCh.IsSelected = true;
      }
      else
      {
        MapHelpers.IdentifyFeature idSubchild = idLayer.RelatedRecords[0];
        MapHelpers.IdentifyFeature idFeatCh = idSubchild.RelatedRecords[0];
        idFeatCh.IsSelected = true;
      }
      // The selection made here should not flash again, since all hits were flashed while
      // grouping. The center handler resets the flag afterwards.
      _bFlashItem = false;
      tvFeatures.ItemsSource = _TreeViewData;
    }

    private void IdTask_Failed(object sender, TaskFailedEventArgs e)
    {
      Error("Identify failed:\n" + e.Error.Message);
    }
    
    /// <summary>
    /// Adds related rows for one relationship. For each feature under the tagged node whose object
    /// ID appears in the result, it attaches a collapsed node named after the related table, with
    /// one child per related record. It then runs the post action if one was supplied.
    /// </summary>
    private void queryTask_ExecuteRelationshipQueryCompleted(object sender, RelationshipEventArgs e)
    {
      // Get tag data
      RelTag relTag = (RelTag)e.UserState;
      int iLayerIndex = relTag.iLayerIndex;
      int iRelatedID = relTag.iRelatedID;
      MapHelpers.IdentifyFeature idSubLayer = relTag.idSubLayer;
      PostAction post = relTag.post;

      // Name and display field of child sublayer
      FeatureLayerInfo featInfo = MapHelpers.clsQueryHelper.GetFeatureLayerInfo(iLayerIndex, iRelatedID);
      // The node title and display field come from the related table's metadata, looked up by the
      // related table ID stored in the tag.
      String sName = featInfo.Name;
      String sDisplayField = featInfo.DisplayField;

      // Results collection is a Gaphic collection for each feature ID
      IDictionary<int, IEnumerable<Graphic>> results = e.Result.RelatedRecordsGroup;
      foreach (MapHelpers.IdentifyFeature idFeature in idSubLayer.RelatedRecords)
      {
        int iObjID = idFeature.ObjectID;
        if (results.ContainsKey(iObjID))
        {
          // Create a root node for this related table
          MapHelpers.IdentifyFeature idRecords = new MapHelpers.IdentifyFeature();
          idRecords.Value = sName;
          idRecords.IsExpanded = false;
          idRecords.IsSelected = false;
          idRecords.RelatedRecords = new ObservableCollection<MapHelpers.IdentifyFeature>();

          //This results count is a count of the number of records - not an aggregated summary field
          //The summary stats (if they exist) will be part of the resulting graphics collection
          idFeature.RelatedRecords.Add(idRecords);

          // Iterate through the results and add the child records with attributes
          IEnumerable<Graphic> graphics = results[iObjID];
          foreach (Graphic g in graphics)
          {
            MapHelpers.IdentifyFeature idChild = MapHelpers.clsQueryHelper.BuildIdentifyFeature(iLayerIndex, iRelatedID, g);
            idRecords.RelatedRecords.Add(idChild);
          }                
        }
      }
      if(post != null)
        post();
    }

    private void queryTask_Failed(object sender, TaskFailedEventArgs e)
    {
      Error("Query related records failed:\n" + e.Error);
    }
    #endregion
    #region Geometry event handlers
    /// <summary>
    /// Stores the selected feature's center for the coordinate display. It flashes only when the
    /// flag allows, then sets the flag so later user selections do flash.
    /// </summary>
    private void _gh_GetCenterCompleted(object sender, MapHelpers.GeometryResultArgs e)
    {
      _ptLocation = (MapPoint)e.Geometry;
      Geometry g = (Geometry)e.UserState;
      if (_bFlashItem)
        _grh.FlashGeometry(_Map, g, _ptLocation);

      _bFlashItem = true;
      SetLocation();
    }

    /// <summary>
    /// Shows the projected geographic point, either as degrees-minutes-seconds with X treated as
    /// longitude and Y as latitude, or as decimal degrees through DisplayXY.
    /// </summary>
    private void _gh_ProjectPointCompleted(object sender, MapHelpers.GeometryResultArgs e)
    {
      MapPoint ptProjected = (MapPoint)e.Geometry;
      double dX = ptProjected.X;
      double dY = ptProjected.Y;
      if (_bDMS)
      {
        String sLocation = _gh.ToDMS(dX, true) + " " + _gh.ToDMS(dY, false);
        tbLocation.Text = sLocation;
      }
      else
        DisplayXY(dX, dY);
    }

    private void _gh_Failed(object sender, MapHelpers.HelperFailedArgs e)
    {
      Error("Geometry operation failed:\n" + e.Error.Message);
    }
    #endregion                                    
    #region Coordinate display format menu item events
    /// <summary>
    /// Each format choice sets the display units and redraws the current location; the two degree
    /// options differ only in _bDMS.
    /// </summary>
    private void miMeters_Click(object sender, RoutedEventArgs e)
    {
      _DisplayUnits = esriUnits.esriMeters;
      SetLocation();
    }

    private void miFeet_Click(object sender, RoutedEventArgs e)
    {
      _DisplayUnits = esriUnits.esriFeet;
      SetLocation();
    }

    private void miDD_Click(object sender, RoutedEventArgs e)
    {
      _DisplayUnits = esriUnits.esriDecimalDegrees;
      _bDMS = false;
      SetLocation();
    }

    private void miDMS_Click(object sender, RoutedEventArgs e)
    {
      _DisplayUnits = esriUnits.esriDecimalDegrees;
      _bDMS = true;
      SetLocation();
    }
    #endregion
    #region Query event handlers
    /// <summary>
    /// Layer changes rebuild the task list and options and clear all results.
    /// </summary>
    private void qb_LayersUpdated(object sender, EventArgs e)
    {
      this.RefreshLayers();
    }
    #endregion
    #endregion

    #region Private methods
    /// <summary>
    /// Writes the status text and refreshes the label at once, so progress text appears during a
    /// long search.
    /// </summary>
    private void Status(String sMsg)
    {
      lblStatus.Content= sMsg;
      lblStatus.Refresh();
    }

    /// <summary>
    /// Marks the status label and shows the detail in a modal box; no search state is reset.
    /// </summary>
    private void Error(String sErr)
    {
      lblStatus.Content = "ERROR";
      MessageBox.Show(sErr, "ERROR", MessageBoxButton.OK);
    }
  
    /// <summary>
    /// Rebuilds one IdentifyTask per LayerList entry and lists the search options. The options are
    /// Topmost, Visible and All, then one Single entry per queryable sublayer. Selecting index 0
    /// makes Topmost the default.
    /// </summary>
    private void RefreshLayers()
    {
      // Clear results
      tvFeatures.ItemsSource = null;
      dgFields.ItemsSource = null;
      _IdentifyTasks = new List<IdentifyTask>();

      // Build list of IdentifyTasks that the identify loop will use.
      _iLayerIndex = 0;
      foreach (Layer layer in MapHelpers.clsQueryHelper.LayerList)
      {
        // Feature layers are identified through their parent map service URL, so every task
        // targets a map service.
        ArcGISDynamicMapServiceLayer dynLayer;
        if (layer is ArcGISDynamicMapServiceLayer)
          dynLayer = (ArcGISDynamicMapServiceLayer)layer;
        else
        {
          FeatureLayer dataLayer = (FeatureLayer)layer;
          dynLayer = MapHelpers.clsQueryHelper.GetMapServiceLayer(dataLayer);
        }
        String sPath = dynLayer.Url;
        IdentifyTask idTask = new IdentifyTask(sPath);
        idTask.ExecuteCompleted += new EventHandler<IdentifyEventArgs>(IdTask_ExecuteCompleted);
        idTask.Failed += new EventHandler<TaskFailedEventArgs>(IdTask_Failed);
        _IdentifyTasks.Add(idTask);
      }

      // Dump and refresh the list widget
      cbOptions.Items.Clear();
      MapHelpers.LayerSearchType[] ss = new MapHelpers.LayerSearchType[] { MapHelpers.LayerSearchType.Topmost, MapHelpers.LayerSearchType.Visible, MapHelpers.LayerSearchType.All };
      foreach (MapHelpers.LayerSearchType s in ss)
      {
        MapHelpers.LayerSearchItem lsiCh = new MapHelpers.LayerSearchItem();
        lsiCh.SearchType = s;
        cbOptions.Items.Add(lsiCh);
      }
      // Add the individually listed items
      foreach (MapHelpers.QueryLayer ql in MapHelpers.clsQueryHelper.QueryableLayers)
      {
        MapHelpers.LayerSearchItem lsiCh = new MapHelpers.LayerSearchItem();
        lsiCh.SearchType = MapHelpers.LayerSearchType.Single;
        lsiCh.LayerIndex = ql.LayerIndex;
        lsiCh.SubLayerID = ql.SublayerID;
        lsiCh.SubLayerName = ql.SublayerName;
        cbOptions.Items.Add(lsiCh);
      }
      // Select the first option
      cbOptions.SelectedIndex = 0;

      Status("Identified 0 features");
    }

    /// <summary>
    /// Starts a new search. It returns silently when no search option is selected, clears earlier
    /// results, and resets the count and cursor to the first layer. The search geometry is stored
    /// for GetIdentifyParameters.
    /// </summary>
    private void DoIdentify(Geometry g)
    {
      // Nothing to do without a search option
      Object oSelItem = cbOptions.SelectedItem;
      if (oSelItem == null)
        return;
      if (!(oSelItem is MapHelpers.LayerSearchItem))
        return;

      // Clear previous results
      tvFeatures.ItemsSource = null;
      _TreeViewData = new ObservableCollection<MapHelpers.IdentifyFeature>();
      expResults.IsExpanded = true;
      dgFields.ItemsSource = null;

      // Geometry-only searches stay hidden: no window and no status change.
      if(!_bGeometryOnly)
      {
        _pParent.ShowWindow();
        Status("Querying...");
      }

      // Get first layer index and execute identify
      _iResultCount = 0;
      _iLayerIndex = 0;
      this._geomSearch = g;
      IdentifyNextLayer();
    }

    /// <summary>
    /// Moves the cursor forward past layers with nothing to query, which is any layer where
    /// GetIdentifyParameters returns null. It starts the task for the first usable layer and
    /// returns true. It returns false once the cursor reaches the end of the task list, which tells
    /// callers the search is over.
    /// </summary>
    private bool IdentifyNextLayer()
    {
      // Get parameters (if null then skip)
      IdentifyParameters idParams;
      while (true)
      {
        if (this._iLayerIndex == this._IdentifyTasks.Count)
          return false;
        idParams = this.GetIdentifyParameters();
        if (idParams != null)
          break;
        this._iLayerIndex++;
      }
      
      // Execute async identify
      IdentifyTask idTask = this._IdentifyTasks[this._iLayerIndex];
      idTask.ExecuteAsync(idParams);
      return true;
    }

    /// <summary>
    /// Builds identify parameters for the layer at the cursor, or returns null to skip it. The
    /// map's extent, pixel size and spatial reference go to the server so it can apply tolerance
    /// and scale rules. The search type comes from the selected option, except that geometry-only
    /// searches always use Topmost.
    /// </summary>
    private IdentifyParameters GetIdentifyParameters()
    {
      // Get search target
      Object oSelItem = cbOptions.SelectedItem;
      MapHelpers.LayerSearchItem lsi = (MapHelpers.LayerSearchItem)oSelItem;      
      if(_bGeometryOnly)
        _SearchType = MapHelpers.LayerSearchType.Topmost;
      else
        _SearchType = lsi.SearchType;

      // Fill identify settings based on list selection.
      IdentifyParameters idParams = new IdentifyParameters();
      idParams.Geometry = _geomSearch;
      idParams.ReturnGeometry = true;
      idParams.MapExtent = _Map.Extent;
      idParams.Height = (int)(_Map.ActualHeight);
      idParams.Width = (int)(_Map.ActualWidth);
      idParams.SpatialReference = _Map.SpatialReference;

      List<int> alLayerIds = idParams.LayerIds;
      alLayerIds.Clear();

      bool bVisibleLayersMustBeVisible = false;
      switch (_SearchType)
      {
        case MapHelpers.LayerSearchType.Topmost:
          // Query sublayers...
          idParams.LayerOption = LayerOption.top;
          // ... that are visible.
          bVisibleLayersMustBeVisible = true;
          break;
        case MapHelpers.LayerSearchType.Visible:
          // Query visible sublayers
          idParams.LayerOption = LayerOption.visible;
          // ... that are visible.
          bVisibleLayersMustBeVisible = true;
          break;
        default:
          // Query ALL sublayers
          idParams.LayerOption = LayerOption.all;
          // ... regardless of visibility.
          break;
      }
      // Don't attempt to search invisible layers.

      if (_SearchType == MapHelpers.LayerSearchType.Single)
      {
        // Bastard child situation
        _iLayerIndex = lsi.LayerIndex;
        alLayerIds.Add(lsi.SubLayerID);
        return idParams;
      }

      Layer layer = MapHelpers.clsQueryHelper.LayerList[this._iLayerIndex];
      // With Topmost or Visible, hidden feature layers are skipped. The layer's own ID is the only
      // sublayer queried.
      if (layer is FeatureLayer)
      {
        if (bVisibleLayersMustBeVisible)
        {
          // Determine if this layer is visible with respect to all parent visibility and scale dependency
          if (!_ch.IsLayerVisible(layer, _Map))
            return null;
        }

        FeatureLayer featLayer = (FeatureLayer)layer;
        alLayerIds.Add(featLayer.LayerInfo.Id);
        return idParams;
      }
      else
      {   // Dynamic map service layer

        ArcGISDynamicMapServiceLayer dynLayer = (ArcGISDynamicMapServiceLayer)layer;

        // Map scale for visibility checking
        Double dScale = _Map.Scale;

        // Determine which sublayers to query whenever layers are different for each task object
        List<int> alSubLayerIDs = MapHelpers.clsQueryHelper.GetQueryableSublayers(_iLayerIndex, bVisibleLayersMustBeVisible, dScale);
        if (alSubLayerIDs.Count == 0)
          return null;

        foreach (int iSubLayerID in alSubLayerIDs)
        {
          alLayerIds.Add(iSubLayerID);
        }
        return idParams;
      }
    }

    /// <summary>
    /// Starts one relationship query per relationship of the sublayer, for the features under the
    /// given node. Each query carries a RelTag so its handler knows where to attach rows. When the
    /// sublayer has no relationships or no metadata, the post action runs at once. With several
    /// relationships, post runs after each query completes.
    /// </summary>
    private void GetRelatedRecords(ArcGISDynamicMapServiceLayer dynLayer, int iSublayerID, MapHelpers.IdentifyFeature idSublayer, PostAction post = null)
    {
      FeatureLayerInfo featInfo = MapHelpers.clsQueryHelper.GetFeatureLayerInfo(this._iLayerIndex, iSublayerID);
      // With no relationships to query, show what there is
      if ((featInfo == null || featInfo.Relationships == null || !featInfo.Relationships.Any()) && post != null)
        post();
      if (featInfo == null)
        return;
      if (featInfo.Relationships == null)
        return;

      // Build list of feature IDs to query related records with
      List<int> alIDs = new List<int>();
      // Only positive object IDs are sent; nodes without a valid ID get no related rows.
      foreach(MapHelpers.IdentifyFeature id in idSublayer.RelatedRecords)
      {
        int iObjID = id.ObjectID;
        if(iObjID > 0)
          alIDs.Add(iObjID);
      }     

      // Get relationships defined on the sublayer
      foreach (Relationship info in featInfo.Relationships)
      {
        int iRelID = info.Id;
        int iRelatedID = info.RelatedTableId;

        // Create query task for this query            
        String sUrl = dynLayer.Url;
          // The relationship query is made on the sublayer endpoint, which is the service URL
          // followed by "/" and the sublayer ID.
          sUrl += "/" + iSublayerID.ToString();
        QueryTask queryTask = new QueryTask(sUrl);
        queryTask.ExecuteRelationshipQueryCompleted += new EventHandler<RelationshipEventArgs>(queryTask_ExecuteRelationshipQueryCompleted);
        queryTask.Failed += new EventHandler<TaskFailedEventArgs>(queryTask_Failed);

        // Build relationship parameter
        RelationshipParameter relParam = new RelationshipParameter();
        relParam.RelationshipId = iRelID;
        relParam.ObjectIds = alIDs;
        relParam.ReturnGeometry = true;
        relParam.OutSpatialReference = _Map.SpatialReference;
        
        // Return all fields
        relParam.OutFields = new string[] { "*" };

        // Execute query, store the layer information
        RelTag relTag = new RelTag();
        relTag.iLayerIndex = _iLayerIndex;
        relTag.iRelatedID = iRelatedID;
        relTag.idSubLayer = idSublayer;
        relTag.post = post;
        queryTask.ExecuteRelationshipQueryAsync(relParam, relTag);
      }	
    }
      
    /// <summary>
    /// Context carried through the asynchronous query's user state: the layer index at request
    /// time, the related table ID, the node whose features get the rows, and an optional post
    /// action.
    /// </summary>
    private struct RelTag
    {
      public int iLayerIndex;
      public int iRelatedID;
      public MapHelpers.IdentifyFeature idSubLayer;
      public PostAction post;
    }

    /// <summary>
    /// Shows the stored center in the chosen units. For degree units it projects the point
    /// asynchronously, and the projection handler writes the text. The two Web Mercator IDs project
    /// to 4326 and any other reference to 4269. For linear units it converts each coordinate from
    /// map units and writes the text at once.
    /// </summary>
    private void SetLocation()
    {
      if (_ptLocation == null)
      {
        tbLocation.Text = "";
        return;
      }

      Double dX = 0;
      Double dY = 0;
      
      if (_DisplayUnits == esriUnits.esriDecimalDegrees)
      {
        // Need to do a geographic projection
        SpatialReference srcSR = _Map.SpatialReference;
        SpatialReference destSR = new SpatialReference();
        if ((srcSR.WKID == 102100) || (srcSR.WKID == 3857))
          destSR.WKID = 4326;
        else
          destSR.WKID = 4269;
        _gh.ProjectPointAsync(_ptLocation, destSR);
        return;
      }
      dX = _gh.ConvertLinearUnit(_ptLocation.X, _MapUnits, _DisplayUnits);
      dY = _gh.ConvertLinearUnit(_ptLocation.Y, _MapUnits, _DisplayUnits);
      DisplayXY(dX, dY);
    }

    /// <summary>
    /// Formats both values with three decimals and digit grouping, then appends the unit name. For
    /// example, 1234.5 and 20 in meters give "1,234.500 20.000 Meters", with separators depending
    /// on the current culture.
    /// </summary>
    private void DisplayXY(Double dX, Double dY)
    {
      String sLocation = dX.ToString("N3") + " " + dY.ToString("N3");
      switch (_DisplayUnits)
      {
        case esriUnits.esriMeters:
          sLocation += " Meters";
          break;
        case esriUnits.esriFeet:
          sLocation += " Feet";
          break;
        case esriUnits.esriDecimalDegrees:
          sLocation += " Decimal Degrees";
          break;
      }
      tbLocation.Text = sLocation;
    }
    #endregion

  }
}
