/*
 * Tests clsUniqueValuesHelper against a fake map service that the static constructor registers
 * once, and checks the labels LayerSearchItem gives itself. The UniqueValues wrapper runs one
 * query and gathers its outcome from the helper's completion and failure events.
 */
using System.Collections.Generic;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.FeatureService;
using MapHelpers;
using Xunit;

namespace QueryAddin.Tests
{
    public class QueryHelperTests
    {
        const string sServiceUrl = "http://localhost/arcgis/rest/services/Streets";

        static QueryHelperTests()
        {
            ServiceLayer streets = new ServiceLayer { Id = 3, Name = "Streets", DisplayField = "NAME" };
            streets.Fields.Add(new Field { Name = "NAME", Alias = "Name", Type = Field.FieldType.String });
            streets.Fields.Add(new Field { Name = "LANES", Alias = "Lanes", Type = Field.FieldType.Integer });
            // Six rows: NAME has a duplicate "Elm" and one null, so the distinct-value tests can
            // check that both are dropped.
            foreach (object[] row in new[] { new object[] { "Oak", 2 }, new object[] { "Elm", 4 }, new object[] { "Ash", 2 }, new object[] { "Elm", 2 }, new object[] { "Pine", 6 }, new object[] { null, 4 } })
            {
                Graphic g = new Graphic();
                g.Attributes["NAME"] = row[0];
                g.Attributes["LANES"] = row[1];
                streets.Features.Add(g);
            }
            MapService svc = new MapService();
            svc.Layers.Add(streets);
            MapServer.Register(sServiceUrl, svc);
        }

        /// <summary>
        /// Results are read right after GetUniqueValues, so the assertions hold only if one of the
        /// events is raised before that call returns; "token" goes in as the last argument and is
        /// expected back as UserState.
        /// </summary>
        private static (List<string> values, object state, HelperFailedArgs failed) UniqueValues(string sUrl, string sField, string sWhere)
        {
            List<string> values = null;
            object state = null;
            HelperFailedArgs failed = null;
            clsUniqueValuesHelper uvh = new clsUniqueValuesHelper();
            uvh.UniqueValuesComplete += (s, e) => { values = e.Values; state = e.UserState; };
            uvh.UniqueValuesFailed += (s, e) => failed = e;
            uvh.GetUniqueValues(sUrl, sField, sWhere, "token");
            return (values, state, failed);
        }

        [Fact]
        public void UniqueValuesAreDistinctAndSorted()
        {
            var all = UniqueValues(sServiceUrl + "/MapServer/3", "NAME", null);
            // From Oak, Elm, Ash, Elm, Pine and null, the expected list is Ash, Elm, Oak, Pine:
            // sorted, with the duplicate and the null gone.
            Assert.Equal(new[] { "Ash", "Elm", "Oak", "Pine" }, all.values);
            Assert.Equal("token", all.state);

            // A FeatureServer path with a trailing slash is expected to reach the same layer 3;
            // the rows with LANES 2 are Oak, Ash and Elm.
            var twoLanes = UniqueValues(sServiceUrl + "/FeatureServer/3/", "NAME", "LANES = 2");
            Assert.Equal(new[] { "Ash", "Elm", "Oak" }, twoLanes.values);
            var elm = UniqueValues(sServiceUrl + "/MapServer/3", "LANES", "NAME = 'Elm'");
            // Integer values come back as strings, sorted "2" then "4".
            Assert.Equal(new[] { "2", "4" }, elm.values);
        }

        [Fact]
        public void UniqueValuesFailForUnknownLayerOrClause()
        {
            // Layer 9 is not in the service and "None" is not registered, so both are expected to
            // raise the failure event.
            var layer = UniqueValues(sServiceUrl + "/MapServer/9", "NAME", null);
            var service = UniqueValues("http://localhost/arcgis/rest/services/None/MapServer/3", "NAME", null);
            var clause = UniqueValues(sServiceUrl + "/MapServer/3", "NAME", "LANES > 2");
            Assert.Null(layer.values);
            Assert.Equal("token", layer.failed.UserState);
            Assert.NotNull(service.failed);
            Assert.NotNull(clause.failed);
        }

        [Fact]
        public void LayerSearchItemLabels()
        {
            Assert.Equal("<Top-most layer>", new LayerSearchItem { SearchType = LayerSearchType.Topmost }.ToString());
            Assert.Equal("<Visible layers>", new LayerSearchItem { SearchType = LayerSearchType.Visible }.ToString());
            Assert.Equal("<All layers>", new LayerSearchItem { SearchType = LayerSearchType.All }.ToString());
            // Only the Single type labels itself with SubLayerName; the other types use fixed
            // bracketed labels.
            Assert.Equal("Parcels", new LayerSearchItem { SearchType = LayerSearchType.Single, SubLayerName = "Parcels" }.ToString());
        }
    }
}
