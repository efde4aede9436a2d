/*
 * Shows a user control as a floating toolbar inside a Popup that the user can drag by its grip.
 * ShowToolbar creates the popup once, placing it at the next cascading point from
 * ucParentWindow.Offset, and later calls just reopen it. HideToolbar closes the popup without
 * discarding it, so its position is kept. Dragging the grip adds the drag deltas to the popup
 * offsets.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;

namespace MapHelpers
{
    public partial class ucToolbar : UserControl
    {
        Popup _popup;

        //--------------------------------------------------------------------------------
        public ucToolbar()
        {
            InitializeComponent();
            this.Grip.DragDelta += new DragDeltaEventHandler(Grip_DragDelta);
        }

        //--------------------------------------------------------------------------------
        public void SetContent(UserControl uc)
        {
            // Each call adds another child to the panel.
            this.ContainerPanel.Children.Add(uc);
        }//...function

        //--------------------------------------------------------------------------------
        public void ShowToolbar()
        {
            if (_popup == null)
            {
                _popup = new Popup();
                _popup.Child = this;

                Point ptOffset = ucParentWindow.Offset;
                _popup.HorizontalOffset = ptOffset.X;
                _popup.VerticalOffset = ptOffset.Y;
                _popup.IsOpen = true;
            }
            // On later calls this reopens a popup closed by HideToolbar, keeping its dragged
            // position.
            _popup.IsOpen = true;
        }

        //--------------------------------------------------------------------------------
        public void HideToolbar()
        {
            if (_popup != null)
                _popup.IsOpen = false;
        }

        //--------------------------------------------------------------------------------
        void Grip_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // Moves by the drag distance: a drag 15 right and 5 up shifts the offsets by +15 and
            // -5.
            _popup.HorizontalOffset += e.HorizontalChange;
            _popup.VerticalOffset += e.VerticalChange;
        }

    }//...ucToolbar
}
