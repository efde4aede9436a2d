using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Media;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Extensibility;

namespace NavAddin
{
    /// <summary>
    /// Keeps the map tools by key, makes one of them current and shows its cursor image on the map
    /// </summary>
    [DisplayName("Tool Behavior")]
    [Export(typeof(Behavior<Map>))]
    public class ToolBehavior : Behavior<Map>
    {
        /// <summary>
        /// the last instance attached to a map; null until OnAttached has run
        /// </summary>
        public static ToolBehavior Current { get; private set; }

        private Dictionary<string, INavTool> _tools = new Dictionary<string, INavTool>();
        private Dictionary<string, MouseCursorDef> _cursors = new Dictionary<string, MouseCursorDef>();
        /// <summary>
        /// null until the first SetTool, so that call unchecks nothing
        /// </summary>
        private string _sCurrentKey;
        private CursorAdorner _adorner;

        protected override void OnAttached()
        {
            base.OnAttached();
            Current = this;
            AssociatedObject.MouseMove += Map_MouseMove;
            AssociatedObject.MouseLeave += Map_MouseMove;     // off the map the image is not drawn
        }

        // stores the tool, or replaces the one under the same key
        public void RegisterTool(string sKey, INavTool tool, MouseCursorDef cursor)
        {
            _tools[sKey] = tool;
            _cursors[sKey] = cursor;
        }

        // unchecks the current tool and checks the new one; the same key again re-checks it
        public void SetTool(string sKey)
        {
            if (_sCurrentKey != null)
                _tools[_sCurrentKey].Uncheck();
            _sCurrentKey = sKey;
            // a key never given to RegisterTool throws KeyNotFoundException here, after the
            // previous tool was already unchecked
            _tools[sKey].Check();

            MouseCursorDef cursor = _cursors[sKey];
            Map MyMap = AssociatedObject;
            // a null cursor keeps the system arrow; otherwise the system pointer is hidden and the
            // adorner draws the image
            MyMap.Cursor = (cursor == null) ? Cursors.Arrow : Cursors.None;
            // GetAdornerLayer gives null while the map has no adorner layer above it; the adorner
            // is then created by a later SetTool that finds one
            if (_adorner == null && AdornerLayer.GetAdornerLayer(MyMap) != null)
            {
                _adorner = new CursorAdorner(MyMap);
                AdornerLayer.GetAdornerLayer(MyMap).Add(_adorner);
            }
            if (_adorner != null)
            {
                _adorner.CursorDef = cursor;
                // redrawn now, so the new image shows without waiting for the mouse to move
                _adorner.InvalidateVisual();
            }
        }

        void Map_MouseMove(object sender, MouseEventArgs e)
        {
            // nothing to move until SetTool has created the adorner
            if (_adorner == null)
                return;
            _adorner.Position = e.GetPosition(AssociatedObject);
            _adorner.InvalidateVisual();
        }

        /// <summary>
        /// Draws the cursor image at the pointer, less the hot spot, while the pointer is over the map
        /// </summary>
        private class CursorAdorner : Adorner
        {
            public MouseCursorDef CursorDef;
            public Point Position;

            public CursorAdorner(UIElement MyMap) : base(MyMap)
            {
                // the image must not take the mouse input meant for the map underneath
                IsHitTestVisible = false;
            }

            protected override void OnRender(DrawingContext dc)
            {
                // after MouseLeave IsMouseOver is false, so the redraw triggered there clears the
                // image
                if (CursorDef == null || CursorDef.CursorImage == null || !AdornedElement.IsMouseOver)
                    return;
                // e.g. pointer (100, 50) and HotSpot (8, 8) draw a 32 x 32 image at (92, 42), at
                // its pixel size
                Rect rc = new Rect(Position.X - CursorDef.HotSpot.X, Position.Y - CursorDef.HotSpot.Y,
                                   CursorDef.CursorImage.PixelWidth, CursorDef.CursorImage.PixelHeight);
                dc.DrawImage(CursorDef.CursorImage, rc);
            }
        }
    }
}
