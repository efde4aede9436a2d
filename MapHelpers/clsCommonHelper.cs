/*
 * Answers common questions about an ArcGIS Map: which unit its coordinates use, whether a layer or
 * a dynamic-service sublayer should draw at the current view, and the URL of a named sublayer or
 * table, built as the service URL plus "/" plus its ID. It also zooms the map to a geometry with
 * padding, building a box when the geometry has no width or height. The class holds no state, so
 * one shared instance can serve every caller, and StringToUnits is the private mapping that
 * GetMapUnits relies on.
 */
using ESRI.ArcGIS.Client.Tasks;
using ESRI.ArcGIS.Client.Geometry;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Symbols;
using System.Windows;

namespace MapHelpers
{
    public class clsCommonHelper
    {

        public clsCommonHelper()
        {
        }

        /// <summary>
        /// For the two listed WKIDs the result is meters without looking at any layer. Otherwise
        /// only the first layer is read, so the map needs at least one layer. If that layer is
        /// neither tiled nor dynamic, its unit string stays empty and the result is the enum's
        /// default value.
        /// </summary>
        public esriUnits GetMapUnits(Map MyMap)
        {
            SpatialReference mySR = MyMap.SpatialReference;
            if (mySR.WKID == 102100 || mySR.WKID == 3857)
            {
                return esriUnits.esriMeters ;
            }
            else
            {
                Layer myLayer = MyMap.Layers[0];
                string sLayerUnits = "";
                if (myLayer is ArcGISTiledMapServiceLayer)
                {
                    ArcGISTiledMapServiceLayer myTiledLyr = (ArcGISTiledMapServiceLayer)myLayer;
                    sLayerUnits = myTiledLyr.Units;
                }
                else if (myLayer is ArcGISDynamicMapServiceLayer)
                {
                    ArcGISDynamicMapServiceLayer myDynLyr = (ArcGISDynamicMapServiceLayer)myLayer;
                    sLayerUnits = myDynLyr.Units;
                }
                return StringToUnits(sLayerUnits);
            }
        }

        /// <summary>
        /// A geometry with area is padded by 10 percent. A line or point has zero width or height,
        /// and Expand would keep it degenerate, so a box is built around its center instead.
        /// </summary>
        public void ZoomTo(Map MyMap, Geometry g)
        {
            Envelope extent = g.Extent;
            Envelope newExtent;
            if (extent.Width > 0 && extent.Height > 0)
            {
                newExtent = extent.Expand(1.1);
                MyMap.ZoomTo(newExtent);
                return;
            }
            MapPoint center = extent.GetCenter();
            double xHalf = extent.Width * 1.1 / 2.0;
            double yHalf = extent.Height * 1.1 / 2.0;
            // A point gets a box sized from the current view. For example, at scale 50000 the
            // factor is 1000 / 50000 = 0.02, so a 10000-unit-wide view gives xHalf 100 and a
            // 200-wide box.
            if ((xHalf == 0) && (yHalf == 0))
            {
                double dQtrInch = 1000.0 / (MyMap.Scale);
                xHalf = MyMap.Extent.Width * dQtrInch / 2.0;
                yHalf = MyMap.Extent.Height * dQtrInch / 2.0;
            }
            else if (xHalf == 0)
            {
                xHalf = yHalf;
            }
            else if (yHalf == 0)
            {
                yHalf = xHalf;
            }
            extent = new Envelope(center.X - xHalf, center.Y - yHalf, center.X + xHalf, center.Y + yHalf);
            MyMap.ZoomTo(extent);
            return;
        }

        /// <summary>
        /// Bounds of 0 mean no limit. The layer is hidden only when the map's resolution falls
        /// outside a bound that is set.
        /// </summary>
        public bool IsLayerVisible(Layer lyr, Map MyMap)
        {
            if (!lyr.Visible)
            {
                return false;
            }
            // A scale of zero or less skips the resolution check, so the layer counts as visible
            // whenever its Visible flag is on.
            if (MyMap.Scale <= 0.0)
            {
                return true;
            }
            double dResolution = MyMap.Resolution;
            double dMinRes = lyr.MinimumResolution;
            double dMaxRes = lyr.MaximumResolution;
            if (((dMinRes != 0) && (dResolution < dMinRes)) || ((dMaxRes != 0) && (dResolution > dMaxRes)))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// There are three filters in order: membership in VisibleLayers (null means no list, so
        /// every sublayer passes), the sublayer's DefaultVisibility, then its scale range.
        /// </summary>
        public bool IsSublayerVisible(ArcGISDynamicMapServiceLayer dynLayer, int iSublayerID, double dScale)
        {
            bool bRes = true;
            int[] iLyrArr = dynLayer.VisibleLayers;
            if (iLyrArr != null)
            {
                bRes = false;
                foreach (int i in iLyrArr)
                {
                    if (i == iSublayerID)
                    {
                        bRes = true;
                        break;
                    }
                }
            }

            if (!bRes)
            {
                return false;
            }

            double dMinScale = 0, dMaxScale = 0;
            // If no LayerInfo has this ID, bRes stays true and both bounds stay 0, so the scale
            // test below passes.
            foreach (LayerInfo li in dynLayer.Layers)
            {
                if (li.ID == iSublayerID)
                {
                    bRes = li.DefaultVisibility;
                    dMinScale = li.MinScale;
                    dMaxScale = li.MaxScale;
                    break;
                }
            }

            if (!bRes)
            {
                return false;
            }

            if (dScale <= 0)
            {
                return true;
            }

            // MinScale is the largest allowed scale denominator and MaxScale the smallest. With
            // MinScale 100000 and MaxScale 5000, a dScale of 200000 or 2000 returns false, and
            // 50000 returns true.
            if (((dMinScale != 0) && (dScale > dMinScale)) || ((dMaxScale != 0) && (dScale < dMaxScale)))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Matches are counted across every dynamic layer in map order, and the iInstance-th one is
        /// returned. With iInstance 2, where one service and then a second each hold the name, the
        /// second service's URL is returned. An iInstance of 1 or less returns the first match. The
        /// result is an empty string when there are too few matches.
        /// </summary>
        public string FindLayerURL(Map TheMap, string sLayerName, int iInstance = 1)
        {
            string sURL = "";
            LayerCollection myLyrColl = TheMap.Layers;
            int iInstanceNum = 0;
            foreach (Layer mylyr in myLyrColl)
            {
                if (mylyr is ArcGISDynamicMapServiceLayer)
                {
                    ArcGISDynamicMapServiceLayer myDynLyr = (ArcGISDynamicMapServiceLayer)mylyr;
                    string sDynLyrURL = myDynLyr.Url;
                    LayerInfo[] myLyrInfoArr = myDynLyr.Layers;
                    foreach (LayerInfo myLyrInfo in myLyrInfoArr ?? new LayerInfo[0])      // null until the layer is initialized
                    {
                        if (myLyrInfo.Name == sLayerName)
                        {
                            iInstanceNum = iInstanceNum + 1;
                            if (iInstanceNum >= iInstance)
                            {
                                sURL = sDynLyrURL + "/" + myLyrInfo.ID.ToString();
                                return sURL;
                            }
                        }
                    }
                }
            }
            return sURL;
        }

        /// <summary>
        /// Only the first table with this exact name is returned, searching dynamic layers in map
        /// order. Other layer types are skipped, and the result is empty when nothing matches.
        /// </summary>
        public string FindTableURL(Map TheMap, string sTableName)
        {
            string sURL = "";
            LayerCollection myLyrColl = TheMap.Layers;
            foreach (Layer mylyr in myLyrColl)
            {
                if (mylyr is ArcGISDynamicMapServiceLayer)
                {
                    ArcGISDynamicMapServiceLayer myDynLyr = (ArcGISDynamicMapServiceLayer)mylyr;
                    string sDynLyrURL = myDynLyr.Url;
                    Table[] myTblInfoArr = myDynLyr.Tables;
                    if (myTblInfoArr != null)
                    {
                        foreach (Table myTblInfo in myTblInfoArr)
                        {
                            if (myTblInfo.Name == sTableName)
                            {
                                sURL = sDynLyrURL + "/" + myTblInfo.ID.ToString();
                                return sURL;
                            }
                        }
                    }
                }
            }
            return sURL;
        }

        /// <summary>
        /// Sublayers are searched before tables, so when a sublayer and a table share a name, the
        /// sublayer's URL wins.
        /// </summary>
        public string FindLayerOrTableURL(ArcGISDynamicMapServiceLayer dynLayer, string sName)
        {
            string sURL = "";
            LayerInfo[] myLyrInfoArr = dynLayer.Layers;
            foreach (LayerInfo myLyrInfo in myLyrInfoArr ?? new LayerInfo[0])
            {
                if (myLyrInfo.Name == sName)
                {
                        sURL = dynLayer.Url + "/" + myLyrInfo.ID.ToString ();
                        return sURL;
                }
            }
            Table [] myTblInfoArr  = dynLayer.Tables ;
            if (myTblInfoArr != null)
            {
                foreach (Table myTblInfo in myTblInfoArr)
                {
                    if (myTblInfo.Name == sName)
                    {
                        sURL = dynLayer.Url + "/" + myTblInfo.ID.ToString();
                        return sURL;
                    }
                }
            }
            return sURL;
        }

        /// <summary>
        /// Matching is exact and case-sensitive. Any other string, including an empty one, falls to
        /// the enum's default value instead of throwing.
        /// </summary>
        private esriUnits StringToUnits(string sLayerUnits)
        {
            switch (sLayerUnits)
            {
                case "esriCentimeters":
                    return esriUnits.esriCentimeters;
                case "esriDecimalDegrees":
                    return esriUnits.esriDecimalDegrees;
                case "esriDecimeters":
                    return esriUnits.esriDecimeters;
                case "esriFeet":
                    return esriUnits.esriFeet;
                case "esriInches":
                    return esriUnits.esriInches;
                case "esriKilometers":
                    return esriUnits.esriKilometers;
                case "esriMeters":
                    return esriUnits.esriMeters;
                case "esriMiles":
                    return esriUnits.esriMiles;
                case "esriMillimeters":
                    return esriUnits.esriMillimeters;
                case "esriNauticalMiles":
                    return esriUnits.esriNauticalMiles;
                case "esriPoints":
                    return esriUnits.esriPoints;
                case "esriYards":
                    return esriUnits.esriYards;
                default:
                    return default(esriUnits);
            }
        }

    }
}
