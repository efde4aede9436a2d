/*
 * Lets the user pick a highlight color or an eraser size for the map and passes the chosen mode to
 * a clsHighlighter engine bound to the map and the query results layer. Two HighlighterTool
 * objects are registered with ToolBehavior.Current under GUID IDs, each with its own cursor, and
 * when ToolBehavior checks or unchecks one, a handler sends its ToolType or None to the engine. A
 * menu choice changes a tool's ToolType, registers it again with a matching cursor, swaps the
 * button image and then activates the tool. The constructor has to create the engine and both
 * tools before SetCursor runs, because SetCursor reads their ToolType and ID.
 */
#pragma warning disable 1591

namespace QueryAddin
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Media.Animation;
    using ESRI.ArcGIS.Client.Geometry;
    using ESRI.ArcGIS.Client.Symbols;
    using NavAddin;
    using Map=ESRI.ArcGIS.Client.Map;
    using GraphicsLayer = ESRI.ArcGIS.Client.GraphicsLayer;
    using ESRI.ArcGIS.Client;
    using MapHelpers;
    using ESRI.ArcGIS.Client.Tasks;
    using ESRI.ArcGIS.Client.Extensibility;
    using System.Windows.Resources;
    using System.Windows.Media.Imaging;

    public partial class ucHighlighterTools : UserControl
    {
        /// <summary>
        /// Picks which of the two tools and buttons SetCursor and SetIcon act on, while
        /// HighlighterToolType carries the color or eraser size.
        /// </summary>
        enum MyToolType { Highlighter, Eraser };

        /// <summary>
        /// Holds no drawing logic; it only turns the tool manager's Check and Uncheck calls into
        /// Checked and Unchecked events that this control handles.
        /// </summary>
        class HighlighterTool : INavTool
        {
            /// <summary>
            /// Settable so that a menu choice changes what the same registered tool does the next
            /// time it is checked, keeping its ID.
            /// </summary>
            public HighlighterToolType ToolType { get; set; }

            #region INavTool Members

            public string ID { get; set; }

            public event EventHandler Checked;
            public event EventHandler Unchecked;

            public void Check()
            {
                // The constructor subscribes to both events before SetCursor registers the tool,
                // so handlers are attached by the time ToolBehavior can call Check or Uncheck.
                Checked(this, new EventArgs());
            }

            public void Uncheck()
            {
                Unchecked(this, new EventArgs());
            }

            #endregion
        }

        /// <summary>
        /// Created once per control and shared by both tools; only SetTool changes its mode
        /// afterwards.
        /// </summary>
        private clsHighlighter _engine;
        private HighlighterTool _highlighterTool;
        private HighlighterTool _eraserTool;

        public ucHighlighterTools()
        {
            InitializeComponent();

            _engine = new clsHighlighter();
            // Needs MapApplication.Current.Map and QueryBehavior.ResultsLayer to be available when
            // the control is constructed.
            _engine.Initialize(MapApplication.Current.Map, QueryBehavior.ResultsLayer);

            // Yellow is the starting highlight; the new GUID gives each control instance its own
            // tool IDs in ToolBehavior.
            this._highlighterTool = new HighlighterTool()
            {
                ToolType = HighlighterToolType.HighlightYellow,
                ID = Guid.NewGuid().ToString()
            };
            this._highlighterTool.Checked += new EventHandler(_highlighterTool_Checked);
            this._highlighterTool.Unchecked += new EventHandler(_highlighterTool_Unchecked);

            this._eraserTool = new HighlighterTool()
            {
                ToolType = HighlighterToolType.EraserEntire,
                ID = Guid.NewGuid().ToString()
            };
            this._eraserTool.Checked += new EventHandler(_eraserTool_Checked);
            this._eraserTool.Unchecked += new EventHandler(_eraserTool_Unchecked);

            this.btnHighlighter.Click += new RoutedEventHandler(btnHighlighter_Click);
            this.miHighlightYellow.Click += new RoutedEventHandler(miHighlightYellow_Click);
            this.miHighlightGreen.Click += new RoutedEventHandler(miHighlightGreen_Click);
            this.miHighlightBlue.Click += new RoutedEventHandler(miHighlightBlue_Click);

            this.btnEraser.Click += new RoutedEventHandler(btnEraser_Click);
            this.miEraseEntire.Click += new RoutedEventHandler(miEraseEntire_Click);
            this.miEraseSmall.Click += new RoutedEventHandler(miEraseSmall_Click);
            this.miEraseMedium.Click += new RoutedEventHandler(miEraseMedium_Click);
            this.miEraseLarge.Click += new RoutedEventHandler(miEraseLarge_Click);

            SetCursor(MyToolType.Highlighter);
            SetCursor(MyToolType.Eraser);
        }

        void _highlighterTool_Checked(object sender, EventArgs e)
        {
            // Reads ToolType at check time, so a color chosen earlier, for example Green, is the
            // mode the engine receives.
            _engine.SetTool(this._highlighterTool.ToolType);
        }

        void _highlighterTool_Unchecked(object sender, EventArgs e)
        {
            // Clears the engine to None no matter which color was active.
            _engine.SetTool(HighlighterToolType.None);
        }

        void _eraserTool_Checked(object sender, EventArgs e)
        {
            _engine.SetTool(this._eraserTool.ToolType);
        }

        void _eraserTool_Unchecked(object sender, EventArgs e)
        {
            _engine.SetTool(HighlighterToolType.None);
        }

        // Button Events

        private void btnHighlighter_Click(object sender, RoutedEventArgs e)
        {
            // Activation goes through ToolBehavior by ID instead of calling the engine, so
            // ToolBehavior switches tools and calls Check, which then sets the engine mode.
            ToolBehavior tm = ToolBehavior.Current;
            tm.SetTool(this._highlighterTool.ID);
        }

        void miHighlightYellow_Click(object sender, RoutedEventArgs e)
        {
            this._highlighterTool.ToolType = HighlighterToolType.HighlightYellow;
            // Must come after the ToolType assignment, because SetCursor and SetIcon read the new
            // value.
            SetCursor(MyToolType.Highlighter);
            SetIcon(MyToolType.Highlighter);

            // Reuses the button handler with null arguments, which it never reads.
            btnHighlighter_Click(null, null);
        }

        void miHighlightGreen_Click(object sender, RoutedEventArgs e)
        {
            this._highlighterTool.ToolType = HighlighterToolType.HighlightGreen;
            SetCursor(MyToolType.Highlighter);
            SetIcon(MyToolType.Highlighter);

            btnHighlighter_Click(null, null);
        }

        void miHighlightBlue_Click(object sender, RoutedEventArgs e)
        {
            this._highlighterTool.ToolType = HighlighterToolType.HighlightBlue;
            SetCursor(MyToolType.Highlighter);
            SetIcon(MyToolType.Highlighter);

            btnHighlighter_Click(null, null);
        }

        private void btnEraser_Click(object sender, RoutedEventArgs e)
        {
            ToolBehavior tm = ToolBehavior.Current;
            tm.SetTool(this._eraserTool.ID);
        }

        void miEraseEntire_Click(object sender, RoutedEventArgs e)
        {
            this._eraserTool.ToolType = HighlighterToolType.EraserEntire;
            // Every eraser size falls into SetCursor's default case and shares one cursor image,
            // so only the button icon shows the size.
            SetCursor(MyToolType.Eraser);
            SetIcon(MyToolType.Eraser);

            btnEraser_Click(null, null);
        }

        void miEraseSmall_Click(object sender, RoutedEventArgs e)
        {
            this._eraserTool.ToolType = HighlighterToolType.EraserSmall;
            SetCursor(MyToolType.Eraser);
            SetIcon(MyToolType.Eraser);

            btnEraser_Click(null, null);
        }

        void miEraseMedium_Click(object sender, RoutedEventArgs e)
        {
            this._eraserTool.ToolType = HighlighterToolType.EraserMedium;
            SetCursor(MyToolType.Eraser);
            SetIcon(MyToolType.Eraser);

            btnEraser_Click(null, null);
        }

        void miEraseLarge_Click(object sender, RoutedEventArgs e)
        {
            this._eraserTool.ToolType = HighlighterToolType.EraserLarge;
            SetCursor(MyToolType.Eraser);
            SetIcon(MyToolType.Eraser);

            btnEraser_Click(null, null);
        }

        /// <summary>
        /// Builds the cursor for the tool's current ToolType and registers the tool again under its
        /// existing ID, so ToolBehavior shows a cursor that matches the chosen mode.
        /// </summary>
        private void SetCursor(MyToolType type)
        {
            HighlighterTool tool = null;
            switch (type)
            {
                case MyToolType.Highlighter:
                    tool = this._highlighterTool;
                    break;
                case MyToolType.Eraser:
                    tool = this._eraserTool;
                    break;
                default:
                    break;
            }

            // A relative component path into the QueryAddin.Addins assembly's Images folder, to
            // which the file name is added.
            string cursorImage = "/QueryAddin.Addins;component/Images/";
            switch (tool.ToolType)
            {
                case HighlighterToolType.HighlightYellow:
                    cursorImage += "CursorHighlighterYellow.png";
                    break;
                case HighlighterToolType.HighlightGreen:
                    cursorImage += "CursorHighlighterGreen.png";
                    break;
                case HighlighterToolType.HighlightBlue:
                    cursorImage += "CursorHighlighterBlue.png";
                    break;
                // Handles None and all four eraser types.
                default:
                    cursorImage += "CursorEraser.png";
                    break;
            }

            // With (8, 8) the click point sits 8 pixels right of and 8 pixels below the image's
            // top-left corner.
            Point hotspot = new Point(8, 8);
            Uri myUri = new Uri(cursorImage, UriKind.Relative);
            // The image files must be built into the assembly as resources at these paths for the
            // stream to be found.
            StreamResourceInfo streamResourceInfo = Application.GetResourceStream(myUri);
            BitmapImage customCursorImage = new BitmapImage();
            customCursorImage.SetSource(streamResourceInfo.Stream);
            NavAddin.MouseCursorDef mouseDef = new MouseCursorDef()
                    {
                        CursorImage = customCursorImage,
                        HotSpot = hotspot
                    };

            ToolBehavior tm = ToolBehavior.Current;
            // Called again on each mode change with the same ID and tool object, so only the
            // cursor definition changes between calls.
            tm.RegisterTool(tool.ID, tool, mouseDef);
        }

        /// <summary>
        /// Puts an image on the tool's button that shows the selected color or eraser size.
        /// </summary>
        private void SetIcon(MyToolType type)
        {
            Button btn = null;
            HighlighterToolType ht = HighlighterToolType.None;
            switch (type)
            {
                case MyToolType.Highlighter:
                    btn = this.btnHighlighter;
                    ht = this._highlighterTool.ToolType;
                    break;
                case MyToolType.Eraser:
                    btn = this.btnEraser;
                    ht = this._eraserTool.ToolType;
                    break;
                default:
                    break;
            }

            string iconImage = "/QueryAddin.Addins;component/Images/";
            // Each value the menu handlers and constructor assign has its own image case here.
            switch (ht)
            {
                case HighlighterToolType.HighlightYellow:
                    iconImage += "HighlightYellow.png";
                    break;
                case HighlighterToolType.HighlightGreen:
                    iconImage += "HighlightGreen.png";
                    break;
                case HighlighterToolType.HighlightBlue:
                    iconImage += "HighlightBlue.png";
                    break;
                case HighlighterToolType.EraserEntire:
                    iconImage += "EraseEntire.png";
                    break;
                case HighlighterToolType.EraserSmall:
                    iconImage += "EraseSmall.png";
                    break;
                case HighlighterToolType.EraserMedium:
                    iconImage += "EraseMedium.png";
                    break;
                case HighlighterToolType.EraserLarge:
                    iconImage += "EraseLarge.png";
                    break;
            }

            Uri myUri = new Uri(iconImage, UriKind.Relative);
            StreamResourceInfo streamResourceInfo = Application.GetResourceStream(myUri);
            BitmapImage customIconImage = new BitmapImage();
            customIconImage.SetSource(streamResourceInfo.Stream);

            // A new Image element replaces the button's whole content on each call.
            Image ico = new Image();
            ico.Source = customIconImage;
            btn.Content = ico;
        }
    }
}

#pragma warning restore 1591
