/*
 * Fetches the distinct values of one field from an ArcGIS service layer and reports them through
 * events. GetUniqueValues builds a query without geometry and starts an asynchronous QueryTask.
 * The completion handler turns the first attribute of each returned feature into a sorted string
 * list, and the failure handler forwards the error. Both events carry the caller's token back as
 * UserState, so a caller can match each reply to its request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Client.Tasks;
using ESRI.ArcGIS.Client;

namespace MapHelpers
{
    public class clsUniqueValuesHelper
    {
        public event EventHandler<UniqueValuesResultArgs> UniqueValuesComplete;
        public event EventHandler<HelperFailedArgs> UniqueValuesFailed;

        public void GetUniqueValues(string sUrl, string sFieldName, string sWhereClause = null,
                                    object userToken = null)
        {
            // A null filter falls back to 1 = 1, which is true for every row, so all distinct
            // values come back.
            string sWhere = "1 = 1";
            if (sWhereClause != null)
            {
                sWhere = sWhereClause;
            }

            Query q = new Query();
            q.Where = sWhere;
            q.ReturnGeometry = false;
            q.ReturnDistinctValues = true;
            q.OutFields.Add(sFieldName);

            QueryTask qt = new QueryTask(sUrl);
            qt.ExecuteCompleted += new EventHandler<QueryEventArgs>(qt_ExecuteCompleted);
            qt.Failed += new EventHandler<TaskFailedEventArgs>(qt_Failed);
            qt.ExecuteAsync(q, userToken);
        }//...function

        void qt_ExecuteCompleted(object sender, QueryEventArgs e)
        {
            List<string> lsValues = new List<string>();
            foreach (Graphic g in e.FeatureSet)
            {
                var atts = g.Attributes;
                // Only the first attribute of each feature is read, matching the single field
                // requested in OutFields.
                var key = atts.Keys.ElementAt(0);
                if (atts[key] != null)      // a null is no value to list
                    lsValues.Add(atts[key].ToString());
            }
            // Values sort as strings, so numbers come out in text order, e.g. 10 before 9.
            lsValues.Sort();

            var args = new UniqueValuesResultArgs();
            args.Values = lsValues;
            args.UserState = e.UserState;
            // Copying the delegate first means an unsubscribe between the null check and the call
            // cannot leave a null handler.
            var handler = this.UniqueValuesComplete;
            if (handler != null)
                handler(this, args);
        }

        void qt_Failed(object sender, TaskFailedEventArgs e)
        {
            var args = new MapHelpers.HelperFailedArgs();
            args.Error = e.Error;
            args.UserState = e.UserState;
            var handler = this.UniqueValuesFailed;
            if (handler != null)
                handler(this, args);
        }

    }

}
