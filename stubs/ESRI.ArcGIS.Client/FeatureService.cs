// Stand-in for ESRI.ArcGIS.Client.FeatureService (ArcGIS client API): the description of a
// service sublayer or table, as the map server stand-in hands it out.
using System.Collections.Generic;

namespace ESRI.ArcGIS.Client.FeatureService
{
    public class FeatureLayerInfo
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; } = "Feature Layer";   // "Feature Layer", "Annotation Layer", "Table", "Group Layer"
        public string DisplayField { get; set; }
        public string TypeIdField { get; set; }
        public List<Field> Fields { get; set; } = new List<Field>();
        public IDictionary<object, FeatureType> FeatureTypes { get; set; } = new Dictionary<object, FeatureType>();
        public List<Relationship> Relationships { get; set; } = new List<Relationship>();
    }

    public class Field
    {
        public enum FieldType { Integer, Double, String, OID }

        public string Name { get; set; }
        public string Alias { get; set; }
        public FieldType Type { get; set; }
        public Domain Domain { get; set; }
    }

    public class Domain
    {
    }

    public class CodedValueDomain : Domain
    {
        public IDictionary<object, string> CodedValues { get; set; } = new Dictionary<object, string>();
    }

    public class FeatureType
    {
        public object Id { get; set; }
        public string Name { get; set; }
    }

    public class Relationship
    {
        public int Id { get; set; }
        public int RelatedTableId { get; set; }

        // the map server stand-in joins on these: a field of this layer and one of the related table
        public string KeyField { get; set; }
        public string RelatedKeyField { get; set; }
    }
}
