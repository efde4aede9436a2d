// Stand-in for ESRI.ArcGIS.Client.Tasks (ArcGIS client API): the tasks send their requests to the
// in-process ArcGIS Server stand-in (MapServer.cs, GeometryServer.cs) and raise Completed or Failed
// before ExecuteAsync returns.
namespace ESRI.ArcGIS.Client.Tasks
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using ESRI.ArcGIS.Client.Geometry;

    public enum esriUnits
    {
        esriUnknownUnits, esriInches, esriPoints, esriFeet, esriYards, esriMiles, esriNauticalMiles,
        esriMillimeters, esriCentimeters, esriMeters, esriKilometers, esriDecimeters, esriDecimalDegrees
    }

    public enum AreaUnit
    {
        SquareMeters, SquareFeet, SquareKilometers, SquareMiles, SquareYards, SquareCentimeters, SquareDecimeters,
        SquareInches, SquareMillimeters, Hectares, Ares, Acres, Mu, Unknown
    }

    public class TaskEventArgs : EventArgs
    {
        public object UserState { get; set; }
    }

    public class TaskFailedEventArgs : TaskEventArgs
    {
        public Exception Error { get; set; }
    }

    public abstract class TaskBase
    {
        public string Url { get; set; }

        public event EventHandler<TaskFailedEventArgs> Failed;

        // does the work, then hands its result on, or raises Failed when the work throws
        protected void Run<T>(Func<T> fnWork, Action<T> fnCompleted, object userToken)
        {
            T result;
            try
            {
                result = fnWork();
            }
            catch (Exception ex)
            {
                if (Failed != null)
                    Failed(this, new TaskFailedEventArgs { Error = ex, UserState = userToken });
                return;
            }
            fnCompleted(result);
        }
    }

    #region Query

    public class Query
    {
        public string Where { get; set; }
        public bool ReturnGeometry { get; set; }
        public bool ReturnDistinctValues { get; set; }
        public List<string> OutFields { get; } = new List<string>();
    }

    /// <summary>
    /// The stub carries only the list of features, while the real FeatureSet also reports the
    /// result's geometry type, spatial reference and display field name, so nothing reads those
    /// from a stub result.
    /// </summary>
    public class FeatureSet : IEnumerable<Graphic>
    {
        public List<Graphic> Features { get; set; } = new List<Graphic>();
        public IEnumerator<Graphic> GetEnumerator() { return Features.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return Features.GetEnumerator(); }
    }

    public class QueryEventArgs : TaskEventArgs
    {
        public FeatureSet FeatureSet { get; set; }
    }

    public class RelationshipParameter
    {
        public int RelationshipId { get; set; }
        public IEnumerable<int> ObjectIds { get; set; }
        public IEnumerable<string> OutFields { get; set; }
        public bool ReturnGeometry { get; set; }
        public SpatialReference OutSpatialReference { get; set; }
    }

    public class RelationshipResult
    {
        public IDictionary<int, IEnumerable<Graphic>> RelatedRecordsGroup { get; set; }
    }

    public class RelationshipEventArgs : TaskEventArgs
    {
        public RelationshipResult Result { get; set; }
    }

    public class QueryTask : TaskBase
    {
        public QueryTask(string sUrl) { Url = sUrl; }

        public event EventHandler<QueryEventArgs> ExecuteCompleted;
        public event EventHandler<RelationshipEventArgs> ExecuteRelationshipQueryCompleted;

        public void ExecuteAsync(Query query, object userToken = null)
        {
            Run(() => MapServer.Query(Url, query), fs =>
            {
                if (ExecuteCompleted != null)
                    ExecuteCompleted(this, new QueryEventArgs { FeatureSet = fs, UserState = userToken });
            }, userToken);
        }

        public void ExecuteRelationshipQueryAsync(RelationshipParameter parameter, object userToken = null)
        {
            Run(() => MapServer.QueryRelated(Url, parameter), res =>
            {
                if (ExecuteRelationshipQueryCompleted != null)
                    ExecuteRelationshipQueryCompleted(this, new RelationshipEventArgs { Result = res, UserState = userToken });
            }, userToken);
        }
    }

    #endregion

    #region Find

    public class FindParameters
    {
        public SpatialReference SpatialReference { get; set; }
        public string SearchText { get; set; }
        public bool Contains { get; set; } = true;
        public List<int> LayerIds { get; } = new List<int>();
        public List<string> SearchFields { get; } = new List<string>();
    }

    public class FindResult
    {
        public int LayerId { get; set; }
        public string LayerName { get; set; }
        public string FoundFieldName { get; set; }
        public object Value { get; set; }
        public Graphic Feature { get; set; }
    }

    public class FindEventArgs : TaskEventArgs
    {
        public List<FindResult> FindResults { get; set; }
    }

    public class FindTask : TaskBase
    {
        public FindTask(string sUrl) { Url = sUrl; }

        public event EventHandler<FindEventArgs> ExecuteCompleted;

        public void ExecuteAsync(FindParameters parameters, object userToken = null)
        {
            Run(() => MapServer.Find(Url, parameters), res =>
            {
                if (ExecuteCompleted != null)
                    ExecuteCompleted(this, new FindEventArgs { FindResults = res, UserState = userToken });
            }, userToken);
        }
    }

    #endregion

    #region Identify

    public enum LayerOption { top, visible, all }

    public class IdentifyParameters
    {
        public Geometry Geometry { get; set; }
        public bool ReturnGeometry { get; set; }
        public Envelope MapExtent { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public SpatialReference SpatialReference { get; set; }
        public List<int> LayerIds { get; } = new List<int>();
        public LayerOption LayerOption { get; set; }
    }

    public class IdentifyResult
    {
        public int LayerId { get; set; }
        public string LayerName { get; set; }
        public string DisplayFieldName { get; set; }
        public object Value { get; set; }
        public Graphic Feature { get; set; }
    }

    public class IdentifyEventArgs : TaskEventArgs
    {
        public List<IdentifyResult> IdentifyResults { get; set; }
    }

    public class IdentifyTask : TaskBase
    {
        public IdentifyTask(string sUrl) { Url = sUrl; }

        public event EventHandler<IdentifyEventArgs> ExecuteCompleted;

        public void ExecuteAsync(IdentifyParameters parameters, object userToken = null)
        {
            Run(() => MapServer.Identify(Url, parameters), res =>
            {
                if (ExecuteCompleted != null)
                    ExecuteCompleted(this, new IdentifyEventArgs { IdentifyResults = res, UserState = userToken });
            }, userToken);
        }
    }

    #endregion

    #region Geometry service

    public class BufferParameters
    {
        public List<Graphic> Features { get; } = new List<Graphic>();
        public List<double> Distances { get; } = new List<double>();
    }

    public class GraphicsEventArgs : TaskEventArgs
    {
        public IList<Graphic> Results { get; set; }
    }

    /// <summary>
    /// Every call here goes to the in-process GeometryServer and never reads Url, whereas the real
    /// GeometryService sends each request to the geometry service at its Url, so a value set on Url
    /// changes nothing in this stub.
    /// </summary>
    public class GeometryService : TaskBase
    {
        public event EventHandler<GraphicsEventArgs> LabelPointsCompleted;
        public event EventHandler<GraphicsEventArgs> ProjectCompleted;
        public event EventHandler<GraphicsEventArgs> BufferCompleted;
        public event EventHandler<GraphicsEventArgs> IntersectCompleted;
        public event EventHandler<GraphicsEventArgs> DifferenceCompleted;

        public void LabelPointsAsync(IList<Graphic> graphics, object userToken = null)
        {
            Run(() => GeometryServer.LabelPoints(graphics), res => Raise(LabelPointsCompleted, res, userToken), userToken);
        }

        public void ProjectAsync(IList<Graphic> graphics, SpatialReference outSR, object userToken = null)
        {
            Run(() => GeometryServer.Project(graphics, outSR), res => Raise(ProjectCompleted, res, userToken), userToken);
        }

        public void BufferAsync(BufferParameters parameters, object userToken = null)
        {
            Run(() => GeometryServer.Buffer(parameters.Features, parameters.Distances), res => Raise(BufferCompleted, res, userToken), userToken);
        }

        public void IntersectAsync(IList<Graphic> graphics, Geometry geometry, object userToken = null)
        {
            Run(() => GeometryServer.Intersect(graphics, geometry), res => Raise(IntersectCompleted, res, userToken), userToken);
        }

        public void DifferenceAsync(IList<Graphic> graphics, Geometry geometry, object userToken = null)
        {
            Run(() => GeometryServer.Difference(graphics, geometry), res => Raise(DifferenceCompleted, res, userToken), userToken);
        }

        private void Raise(EventHandler<GraphicsEventArgs> handler, IList<Graphic> results, object userToken)
        {
            if (handler != null)
                handler(this, new GraphicsEventArgs { Results = results, UserState = userToken });
        }
    }

    #endregion
}
