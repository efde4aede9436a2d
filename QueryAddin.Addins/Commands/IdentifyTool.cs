/*
 * Makes identify a map tool. Once QueryBehavior is ready, it takes the shared identify control,
 * places it in a titled window, loads a custom cursor from the assembly's resources and registers
 * the tool with rectangle drawing. Activation, deactivation and each finished rectangle are passed
 * straight to that shared control.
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
    [DefaultIcon("/QueryAddin.Addins;component/Images/Identify.png")]
    [DisplayName("Identify")]
    [Export(typeof(ICommand))]
    [Description("Identify Tool")]
    public class IdentifyTool : QueryTool
    {
        private ucIdentify _uc;

        #region query overrides

        protected override void QueryInitialized() 
        {
            // open identify engine and pass it a reference to the parent window
            Map MyMap = MapApplication.Current.Map;
            ucParentWindow tParentWindow = new ucParentWindow();
            // Not a new control: FindCmd and MeasureTool are handed this same instance.
            _uc = QueryBehavior.IdentifyEngine;
            _uc.Initialize(MyMap,true,tParentWindow);

            tParentWindow.SetContent(_uc, true);
            tParentWindow.SetTitle("Identify");

            string sUri = "/QueryAddin.Addins;component/Images/CursorIdentify.png";
            Point Hot = new Point(4, 7);

            // create a custom cursor
            var uri = new System.Uri(sUri, System.UriKind.Relative);
            var info = Application.GetResourceStream(uri);
            var bi = new BitmapImage();
            bi.SetSource(info.Stream);

            // Registration happens here, inside QueryInitialized, so the tool has no ToolBehavior
            // key until QueryBehavior has raised Initialized.
            InitializeTool(DrawMode.Rectangle, bi, Hot);
        }

        protected override bool QueryEnabled()
        {
            return true;
        }

        protected override void QueryExecute()
        {
            base.QueryExecute();
        }

        #endregion

        #region QueryTool overrides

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
            _uc.DrawComplete(g);
        }

        #endregion
    }
}
