/*
 * A single static place holding one shared instance of each helper class. The helper fields stay
 * null until InitializeHelpers runs, and each later call replaces them with new instances.
 */
using ESRI.ArcGIS.Client.Tasks;
using ESRI.ArcGIS.Client.Geometry;
using System.Windows.Controls;
using System.Windows;

namespace MapHelpers
{
    public static class clsHelperCollection
    {
        public static clsCommonHelper CommonHelper;
        public static clsGraphicHelper GraphicHelper;
        public static clsGeometryHelper GeometryHelper;
        /// <summary>
        /// Starts at the enum's default value, and nothing in this class changes it.
        /// </summary>
        public static esriUnits MapUnits = default(esriUnits);

        public static void InitializeHelpers()
        {
            CommonHelper = new clsCommonHelper();
            GraphicHelper = new clsGraphicHelper();
            GeometryHelper = new clsGeometryHelper();
        }
    }
}
