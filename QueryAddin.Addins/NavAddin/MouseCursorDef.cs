using System.Windows;
using System.Windows.Media.Imaging;

namespace NavAddin
{
    /// <summary>
    /// The image the map shows at the pointer while a tool is current; HotSpot is the pointer's place in it
    /// </summary>
    public class MouseCursorDef
    {
        public BitmapImage CursorImage { get; set; }
        /// <summary>
        /// HotSpot is in image pixels and is subtracted from the pointer position, so (0, 0) puts
        /// the image's top-left corner at the pointer.
        /// </summary>
        public Point HotSpot { get; set; }
    }
}
