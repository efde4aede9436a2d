using System;
using System.Collections.ObjectModel;
using ESRI.ArcGIS.Client.Geometry;

namespace MapHelpers
{
    /// <summary>
    /// Provides a "tree" structure for storing feature attributes and setting up hierarchical views if necessary
    /// </summary>
    public class IdentifyFeature
    {
        public string Value { get; set; }   //usually a text version of the object ID, the displayed value in the list
        public bool IsExpanded { get; set; }//TreeView: is it expanded?
        public bool IsSelected { get; set; }//TreeView: is it selected?
        /// <summary>
        /// Not initialized here, so both collections stay null until assigned.
        /// </summary>
        public ObservableCollection<Attribute> Attributes { get; set; }         //It's attribute collection
        public Geometry Geometry { get; set; }                                  //Feature geometry, if it's available (normally not in a results list)
        public ObservableCollection<IdentifyFeature> RelatedRecords { get; set; }    //The related records collection (if identifying against a map service without hierarchical returns)

        /// <summary>
        /// True whenever Geometry is non-null, even if that geometry is empty.
        /// </summary>
        public bool HasGeometry
        {
            //does it have the feature's geometry?
            get { return (Geometry == null ? false : true); }
        }

        //internal copies of identified layer and object ID
        public int LayerIndex = -1;
        /// <summary>
        /// As with LayerIndex, -1 means no sublayer or object ID has been recorded.
        /// </summary>
        public int SublayerID = -1;
        public int ObjectID = -1;
    }
}
