/*
 * Hosts a user control inside a floating window from the ArcGIS viewer application, with an
 * optional drag grip for resizing. SetContent places the control and shows or collapses the grip.
 * The first ShowWindow asks MapApplication to open the window, takes the resulting FloatingWindow
 * as this control's parent, and positions its popup from a shared static offset that ucToolbar
 * also uses. Later ShowWindow and HideWindow calls only toggle visibility, and closing the window
 * hides it instead, so the same window object is reused.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ESRI.ArcGIS.Client.Extensibility;
using System.ComponentModel;
using ESRI.ArcGIS.Client;

namespace MapHelpers
{
    /// <summary>
    /// This UserControl provides a content frame that is shown in a floating window
    /// Simply add the contructor:
    /// 
    ///    ucParentWindow parent = new ucParentWindow();
    ///    parent.SetContent(new My_UserControl(), true);
    ///    parent.ShowWindow();
    ///
    /// The previous example shows the My_UserControl and allows it to be resized
    /// Pass false instead to prevent resizing
    /// </summary>
    public partial class ucParentWindow : UserControl, MapHelpers.IParentWindow
    {
        ESRI.ArcGIS.Client.Application.Controls.FloatingWindow _fw;

        /// <summary>
        /// Static so every window shares one running offset, letting each new one open further down
        /// and right than the last.
        /// </summary>
        static double _dHorizontalOffset = 0;
        static double _dVerticalOffset = 0;
        /// <summary>
        /// Per-call step sizes, each 1/50 of the map's rendered width or height.
        /// </summary>
        static double _dH, _dV;

        UserControl _uc;
        string _sTitle = "";
        bool _bResizable;

        public ucParentWindow()
        {
            InitializeComponent();

            this.PanelThumb.DragDelta += new System.Windows.Controls.Primitives.DragDeltaEventHandler(this.PanelGrip_DragDelta);
            this.PanelThumb.Cursor = System.Windows.Input.Cursors.Hand;
        }

        public static Point Offset
        {
            get 
            {
                // Zero marks the first call: a 1000×600 map gives steps of 20 and 12, so windows
                // open at (20,12), then (40,24), and so on. Nothing in this class resets the
                // offsets, so they keep growing.
                if (_dHorizontalOffset == 0)
                {
                    _dH = MapApplication.Current.Map.ActualWidth / 50;
                    _dV = MapApplication.Current.Map.ActualHeight / 50;
                }
                
                _dHorizontalOffset += _dH;
                _dVerticalOffset += _dV;

                return new Point(_dHorizontalOffset, _dVerticalOffset);
            }
        }

        public void SetContent(UserControl ucContent, bool bResizable)
        {
            _uc = ucContent;
            _bResizable = bResizable;

            _uc.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            _uc.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            // Each call adds another child; content added earlier stays in the panel.
            this.ContainerPanel.Children.Add(_uc);

            if (_bResizable)
            {
                this.Grip.Visibility = Visibility.Visible;
                this.PanelThumb.Visibility = Visibility.Visible;
            }
            else
            {
                this.Grip.Visibility = Visibility.Collapsed;
                this.PanelThumb.Visibility = Visibility.Collapsed;
            }
        }

        public void SetTitle(string sTitle)
        {
            _sTitle = sTitle;

            // Before the window exists the title is only stored, and ShowWindow passes it to
            // MapApplication on creation.
            if (_fw != null)
                _fw.Title = sTitle;
        }

        /// <summary>
        /// Shows the window, creating it through MapApplication the first time
        /// </summary>
        public void ShowWindow()
        {
            if (_fw == null)
            {
                MapApplication.Current.ShowWindow(_sTitle, this);
                // After MapApplication.ShowWindow this control's parent is taken to be the
                // FloatingWindow; top-left alignment makes the popup offsets count from the
                // top-left corner.
                _fw = (this.Parent as ESRI.ArcGIS.Client.Application.Controls.FloatingWindow);
                _fw.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                _fw.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;

                var oParent = _fw.Parent;
                // The cascading offset is applied only when the window sits in a Popup; otherwise
                // its default position stays.
                if (oParent is System.Windows.Controls.Primitives.Popup)
                {
                    System.Windows.Controls.Primitives.Popup popup = (oParent as System.Windows.Controls.Primitives.Popup);
                    Point ptOffset = ucParentWindow.Offset;
                    popup.HorizontalOffset = ptOffset.X;
                    popup.VerticalOffset = ptOffset.Y;
                }

                // Subscribed once, on creation, so every close request goes through the handler
                // below.
                _fw.Closing += new EventHandler<CancelEventArgs>(_fw_Closing);
            }
            else
            {
                _fw.Visibility = Visibility.Visible;
            }
        }

        public void HideWindow()
        {
            if (_fw != null)
                _fw.Visibility = Visibility.Collapsed;
        }

        void _fw_Closing(object sender, CancelEventArgs e)
        {
            // Cancelling the close and collapsing instead keeps _fw alive, so a later ShowWindow
            // only makes it visible again.
            e.Cancel = true;
            _fw.Visibility = Visibility.Collapsed;
        }

        private void PanelGrip_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            // The grip is already collapsed when resizing is off; this guard also ignores any drag
            // in that case.
            if (!_bResizable)
                return;

            double dHDiff = e.HorizontalChange;
            double dVDiff = e.VerticalChange;

            // The new size is the rendered size plus the drag delta, e.g. 300 wide dragged 20
            // right becomes 320.
            _uc.Width = _uc.ActualWidth + dHDiff;
            _uc.Height = _uc.ActualHeight + dVDiff;
        }

    }//...class
}
