// Stand-in for ESRI.ArcGIS.Client.Symbols (ArcGIS client API): the symbols the add-in sets on graphics.
// They hold their brushes and sizes; the map stand-in draws no layers.
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.esri.com/arcgis/client/2009", "ESRI.ArcGIS.Client.Symbols")]

namespace ESRI.ArcGIS.Client.Symbols
{
    public class Symbol
    {
    }

    public class SimpleMarkerSymbol : Symbol
    {
        public enum SimpleMarkerStyle { Circle }

        public Brush Color { get; set; }
        public double Size { get; set; }
        public SimpleMarkerStyle Style { get; set; }
    }

    public class SimpleLineSymbol : Symbol
    {
        public SimpleLineSymbol() { }

        public SimpleLineSymbol(Color color, double dWidth)
        {
            Color = new SolidColorBrush(color);
            Width = dWidth;
        }

        public Brush Color { get; set; }
        public double Width { get; set; }
    }

    public class SimpleFillSymbol : Symbol
    {
        public Brush Fill { get; set; }
        public Brush BorderBrush { get; set; }
        public double BorderThickness { get; set; }
    }

    public class MarkerSymbol : Symbol
    {
        public ControlTemplate ControlTemplate { get; set; }
    }
}
