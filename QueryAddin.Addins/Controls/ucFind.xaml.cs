using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.FeatureService;
using ESRI.ArcGIS.Client.Geometry;
using ESRI.ArcGIS.Client.Tasks;
using MapHelpers;

namespace QueryAddin {

   public partial class ucFind : UserControl, IExpandableContent {

      /// <summary>
      /// BaseHeight is the height with the results grid collapsed. ExpanderHeight is added while
      /// results show. MaxResults caps the total across all layers in one search.
      /// </summary>
      private const double BaseHeight = 230;
      private const double ExpanderHeight = 200;
      private const int MaxResults = 500;

      private bool _bInitialized=false;
      private bool _bExpander = false;
      private Map _Map;
      private clsCommonHelper _ch;
      private ucIdentify _ucIdentify;

      /// <summary>
      /// Indexes clsQueryHelper.LayerList and _FindTasks together. RefreshLayers builds one task
      /// per LayerList entry in the same order.
      /// </summary>
      private int _iLayerIndex = 0;

      private List<FindTask> _FindTasks;
      private List<LayerSearchItem> _QueryableLayers;
      private LayerSearchType _SearchType;
      private int _iResultCount = 0;
      private ObservableCollection <FindFeature> _ResultList;


      /// <summary>
      /// Groups the real field names that share one display alias across layers. ToString gives the
      /// combo box its text.
      /// </summary>
      private class FieldNameEntry {
         public string Alias = "";
         public HashSet<string> Names = new HashSet<string> ();

         public override string ToString () {
            return ( Alias );
         }
      }

      public ucFind () {
         InitializeComponent ();

         Height = BaseHeight;
         grdResults.LayoutUpdated += new EventHandler (grdResults_LayoutUpdated);
         SizeChanged += new SizeChangedEventHandler (ucFind_SizeChanged);
      }



      public void Initialize(Map MyMap, ucIdentify MyIdentify) {
         // This method is called every time the user clicks Find on the nav panel, so need to check if this
         // control has already been initialized:
         if (_bInitialized) {
            return;
         }

         _Map = MyMap; // The Map object.
         _ch = clsHelperCollection.CommonHelper; // Generic helper tools...
         _ucIdentify = MyIdentify; // This is the sibling Identify control, which will do the displaying of results.

         cbLayers.SelectionChanged += new SelectionChangedEventHandler (cbLayers_SelectionChanged);
         rbAllFields.Checked += new RoutedEventHandler (rbAllFields_Checked);
         rbInField.Checked += new RoutedEventHandler (rbInField_Checked);
         btnFind.Click += new RoutedEventHandler (btnFind_Click);
         btnNew.Click += new RoutedEventHandler (btnNew_Click);

         // Respond to changes in the list of queryable layers:
         QueryBehavior qb = QueryBehavior.Current;
         // Subscribed only once, because the _bInitialized guard returns early on later calls.
         qb.LayersUpdated += new EventHandler<EventArgs> (qb_LayersUpdated);

         RefreshLayers (); // Get a list of queryable layers.
         _bInitialized = true; // Remember that we have setup this nav control.
      }


      #region RESULTS GRID MENU

      private void miFlash_Click (object sender, RoutedEventArgs e) {
         MenuItem mi = (MenuItem) sender;
         FindFeature ff = (FindFeature) mi.DataContext;
         Geometry g = ff.idFeat.Geometry;
         clsQueryHelper.Flash (g, true);
      }

      private void miZoomTo_Click (object sender, RoutedEventArgs e) {
         MenuItem mi = (MenuItem) sender;
         FindFeature ff = (FindFeature) mi.DataContext;
         Geometry g = ff.idFeat.Geometry;
         clsQueryHelper.Zoom (g, true);
      }

      private void miPanTo_Click (object sender, RoutedEventArgs e) {
         MenuItem mi = (MenuItem) sender;
         FindFeature ff = (FindFeature) mi.DataContext;
         Geometry g = ff.idFeat.Geometry;
         clsQueryHelper.Pan (g, true);
      }

      private void miIdentify_Click (object sender, RoutedEventArgs e) {
         MenuItem mi = (MenuItem) sender;
         FindFeature ff = (FindFeature) mi.DataContext;
         _ucIdentify.IdentifyFeature (ff.idFeat, false);
      }

      #endregion

      /// <summary>
      /// Occurs when the content is resized.
      /// </summary>
      public event EventHandler<EventArgs> ContentSizeChanged;

      /// <summary>
      /// LayoutUpdated fires often. Resizing happens only after Find or New set _bExpander. The
      /// flag is cleared first, because setting Height triggers another layout pass.
      /// </summary>
      private void grdResults_LayoutUpdated (object sender, EventArgs e) {
         // For VS2013, everything runs in LayoutUpdated. Adjust the heights to
         // make the expander control work correctly.
         if (_bExpander==false) {
            return;
         }
         _bExpander = false;

         if (grdResults.Visibility == Visibility.Visible) {
            // Results visible:
            Height = ExpanderHeight + BaseHeight;
            MaxHeight = double.PositiveInfinity;
         } else {
            MaxHeight = BaseHeight;
            Height = BaseHeight;
         }
         if (this.ContentSizeChanged != null) {
            this.ContentSizeChanged (this, new EventArgs ());
         }
      }

      private void ucFind_SizeChanged (object sender, SizeChangedEventArgs e) {
         object o = this.Parent;

         // In the preview, the parent object is the Map. Neuter this, otherwise if you 
         // move the preview window it gets messed up when the user starts to pan:
         if ((o is FrameworkElement)==false) {
            return;
         }
         FrameworkElement fe = (FrameworkElement) o;

         double dHtContainer = fe.ActualHeight;

         if (double.IsNaN (dHtContainer)) {
            return;
         }

         // Resize the identify window, showing the maximum amount of available screen length:
         if (dHtContainer > BaseHeight) {
            this.Height = dHtContainer;
         }
      }


      #region UI CONTROLS (ELEMENTS, EVENTS)

      private void cbLayers_SelectionChanged (object sender, SelectionChangedEventArgs e) {
         // Change in search layer or sublayer:
         LayerSearchItem lsi = (LayerSearchItem) cbLayers.SelectedItem;

         // SelectedItem is null while RefreshLayers clears and refills the list.
         if (lsi==null) {
            cbFields.Items.Clear();
            return;
         }

         _SearchType = lsi.SearchType;

         // The field list is rebuilt here only while field search is active. Checking rbInField
         // rebuilds it anyway.
         if (rbInField.IsChecked == true) {
            PopulateFieldOptions ();
         }
      }

      private void rbAllFields_Checked (object sender, RoutedEventArgs e) {
         cbFields.IsEnabled = false; // No field selection...
      }

      private void rbInField_Checked (object sender, RoutedEventArgs e) {
         // The selected field list depends on the search layer.
         PopulateFieldOptions();
         cbFields.IsEnabled = true;
      }

      private void btnFind_Click (object sender, RoutedEventArgs e) {
         _iResultCount = 0;

         dgResults.ItemsSource = null;
         _bExpander = true;
         grdResults.Visibility = Visibility.Visible;
         // Results from every searched layer accumulate in this list. It is bound to the grid only
         // once the last layer is done.
         _ResultList = new ObservableCollection<FindFeature> ();

         Status ("Querying...");
         _iLayerIndex = 0;
         // False means no layer from the current index onward produced search parameters, so no
         // task was started.
         if (FindNextLayer () == false) { // May return false if cannot find a valid layer to search.
            MessageBox.Show("No features found.", "Find", MessageBoxButton.OK);
            Status ("OK");
         }
      }

      private void btnNew_Click (object sender, RoutedEventArgs e) {
         // Setup for a new query:
         _bExpander = true;

         dgResults.ItemsSource = null;
         grdResults.Visibility = Visibility.Collapsed;
         txtFind.Text = "";
         chkLike.IsChecked = true;
         rbAllFields.IsChecked = true;
      }




      #endregion

      #region FIND TASK

      /// <summary>
      /// Each completion may start the next layer's task, so only one FindTask runs at a time.
      /// _iLayerIndex still identifies the layer whose results are arriving.
      /// </summary>
      void FindTask_ExecuteCompleted (object sender, FindEventArgs e) {
         bool bNoObjectsFound = false;

         if (e.FindResults==null) {
            bNoObjectsFound = true;
         } else if (e.FindResults.Count==0) {
            bNoObjectsFound = true;
         }

         if (bNoObjectsFound) {
            // Search through the list of layers if radioall...
            // Check if it is the last available layer.
            if (_SearchType != LayerSearchType.Single && _iLayerIndex < clsQueryHelper.LayerList.Count - 1) {
               _iLayerIndex++;
               if (FindNextLayer () == true) {
                  return;
               }
            }
            if (_iResultCount > 0) {
               // Nothing came back from this layer, but earlier layers produced results, so those
               // are shown.
               goto ShowResults; // Earlier layers found objects.
            }
            MessageBox.Show("No features found.", "Find", MessageBoxButton.OK);
            Status ("OK");
            return;
         }

         // Process the results:
         Status ("Building results...");

         foreach (FindResult result in e.FindResults) {
            // The cap counts all layers together. With 480 results already collected, only 20 more
            // from this layer are kept.
            if (_iResultCount == MaxResults) {
               break;
            }
            FindFeature ff = new FindFeature ();
            ff.Value = result.Value.ToString ();
            ff.LayerName = result.LayerName;
            ff.FieldName = result.FoundFieldName;
            // Uses _iLayerIndex because the result belongs to the layer whose task just completed.
            ff.idFeat = clsQueryHelper.BuildIdentifyFeature (_iLayerIndex, result.LayerId, result.Feature);

            _ResultList.Add (ff);
            _iResultCount++;
         }

         // If the max is reached or this is the only search do not even look at any other layers.
         if (_iResultCount < MaxResults  && _SearchType != LayerSearchType.Single && _iLayerIndex < clsQueryHelper.LayerList.Count - 1) {
            _iLayerIndex++;
            if (FindNextLayer () == true) {
               return;
            }
         }


         // This was the last layer searched:
         ShowResults:
         string sMsg;
         if (_iResultCount == 1) {
            sMsg = "One object found";
         } else {
            sMsg = _iResultCount.ToString () + " objects found";
         }
         Status (sMsg);
         dgResults.ItemsSource = _ResultList;
      }

      void FindTask_Failed (object sender, TaskFailedEventArgs e) {
         // The query chain stops here. No later layer is searched after a failure.
         Error ("Identify failed:\n" + e.Error.Message);

      }



      #endregion


      #region USER INTERFACE SUPPORT

      private void qb_LayersUpdated (object sender, EventArgs e) {
         RefreshLayers ();
      }

      private void Status (string sMsg) {
         lblResults.Content = sMsg;
      }

      private void Error (string sErr) {
         lblResults.Content = "ERROR";
         MessageBox.Show(sErr, "ERROR", MessageBoxButton.OK);
      }


      /// <summary>
      /// Rebuilds the find tasks and the layer combo from the helper's current layer list. Any
      /// non-dynamic layer is cast to FeatureLayer and searched through its parent map service URL.
      /// </summary>
      private void RefreshLayers () {
         // Reset the find task list:
         _FindTasks = new List<FindTask> ();

         ArcGISDynamicMapServiceLayer ms;
         FeatureLayer fl;
         string sUrl;
         FindTask ft;

         // Every layer has its own find task that will handle a search on that particular layer, and all of its sublayers if any.
         foreach (Layer layer in clsQueryHelper.LayerList) {
            if (layer is ArcGISDynamicMapServiceLayer) {
               ms = (ArcGISDynamicMapServiceLayer) layer;
            } else {
               fl = (FeatureLayer) layer;
               ms = clsQueryHelper.GetMapServiceLayer (fl);
            }
            sUrl = ms.Url;
            ft = new FindTask (sUrl);
            ft.ExecuteCompleted += new EventHandler<FindEventArgs> (FindTask_ExecuteCompleted);
            ft.Failed += new EventHandler<TaskFailedEventArgs> (FindTask_Failed);
            _FindTasks.Add (ft);
         }

         cbLayers.Items.Clear ();
         LayerSearchItem lsi;
         // The two multi-layer entries come first, in this order. Selecting index 0 below depends
         // on Visible being first.
         foreach (LayerSearchType lst in new LayerSearchType[] { LayerSearchType.Visible, LayerSearchType.All }) {
            lsi = new LayerSearchItem ();
            lsi.SearchType = lst;
            cbLayers.Items.Add (lsi);
         }

         _QueryableLayers = new List<LayerSearchItem> ();
         // One Single entry per queryable sublayer, carrying the layer index and sublayer id that
         // GetFindParameters searches.
         foreach (QueryLayer ql in clsQueryHelper.QueryableLayers) {
            lsi = new LayerSearchItem ();
            lsi.SearchType = LayerSearchType.Single;
            lsi.LayerIndex = ql.LayerIndex;
            lsi.SubLayerID = ql.SublayerID;
            lsi.SubLayerName = ql.SublayerName;
            cbLayers.Items.Add (lsi);
            _QueryableLayers.Add (lsi);
         }
         cbLayers.SelectedIndex = 0; // Select by default LayerSearchType.VISIBLE.
         // Set here as well, so the search type matches the default selection even if
         // SelectionChanged has not run.
         _SearchType = LayerSearchType.Visible;
      }

      /// <summary>
      /// A Single search keeps the layer's field order. The Visible and All searches merge fields
      /// from several layers by alias and sort the aliases.
      /// </summary>
      private void PopulateFieldOptions () {
         // The field dropdown can be filled with all fields in every queryable layer or
         // only one layer depending on the search type.
         LayerSearchItem lsi;
         bool bSingleLayer = _SearchType == LayerSearchType.Single;
         bool bUseVisibleLayers = _SearchType == LayerSearchType.Visible;
         Layer layer;
         Dictionary<int, List<int>> dictQueryable = new Dictionary<int, List<int>> ();
         List<int> fl;
         double dScale;

         // In Visible mode, queryable sublayers are computed once per dynamic layer at the current
         // map scale. The loop below depends on this dictionary having an entry for every dynamic
         // layer index.
         if (bUseVisibleLayers == true) {
            dScale = _Map.Scale;
            for (int iIndex = 0, iCount = clsQueryHelper.LayerList.Count; iIndex < iCount; iIndex++) {
               layer = clsQueryHelper.LayerList[iIndex];
               if (layer is ArcGISDynamicMapServiceLayer) {
                  dictQueryable[iIndex] = clsQueryHelper.GetQueryableSublayers (iIndex, true, dScale);
               }
            }
         }

         // Collect the layers whose fields will be listed:
         List<LayerSearchItem> lsiMerged = new List<LayerSearchItem> ();

         if (bSingleLayer) {
            lsi = (LayerSearchItem) cbLayers.SelectedItem;
            lsiMerged.Add (lsi);
         } else {
            foreach (LayerSearchItem l in _QueryableLayers) {
               if (bUseVisibleLayers) {
                  layer = clsQueryHelper.LayerList[l.LayerIndex];
                  if (layer.Visible == false) {
                     continue;
                  }
                  if (layer is ArcGISDynamicMapServiceLayer) {
                     fl = dictQueryable[l.LayerIndex];
                     if (fl.Contains (l.SubLayerID) == false) {
                        continue;
                     }
                  }
               }
               lsiMerged.Add (l);
            }
         }

         FeatureLayerInfo fli;
         string sAlias;
         FieldNameEntry fne;

         Dictionary<string, FieldNameEntry> dictFields = new Dictionary<string, FieldNameEntry> ();
         List<string> llSingleFields = new List<string> ();

         foreach (LayerSearchItem l in lsiMerged) {
            fli = clsQueryHelper.GetFeatureLayerInfo (l.LayerIndex, l.SubLayerID);
            if (fli == null) {
               continue;
            }
            foreach (Field f in fli.Fields) {
               // A null alias falls back to the field name. Fields with the same alias in
               // different layers share one entry; for example, alias "Owner" may collect the
               // names OWNER and OWNR_NM, and both get searched.
               sAlias = f.Alias ?? f.Name;
               if (dictFields.ContainsKey (sAlias)) {
                  fne = dictFields[sAlias];
               } else {
                  if (bSingleLayer) {
                     // Single-layer aliases are recorded in first-seen order. The multi-layer list
                     // is taken from the dictionary keys and sorted instead.
                     llSingleFields.Add (sAlias);
                  }
                  fne = new FieldNameEntry ();
                  fne.Alias = sAlias;
                  dictFields[sAlias] = fne;
               }
               fne.Names.Add (f.Name);
            }
         }
         cbFields.Items.Clear ();

         if (bSingleLayer == false) {
            llSingleFields = dictFields.Keys.ToList ();
            llSingleFields.Sort ();
         }
         foreach (string s in llSingleFields) {
            cbFields.Items.Add (dictFields[s]);
         }
         cbFields.SelectedIndex = 0;
      }



      #endregion

      #region HELPER METHODS

      /// <summary>
      /// Try find the first valid layer for query From and further layers.
      /// Layer is identified with _iLayerIndex.
      /// </summary>
      private bool FindNextLayer () {
         FindParameters parm;
         while (true) {
            if (_iLayerIndex == _FindTasks.Count) {
               return ( false );
            }
            parm = GetFindParameters ();
            if (parm != null) {
               break;
            }
            // Layers whose parameters come back null are skipped, for example invisible layers in
            // Visible mode.
            _iLayerIndex++;
         }

         FindTask ft = _FindTasks[_iLayerIndex];

         ft.ExecuteAsync (parm);
         return ( true );
      }


      /// <summary>
      /// Gets the FindParameters for the layer selected by _iLayerIndex.
      /// Null is returned if parameters could not be assembled.
      /// This would happen if need layer but it is invisible.
      /// </summary>
      private FindParameters GetFindParameters () {
         FindParameters parm = new FindParameters ();
         parm.SpatialReference = _Map.SpatialReference;
         parm.SearchText = txtFind.Text;

         List<int> llIds = parm.LayerIds;
         llIds.Clear ();

         if (_SearchType == LayerSearchType.Single) {
            // Only a single layer/sublayer will be searched.
            LayerSearchItem lsi = (LayerSearchItem) cbLayers.SelectedItem;
            _iLayerIndex = lsi.LayerIndex;
            llIds.Add (lsi.SubLayerID);
         } else {
            // Many layers will be searched.
            bool bUseVisibleLayers = _SearchType == LayerSearchType.Visible;
            Layer layer = clsQueryHelper.LayerList[_iLayerIndex];
            clsCommonHelper ch = clsHelperCollection.CommonHelper;
            // In Visible mode, returning null makes FindNextLayer skip this layer.
            if (bUseVisibleLayers && ch.IsLayerVisible (layer, _Map) == false) {
               return ( null );
            }

            if (layer is ArcGISDynamicMapServiceLayer) {
               // Search all visible sublayers.
               // If layer queryable is false but all its sublayers are queryable, then those sublayers need to be added to the parameter set:
               List<int> l = clsQueryHelper.GetQueryableSublayers (_iLayerIndex, bUseVisibleLayers, _Map.Scale);
               if (l.Count == 0) {
                  // Should not happen, because _iLayerIndex_ has at least one queryable visible layer.
                  return ( null );
               }
               foreach (int i in l) {
                  llIds.Add (i);
               }
            } else {
               FeatureLayer fl = (FeatureLayer) layer;
               // A feature layer is searched as its own layer id within the parent map service.
               llIds.Add (fl.LayerInfo.Id);
            }
         }

         // Set the query parameters: SearchFields and Contains attributes
         parm.Contains = chkLike.IsChecked == true;
         List<string> llFields = parm.SearchFields;
         llFields.Clear ();

         // An empty SearchFields list searches all fields.
         if (rbAllFields.IsChecked == true) {
            return ( parm );
         }

         // We know field on which to search by its Alias.
         FieldNameEntry fne = (FieldNameEntry) cbFields.SelectedItem;
         // All real names behind the chosen alias are searched, so merged layers are each matched
         // on their own field.
         foreach (string s in fne.Names) { // Usually there will be one Name for an Alias.
            llFields.Add (s);
         }

         return ( parm );
      }

      #endregion
   }
}
