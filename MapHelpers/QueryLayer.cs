/*
 * Holds a layer index together with one sublayer's numeric ID and name, as a mutable value type
 * copied on assignment.
 */
using ESRI.ArcGIS.Client.Geometry;
using System.Windows.Controls;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Tasks;
using ESRI.ArcGIS.Client.Extensibility;
using ESRI.ArcGIS.Client.Symbols;
using ESRI.ArcGIS.Client.FeatureService;

namespace MapHelpers
{
    public struct QueryLayer
    {
        public int LayerIndex;
        public int SublayerID;
        public string SublayerName;
    }
}
