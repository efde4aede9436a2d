/*
 * Turns the query command into a toggle tool registered with ToolBehavior under a random GUID key.
 * Executing asks ToolBehavior to make that key current. Check and Uncheck switch an optional Draw
 * object on or off, call the subclass activate hooks, track the checked state and raise
 * CanExecuteChanged. A finished drawing is forwarded to DrawComplete. InitializeTool must run
 * before QueryExecute, since the key is unset until then.
 */
using System.Windows;
using System.Windows.Media.Imaging;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Extensibility;
using ESRI.ArcGIS.Client.Geometry;
using NavAddin;

namespace QueryAddin
{
    public abstract class QueryTool : QueryCommand, IToggleCommand, INavTool
    {
        private string _sKey;
        private bool _bActive;
        private Draw _drQuery;

        protected abstract void ActivateTool();
        protected abstract void DeactivateTool();
        protected abstract void DrawComplete(Geometry g);

        /// <summary>
        /// With the defaults no cursor is made and the hot point is (0,0); a Draw object exists
        /// only for a mode other than None.
        /// </summary>
        public void InitializeTool(DrawMode MyDrawMode = DrawMode.None, BitmapImage MyCursorImage = null, Point MyHotPoint = new Point())
        {
            MouseCursorDef tCursorDef = null;
            if (MyCursorImage != null)
            {
                tCursorDef = new MouseCursorDef
                {
                    CursorImage = MyCursorImage,
                    HotSpot = MyHotPoint
                };
            }

            _sKey = System.Guid.NewGuid().ToString();
            ToolBehavior tb = ToolBehavior.Current;
            tb.RegisterTool(_sKey, this, tCursorDef);

            if (MyDrawMode != DrawMode.None)
            {
                Map tMap = MapApplication.Current.Map;
                _drQuery = new Draw(tMap);
                _drQuery.DrawMode = MyDrawMode;
                // Starts disabled so the map ignores drawing until Check enables it.
                _drQuery.IsEnabled = false;
                _drQuery.DrawComplete += _drQuery_DrawComplete;
            }
        }

        protected override void QueryExecute()
        {
            // set the current tool to this one
            ToolBehavior tb = ToolBehavior.Current;
            tb.SetTool(_sKey);
        }

        public bool IsChecked() 
        {
            return _bActive;
        }

        public void Check() 
        {
            if (_drQuery != null)
                _drQuery.IsEnabled = true;
            ActivateTool();
            _bActive = true;
            OnCanExecuteChanged();
        }

        public void Uncheck() 
        {
            if (_drQuery != null)
                _drQuery.IsEnabled = false;
            DeactivateTool();
            _bActive = false;
            OnCanExecuteChanged();
        }

        private void _drQuery_DrawComplete(object sender, DrawEventArgs e)
        {
            DrawComplete(e.Geometry);
        }
    }
}
