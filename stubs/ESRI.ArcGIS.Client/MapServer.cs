// Stand-in for ArcGIS Server's map and feature services, in process. A service is registered by
// URL (.../services/NAME) and answers as .../MapServer and .../FeatureServer, with or without a
// trailing slash and with a sublayer id as last segment. Find, Identify, Query and related-record
// queries run on the registered features; an unknown service or layer fails the task.
namespace ESRI.ArcGIS.Client
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text.RegularExpressions;
    using ESRI.ArcGIS.Client.FeatureService;
    using ESRI.ArcGIS.Client.Geometry;
    using ESRI.ArcGIS.Client.Tasks;

    // a sublayer or table of a service, with its features
    public class ServiceLayer : FeatureLayerInfo
    {
        public bool DefaultVisibility { get; set; } = true;
        public double MinScale { get; set; }
        public double MaxScale { get; set; }
        public int[] SubLayerIds { get; set; }
        public List<Graphic> Features { get; } = new List<Graphic>();
    }

    public class MapService
    {
        public string Units { get; set; } = "esriMeters";
        public SpatialReference SpatialReference { get; set; }
        public List<ServiceLayer> Layers { get; } = new List<ServiceLayer>();
    }

    public static class MapServer
    {
        private static readonly Dictionary<string, MapService> _services = new Dictionary<string, MapService>(StringComparer.OrdinalIgnoreCase);

        public static void Register(string sServiceUrl, MapService service)
        {
            _services[sServiceUrl.TrimEnd('/')] = service;
        }

        // the service a URL names and the sublayer id of its last segment (-1 without one); null when unknown
        internal static MapService Resolve(string sUrl, out int iLayerId)
        {
            iLayerId = -1;
            if (sUrl == null)
                return null;
            string s = sUrl.TrimEnd('/');
            int iSlash = s.LastIndexOf('/');
            if (int.TryParse(s.Substring(iSlash + 1), out int iId))
            {
                iLayerId = iId;
                s = s.Substring(0, iSlash).TrimEnd('/');
            }
            foreach (string sKind in new[] { "/MapServer", "/FeatureServer" })
            {
                if (s.EndsWith(sKind, StringComparison.OrdinalIgnoreCase))
                    s = s.Substring(0, s.Length - sKind.Length);
            }
            _services.TryGetValue(s, out MapService svc);
            return svc;
        }

        internal static FeatureSet Query(string sUrl, Query query)
        {
            ServiceLayer layer = GetLayer(sUrl, out MapService svc);
            Func<Graphic, bool> fnWhere = ParseWhere(query.Where, layer);
            // Only the where clause selects features here. ArcGIS Server also applies the query's
            // geometry as a spatial filter.
            List<Graphic> found = layer.Features.Where(fnWhere).Select(f => Copy(f, svc, query.OutFields, query.ReturnGeometry)).ToList();
            if (query.ReturnDistinctValues)
                found = found.GroupBy(f => string.Join("\u0001", f.Attributes.Values)).Select(grp => grp.First()).ToList();
            return new FeatureSet { Features = found };
        }

        internal static RelationshipResult QueryRelated(string sUrl, RelationshipParameter parameter)
        {
            ServiceLayer layer = GetLayer(sUrl, out MapService svc);
            Relationship rel = layer.Relationships.FirstOrDefault(r => r.Id == parameter.RelationshipId);
            if (rel == null)
                throw new InvalidOperationException("Relationship not found: " + parameter.RelationshipId);
            ServiceLayer related = GetLayer(svc, rel.RelatedTableId);
            string sOidField = layer.Fields.First(f => f.Type == Field.FieldType.OID).Name;

            Dictionary<int, IEnumerable<Graphic>> groups = new Dictionary<int, IEnumerable<Graphic>>();
            foreach (int iOid in parameter.ObjectIds)
            {
                Graphic feat = layer.Features.FirstOrDefault(f => Convert.ToString(Value(f, sOidField)) == iOid.ToString());
                if (feat == null)
                    continue;
                string sKey = Convert.ToString(Value(feat, rel.KeyField));
                List<Graphic> records = related.Features.Where(r => Convert.ToString(Value(r, rel.RelatedKeyField)) == sKey)
                    .Select(r => Copy(r, svc, parameter.OutFields, parameter.ReturnGeometry)).ToList();
                if (records.Count > 0)
                    groups[iOid] = records;
            }
            return new RelationshipResult { RelatedRecordsGroup = groups };
        }

        // features whose attribute (the search fields, else every field) contains or equals the text, ignoring case
        internal static List<FindResult> Find(string sUrl, FindParameters parameters)
        {
            MapService svc = GetService(sUrl, out int iLayerId);
            List<FindResult> results = new List<FindResult>();
            foreach (int iId in parameters.LayerIds)
            {
                ServiceLayer layer = GetLayer(svc, iId);
                foreach (Graphic feat in layer.Features)
                {
                    foreach (KeyValuePair<string, object> att in feat.Attributes)
                    {
                        if (parameters.SearchFields.Count > 0 && !parameters.SearchFields.Any(s => string.Equals(s, att.Key, StringComparison.OrdinalIgnoreCase)))
                            continue;
                        string sVal = Convert.ToString(att.Value, CultureInfo.InvariantCulture);
                        bool bMatch = parameters.Contains
                            ? sVal.IndexOf(parameters.SearchText, StringComparison.OrdinalIgnoreCase) >= 0
                            : string.Equals(sVal, parameters.SearchText, StringComparison.OrdinalIgnoreCase);
                        if (att.Value != null && bMatch)
                            results.Add(new FindResult { LayerId = layer.Id, LayerName = layer.Name, FoundFieldName = att.Key, Value = att.Value, Feature = Copy(feat, svc, null, true) });
                    }
                }
            }
            return results;
        }

        // features that intersect the geometry, within two pixels; top keeps the first layer with hits
        internal static List<IdentifyResult> Identify(string sUrl, IdentifyParameters parameters)
        {
            MapService svc = GetService(sUrl, out int iLayerId);
            NetTopologySuite.Geometries.Geometry area = GeometryServer.ToNts(parameters.Geometry);
            if (parameters.MapExtent != null && parameters.Width > 0)
                area = area.Buffer(2 * parameters.MapExtent.Width / parameters.Width);

            List<IdentifyResult> results = new List<IdentifyResult>();
            foreach (int iId in parameters.LayerIds)
            {
                ServiceLayer layer = GetLayer(svc, iId);
                foreach (Graphic feat in layer.Features.Where(f => f.Geometry != null && GeometryServer.ToNts(f.Geometry).Intersects(area)))
                {
                    results.Add(new IdentifyResult
                    {
                        LayerId = layer.Id,
                        LayerName = layer.Name,
                        DisplayFieldName = layer.DisplayField,
                        Value = Value(feat, layer.DisplayField),
                        Feature = Copy(feat, svc, null, parameters.ReturnGeometry)
                    });
                }
                if (parameters.LayerOption == LayerOption.top && results.Count > 0)
                    break;
            }
            return results;
        }

        private static MapService GetService(string sUrl, out int iLayerId)
        {
            MapService svc = Resolve(sUrl, out iLayerId);
            if (svc == null)
                throw new InvalidOperationException("Service not found: " + sUrl);
            return svc;
        }

        private static ServiceLayer GetLayer(string sUrl, out MapService svc)
        {
            svc = GetService(sUrl, out int iLayerId);
            return GetLayer(svc, iLayerId);
        }

        private static ServiceLayer GetLayer(MapService svc, int iLayerId)
        {
            ServiceLayer layer = svc.Layers.FirstOrDefault(l => l.Id == iLayerId);
            if (layer == null)
                throw new InvalidOperationException("Layer not found: " + iLayerId);
            return layer;
        }

        // "1 = 1", or FIELD = 'text' or FIELD = number
        private static Func<Graphic, bool> ParseWhere(string sWhere, ServiceLayer layer)
        {
            if (Regex.IsMatch(sWhere, @"^\s*1\s*=\s*1\s*$"))
                return f => true;
            // Only "1 = 1" or a single FIELD = 'text' or FIELD = number comparison on a known
            // field is accepted. AND, LIKE, other operators or an unknown field throw
            // NotSupportedException, whereas ArcGIS Server evaluates general SQL where clauses.
            Match m = Regex.Match(sWhere, @"^\s*(\w+)\s*=\s*(?:'((?:[^']|'')*)'|(-?\d+(?:\.\d+)?))\s*$");
            Field fld = m.Success ? layer.Fields.FirstOrDefault(f => string.Equals(f.Name, m.Groups[1].Value, StringComparison.OrdinalIgnoreCase)) : null;
            if (fld == null)
                throw new NotSupportedException("Unsupported where clause: " + sWhere);
            if (m.Groups[2].Success)
            {
                string sText = m.Groups[2].Value.Replace("''", "'");
                return f => Convert.ToString(Value(f, fld.Name), CultureInfo.InvariantCulture) == sText;
            }
            double dNumber = double.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture);
            return f => double.TryParse(Convert.ToString(Value(f, fld.Name), CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out double d) && d == dNumber;
        }

        private static object Value(Graphic feat, string sField)
        {
            return feat.Attributes.FirstOrDefault(a => string.Equals(a.Key, sField, StringComparison.OrdinalIgnoreCase)).Value;
        }

        // a copy of the feature with the asked fields ("*" or none: all); its geometry carries the service's spatial reference
        private static Graphic Copy(Graphic feat, MapService svc, IEnumerable<string> outFields, bool bGeometry)
        {
            Graphic g = new Graphic();
            bool bAll = outFields == null || !outFields.Any() || outFields.Contains("*");
            foreach (KeyValuePair<string, object> att in feat.Attributes)
            {
                if (bAll || outFields.Any(o => string.Equals(o, att.Key, StringComparison.OrdinalIgnoreCase)))
                    g.Attributes[att.Key] = att.Value;
            }
            if (bGeometry && feat.Geometry != null)
            {
                g.Geometry = feat.Geometry.Clone();
                // The copy keeps the service's spatial reference. No reprojection to a requested
                // output spatial reference takes place, unlike on ArcGIS Server.
                g.Geometry.SpatialReference = svc.SpatialReference;
            }
            return g;
        }
    }
}
