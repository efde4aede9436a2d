using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace QueryAddin
{
    /// <summary>
    /// Silverlight members the add-in calls, given to their WPF types
    /// </summary>
    public static class clsWpfExtensions
    {
        public static void SetSource(this BitmapImage bi, Stream stream)
        {
            bi.BeginInit();
            bi.StreamSource = stream;
            // OnLoad reads the whole stream during EndInit, so the caller may close the stream
            // afterwards.
            bi.CacheOption = BitmapCacheOption.OnLoad;
            bi.EndInit();
        }

        // lets the pending rendering run, so a status text shows before a long operation
        public static void Refresh(this UIElement element)
        {
            // Invoke blocks until the queued work at Render priority or higher has run.
            element.Dispatcher.Invoke(DispatcherPriority.Render, new Action(delegate { }));
        }
    }
}
