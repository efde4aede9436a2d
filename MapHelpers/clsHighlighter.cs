using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Geometry;
using ESRI.ArcGIS.Client.Symbols;
using Geometry = ESRI.ArcGIS.Client.Geometry.Geometry;


namespace MapHelpers
{
	/// <summary>
	/// Provides map highlights for a drawn shape, and allows partial and entire erasures, if needed
	/// </summary>
	public class clsHighlighter
	{
		#region Class Data
		private HighlighterToolType _CurrentTool;		//the current highlight/erase tool being used
		private Map _Map;								//map to use for drawing
		private GraphicsLayer _lyrHighlight;			//the map layer for the highlighting
        private clsGeometryHelper _gh;	                //the helper to buffer/intersect/difference geometry operations
		private Draw _Highlight;				        //to draw the highlighter lines, or in the case of erase tools, the erase region
		#endregion

		#region PublicMethods
		/// <summary>
		/// Must run before SetTool or any drawing. The draw tool starts disabled, in freehand mode,
		/// with no tool selected.
		/// </summary>
		public void Initialize(Map MyMap, GraphicsLayer lyrHighlight)
		{
			_CurrentTool = HighlighterToolType.None;
			_Map = MyMap;
			_lyrHighlight = lyrHighlight;

			string Url = clsHelperCollection.GeometryHelper.Url;
			// This highlighter has its own geometry helper, so the completion events carry only
			// its own erase requests.
			_gh = new clsGeometryHelper();
			_gh.Initialize(Url);
			_gh.BufferCompleted += new EventHandler<GeometryResultArgs>(_gh_BufferCompleted);
            _gh.IntersectCompleted += new EventHandler<GeometryResultArgs>(_gh_IntersectCompleted);
            _gh.DifferenceCompleted += new EventHandler<DifferenceResultArgs>(_gh_DifferenceCompleted); 
            _gh.Failed+=new EventHandler<HelperFailedArgs>(_gh_Failed);

			_Highlight = new Draw(_Map);
			_Highlight.DrawMode = DrawMode.Freehand;
			_Highlight.IsEnabled = false;
			_Highlight.DrawComplete += new EventHandler<DrawEventArgs>(_Highlight_DrawComplete);
		}
		/// <summary>
		/// Sets the tool to use (sets draw mode)
		/// </summary>
		/// <param name="htType"></param>
		public void SetTool(HighlighterToolType htType)
		{
			// Stored first because GetLineSymbol and GetPixelSize both read the current tool.
			_CurrentTool = htType;
			// Every tool except None enables drawing. Only EraserEntire takes a single point
			// click; the rest draw freehand.
			DrawMode dm = DrawMode.Freehand;
			bool bEnable = true;
			switch (htType)
			{
			case HighlighterToolType.None:
				bEnable = false;
				break;

			case HighlighterToolType.EraserEntire:
				dm = DrawMode.Point;
				break;
			}
			_Highlight.DrawMode = dm;
			if (dm == DrawMode.Freehand)
			{
				//draw the line with the right color
				_Highlight.LineSymbol = GetLineSymbol();
			}
			_Highlight.IsEnabled = bEnable;
		}
		#endregion

		#region PrivateMethods
		//drawing the erase regions and buffering their geometry
		private void _Highlight_DrawComplete(object sender, DrawEventArgs e)
		{
			double dPixelSize = GetPixelSize ();
			// Converts pixels to map units. For example, EraserLarge is 8 px, and at a resolution
			// of 2 map units per pixel that gives 16.
			double dMapSize = dPixelSize * _Map.Resolution;

			switch(_CurrentTool)
			{
			case HighlighterToolType.EraserEntire:
				//the drawn geometry is a point, so buffer by the extent to create an erase rectangle
				MapPoint mp = (MapPoint)e.Geometry;
				// A square centred on the click with half-width dMapSize. EraserEntire uses the 6
				// px default, so at resolution 2 the square is 24 map units wide.
				Envelope extEntire = new Envelope(mp.X - dMapSize, mp.Y - dMapSize, mp.X + dMapSize, mp.Y + dMapSize);
				Erase (extEntire, true);
				break;

			case HighlighterToolType.HighlightYellow:
			case HighlighterToolType.HighlightGreen:
			case HighlighterToolType.HighlightBlue:
				Highlight (e.Geometry);
				break;

			// Reached by EraserSmall, EraserMedium and EraserLarge. None never gets here because
			// its drawing is disabled.
			default:
				//buffer the line before erasing
				_gh.BufferAsync(e.Geometry, dMapSize, null);
				break;
			}
		}
		//after buffering, erase the currently highlighted geometries
		private void _gh_BufferCompleted(object sender, GeometryResultArgs e)
		{
			Geometry g = e.Geometry;
			Erase(g, false);
		}

		//erase is intersecting highlighted geometry against the buffered erase area, then doing a difference
		//to remove the intersected part
		private void _gh_IntersectCompleted(object sender, GeometryResultArgs e)
        {
            // The erase runs as a chain of single requests. Each completion handles list[Index]
            // and only then sends the next, so only one request is out at a time. EraseList is a
            // struct, so this cast yields a copy, and the advanced Index travels in the copy
            // passed on.
            Geometry gResult = e.Geometry;
            EraseList user = (EraseList)e.UserState;
            var list = user.GraphicList;
            int iIndex = user.Index;
            var graphic = list[iIndex];

            //if the intersection part isn't empty, remove the whole highlighted geometry
            if(gResult.Extent != null)_lyrHighlight.Graphics.Remove(graphic);

            if (iIndex == list.Count - 1)
            {
				//finished with erase, update the layer
				_lyrHighlight.Refresh();
				return;
            }

            //do another intersection with the old graphic
            iIndex++;
            graphic = list[iIndex];
            user.Index = iIndex;
            _gh.IntersectionAsync(graphic.Geometry, user.Geometry, user);
        }

		//difference is removing the already erased, intersected part from all highlighted geometries
		private void _gh_DifferenceCompleted(object sender, DifferenceResultArgs e)
		{
			// Erase cleared the layer before the chain started, so only the pieces returned here
			// come back. A graphic whose difference is empty disappears.
			var results = e.Result;
			var user = (EraseList)e.UserState;
			var list = user.GraphicList;
			int iIndex = user.Index;
			var graphic = list[iIndex];

			//add each resulting graphic to the erase layer
			foreach (Graphic g in results)
			{
				//but it has the original symbol of the graphic it's clipped out from
				g.Symbol = graphic.Symbol;
				_lyrHighlight.Graphics.Add(g);
			}
			if (iIndex == list.Count - 1)
			{
				//finished with erase, update the layer
				_lyrHighlight.Refresh();
				return;
			}

			//do another difference to remove the small bit of the intersection that 
			//is included as part of this graphic
			iIndex++;
			graphic = list [iIndex];
			user.Index = iIndex;
			_gh.DifferenceAsync(graphic, user.Geometry, user);
		}

		//some buffer/drawn error occurred, but what can you do?  Nothing.
		private void _gh_Failed(object sender, HelperFailedArgs e)
		{
			string s = "Geometry operation failed:\n" + e.Error.Message;
			MessageBox.Show(s, "Query Helper", MessageBoxButton.OK);
		}

        //highlight is just copying the geometry and symbol of the drawn line
        private void Highlight(Geometry g)
        {
			Graphic graphic = new Graphic();
			graphic.Geometry = g;
			// Reuses the draw tool's symbol, so the stored highlight matches the colour and width
			// the user drew with.
			graphic.Symbol = _Highlight.LineSymbol;
			_lyrHighlight.Graphics.Add(graphic);
			_lyrHighlight.Refresh();
        }

        /// <summary>
        /// erasing log variables
        /// </summary>
        private struct EraseList
        {
            public List<Graphic> GraphicList;
            public int Index;
            public Geometry Geometry;
        }

		/// <summary>
		/// Performs the erase operation on all current highlighted geometries
		/// </summary>
		/// <param name="g">Geometry to perform intersect/difference with</param>
		/// <param name="bEntire">True to erase entirely the intersected area, else False to erase portions</param>
		private void Erase(Geometry g, bool bEntire)
        {
            //get a list of the current highlighted graphics
            List<Graphic> gfx = new List<Graphic>();
            // A snapshot, because the chain removes from or clears the layer's collection while
            // walking this list by index.
            foreach (Graphic g2 in _lyrHighlight.Graphics)
            {
                gfx.Add(g2);
            }

            //get out if there's nothing to erase
            if (gfx.Count == 0) return;

            //configure the user state
            EraseList user = new EraseList();
            user.GraphicList = gfx;
            user.Index = 0;
            user.Geometry = g;
            var graphic = gfx[0];

			// Entire mode keeps the layer and drops whole graphics that touch the region. Partial
			// mode rebuilds the layer from the difference results.
			if (bEntire)
			{
                //update the geometry helper task with the intersection and start the async operation
				_gh.IntersectionAsync(graphic.Geometry, g, user);
			}
			else
			{
				//clear the erase layer and update the geometry helper task with the difference
				_lyrHighlight.Graphics.Clear();
                _gh.DifferenceAsync(gfx[0], g, user);
			}
		}

		/// <summary>
		/// Creates the appropriate color line symbol for the draw of the highlights
		/// </summary>
		/// <returns>Appropriately colored line of the current pixel size</returns>
		private SimpleLineSymbol GetLineSymbol()
		{
			// Highlighters are half transparent (alpha 127 of 255). Erasers draw in opaque white.
			Color cl;
			switch (_CurrentTool)
			{
			case HighlighterToolType.HighlightYellow:
				cl = Colors.Yellow;
				cl.A = 127;
				break;

			case HighlighterToolType.HighlightGreen:
				cl = Colors.Green;
				cl.A = 127;
				break;

			case HighlighterToolType.HighlightBlue:
				cl = Colors.Cyan;
				cl.A = 127;
				break;

			default:
				cl = Colors.White;
				break;
			}

			double dPixelSize = GetPixelSize();
			SimpleLineSymbol sym = new SimpleLineSymbol(cl, dPixelSize);
			return sym;
		}

		/// <summary>
		/// Gets the "thickness" in pixels for the current line highlight or erase region
		/// </summary>
		/// <returns>Size of line (diameter) or erase region (buffered distance in pixels)</returns>
		private double GetPixelSize()
		{
			// 6 px applies to the highlighters and to EraserEntire.
			double dSize = 6;
			switch (_CurrentTool)
			{
			case HighlighterToolType.EraserSmall:
				dSize = 1;
				break;
			case HighlighterToolType.EraserMedium:
				dSize = 4;
				break;
			case HighlighterToolType.EraserLarge:
				dSize = 8;
				break;
			}

			return dSize;
		}
		#endregion
	}
}
