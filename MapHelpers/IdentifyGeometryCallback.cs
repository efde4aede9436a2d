/*
 * Declares a callback type that receives a single ArcGIS geometry.
 */
using ESRI.ArcGIS.Client.Geometry;

namespace MapHelpers {
    public delegate void IdentifyGeometryCallback(Geometry g);
} // namespace MapHelpers
