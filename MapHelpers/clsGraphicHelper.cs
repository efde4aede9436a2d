using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Geometry;
using ESRI.ArcGIS.Client.Symbols;
using Geometry = ESRI.ArcGIS.Client.Geometry.Geometry;
using PointCollection = ESRI.ArcGIS.Client.Geometry.PointCollection;

namespace MapHelpers
{
	/// <summary>
	/// Provides helpers for performing simple actions with graphics on the map
	/// </summary>
	public class clsGraphicHelper
	{
		/// <summary>
		/// Opaque pure red (alpha 255). It is used for the line and crosshair symbols, while point
		/// and fill symbols use a Colors.Red brush.
		/// </summary>
		private Color _FlashColor;

		/// <summary>
		/// Constructor
		/// </summary>
		public clsGraphicHelper ()
		{
			_FlashColor = new Color ();
			_FlashColor.A = 255;
			_FlashColor.R = 255;
			_FlashColor.G = 0;
			_FlashColor.B = 0;
		}
		/// <summary>
		/// Flashes the given geometry on the map
		/// </summary>
		/// <param name="MyMap">Map to flash geometry upon</param>
		/// <param name="g">Geometry to flash</param>
		/// <param name="ptCenter">Center point of geometry to highlight (only highlights if within extent)</param>
		public void FlashGeometry(Map MyMap, Geometry g, MapPoint ptCenter = null)
		{
			Envelope env = MyMap.Extent;

			//don't bother unless it's identified a geometry in current extent
			if (!env.Intersects (g.Extent)) return;

			bool bFlashLines = false;
			Polyline line = null;
			// The crosshair is drawn only when a centre point is given and it lies inside the
			// current extent.
			if ((ptCenter != null) && env.Intersects (ptCenter.Extent))
			{
				//highlight the center if within the extent
				bFlashLines = true;

				//center point crosshairs
				line = CrossHair (env, ptCenter);
			}

			//create a new graphic to highlight the feature
			GraphicsLayer gLayer = null;
			// There is no break, so the last visible layer whose renderer does not take precedence
			// wins.
			foreach (Layer lyr in MyMap.Layers)
			{
				if (lyr is GraphicsLayer)
				{
					if (lyr.Visible)
					{
						GraphicsLayer gl = (GraphicsLayer)lyr;
						if (gl.RendererTakesPrecedence == false)
						{
							//general purpose graphics layer, use it
							gLayer = gl;
						}
					}
				}
			}
			// Without such a layer nothing is drawn and no timer starts.
			if(gLayer == null)return;

			Color fillColor = _FlashColor;
			Brush br = new SolidColorBrush(Colors.Red);

			//create symbol
			Symbol symbol;
			// Anything that is not a point, multipoint or polyline, such as a polygon or envelope,
			// gets the fill symbol.
			if ((g is MapPoint) || (g is MultiPoint))
			{
				symbol = new SimpleMarkerSymbol
				{
				Color = br,
				Style = SimpleMarkerSymbol.SimpleMarkerStyle.Circle,
				Size = 16
				};
			}
			else if (g is Polyline)
			{
				symbol = new SimpleLineSymbol
				(fillColor, 4);
			}
			else
			{
				symbol = new SimpleFillSymbol
				{
				Fill = br,
				BorderBrush = br,
				BorderThickness = 4,
				};
			}
			Graphic grFeat = new Graphic ();
			grFeat.Geometry = g;
			grFeat.Symbol = symbol;
			Graphic grLines = null;
			if(bFlashLines)
			{
				grLines = new Graphic ();
				grLines.Geometry = line;
				grLines.Symbol = new SimpleLineSymbol(fillColor, 2);
			}

			// The timer ticks every 100 ms. Tick 0 (about 100 ms) adds the feature. Tick 3 (about
			// 400 ms) adds the crosshair, or ends the flash if there is none. Tick 4 (about 500
			// ms) ends it. The closure keeps the counter across ticks.
			int iCounter = 0;
			DispatcherTimer timer = new DispatcherTimer();
			timer.Interval = new TimeSpan(0, 0, 0, 0, 100);
			timer.Tick += delegate(object s, EventArgs args)
			{
				bool bDone = false;
				switch(iCounter)
				{
				case 0:
					//add feature
						gLayer.Graphics.Add(grFeat);
						gLayer.Refresh();
					break;
					
				case 3:
					//add lines, keep feature 
					if (bFlashLines)
					{
						gLayer.Graphics.Add(grLines);
						gLayer.Refresh();
					}
					else
					{
						bDone = true;
					}
					break;

				case 4:
					bDone = true;
					break;
				}

				iCounter++;

				if (bDone)
				{
					//remove feature
					gLayer.Graphics.Remove(grFeat);
					
					//remove lines 
					if (bFlashLines)
					{
						gLayer.Graphics.Remove(grLines);
					}

					//stop timer, erase layer
					gLayer.Refresh();
					timer.Stop();
				}
			};
			timer.Start();
		}
		#region PrivateHelpers
		/// <summary>
		/// Creates crosshairs to highlight a location
		/// </summary>
		/// <param name="env">Full active extent</param>
		/// <param name="pt">Location of crosshairs</param>
		/// <returns>Polyline containing the crossing lines</returns>
		private Polyline CrossHair(Envelope env, MapPoint pt)
		{
			// Two separate paths, so the lines cross without joining. They span the whole extent
			// passed in, not the geometry.
			ObservableCollection<PointCollection> pcpt = new ObservableCollection<PointCollection>();

			//horizontal crosshair over full width
			PointCollection pc1 = new PointCollection();
			pc1.Add (new MapPoint(env.XMin, pt.Y));
			pc1.Add (new MapPoint(env.XMax, pt.Y));
			pcpt.Add(pc1);

			//vertical crosshair over full height
			PointCollection pc2 = new PointCollection();
			pc2.Add (new MapPoint(pt.X, env.YMin));
			pc2.Add (new MapPoint(pt.X, env.YMax));
			pcpt.Add(pc2);
		
			Polyline line = new Polyline();
			line.Paths = pcpt;
			line.SpatialReference = pt.SpatialReference;

			return line;
		}
		#endregion
	}
}
