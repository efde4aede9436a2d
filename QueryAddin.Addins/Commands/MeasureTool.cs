/*
 * Makes measuring a map tool. Once QueryBehavior is ready, it creates its own measure control in a
 * titled window, hands it the map, that window and the shared identify control, and registers the
 * tool with a custom cursor. Activation and deactivation go to the measure control.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Extensibility;
using ESRI.ArcGIS.Client.Geometry;
using MapHelpers;

namespace QueryAddin
{
    [Category("Query Add-in")]
    [DefaultIcon("/QueryAddin.Addins;component/Images/Measure.png")]
    [DisplayName("Measure")]
    [Export(typeof(ICommand))]
    [Description("Measure Tool")]
    public class MeasureTool : QueryTool
    {
        private ucMeasure _uc;

        protected override void QueryInitialized() 
        {
            Map MyMap = MapApplication.Current.Map;
            ucParentWindow tParentWindow = new ucParentWindow();
            _uc = new ucMeasure();
            tParentWindow.SetContent(_uc, true);
            tParentWindow.SetTitle("Measure");

            // Content is set before Initialize here, while IdentifyTool initializes its control
            // before wrapping it.
            _uc.Initialize(MapApplication.Current.Map, tParentWindow, QueryBehavior.IdentifyEngine);

            string sUri = "/QueryAddin.Addins;component/Images/CursorMeasure.png";
            Point Hot = new Point(5, 5);

            // create a custom cursor
            var uri = new System.Uri(sUri, System.UriKind.Relative);
            var info = Application.GetResourceStream(uri);
            var bi = new BitmapImage();
            bi.SetSource(info.Stream);

            // DrawMode.None means QueryTool creates no Draw object, so no finished drawing reaches
            // DrawComplete below; Check and Uncheck still call ActivateTool and DeactivateTool.
            InitializeTool(DrawMode.None, bi, Hot);
        }

        protected override bool QueryEnabled()
        {
            return true;
        }

        protected override void QueryExecute()
        {
            base.QueryExecute();
        }

        #region query tool overrides

        protected override void ActivateTool()
        {
            _uc.ActivateTool();
        }

        protected override void DeactivateTool()
        {
            _uc.DeactivateTool();
        }

        protected override void DrawComplete(Geometry g)
        {
            // do nothing for this tool
        }

        #endregion
    }
}
