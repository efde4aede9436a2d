// Stand-in for the map viewer that hosts the add-in (ESRI.ArcGIS.Client.Extensibility and
// ESRI.ArcGIS.Client.Application.Controls): the current map, floating windows over it, the attached
// layer properties and the add-in attributes. A plain stand-in; the host example sets it up.
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace ESRI.ArcGIS.Client.Extensibility
{
    public class MapApplication
    {
        public static MapApplication Current { get; set; }

        public Map Map { get; set; }

        // the layer's title as the viewer shows it
        public static readonly DependencyProperty LayerNameProperty =
            DependencyProperty.RegisterAttached("LayerName", typeof(string), typeof(MapApplication));

        // puts the content into a floating window with the title, in an open popup over the map
        public void ShowWindow(string sTitle, FrameworkElement content)
        {
            // Closing the floating window here only collapses the window itself, so the popup it
            // sits in stays open over the map with nothing showing; the real viewer removes a
            // closed window from the map.
            Application.Controls.FloatingWindow fw = new Application.Controls.FloatingWindow { Title = sTitle, Content = content };
            Popup popup = new Popup { Child = fw, PlacementTarget = Map, Placement = PlacementMode.Relative };
            popup.IsOpen = true;
        }
    }

    public static class LayerProperties
    {
        public static readonly DependencyProperty IsVisibleInMapContentsProperty =
            DependencyProperty.RegisterAttached("IsVisibleInMapContents", typeof(bool), typeof(LayerProperties), new PropertyMetadata(true));
        public static readonly DependencyProperty IsPopupEnabledProperty =
            DependencyProperty.RegisterAttached("IsPopupEnabled", typeof(bool), typeof(LayerProperties), new PropertyMetadata(true));

        public static void SetIsVisibleInMapContents(Layer layer, bool bValue)
        {
            layer.SetValue(IsVisibleInMapContentsProperty, bValue);
        }

        public static void SetIsPopupEnabled(Layer layer, bool bValue)
        {
            layer.SetValue(IsPopupEnabledProperty, bValue);
        }
    }

    public interface IToggleCommand : ICommand
    {
        bool IsChecked();
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DisplayNameAttribute : Attribute
    {
        public DisplayNameAttribute(string sName) { Name = sName; }
        public string Name { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class CategoryAttribute : Attribute
    {
        public CategoryAttribute(string sCategory) { Category = sCategory; }
        public string Category { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DescriptionAttribute : Attribute
    {
        public DescriptionAttribute(string sDescription) { Description = sDescription; }
        public string Description { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DefaultIconAttribute : Attribute
    {
        public DefaultIconAttribute(string sIcon) { Icon = sIcon; }
        public string Icon { get; private set; }
    }
}

namespace ESRI.ArcGIS.Client.Application.Controls
{
    // a title bar with a close button above the content
    public class FloatingWindow : ContentControl
    {
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(FloatingWindow));

        public FloatingWindow()
        {
            FrameworkElementFactory title = new FrameworkElementFactory(typeof(TextBlock));
            title.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding("Title") { RelativeSource = System.Windows.Data.RelativeSource.TemplatedParent });
            FrameworkElementFactory close = new FrameworkElementFactory(typeof(Button));
            close.SetValue(ContentControl.ContentProperty, "X");
            close.SetValue(DockPanel.DockProperty, Dock.Right);
            close.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(Close_Click));
            FrameworkElementFactory bar = new FrameworkElementFactory(typeof(DockPanel));
            bar.SetValue(DockPanel.DockProperty, Dock.Top);
            bar.SetValue(Panel.BackgroundProperty, Brushes.LightSteelBlue);
            bar.AppendChild(close);
            bar.AppendChild(title);
            FrameworkElementFactory root = new FrameworkElementFactory(typeof(DockPanel));
            root.SetValue(Panel.BackgroundProperty, Brushes.White);
            root.AppendChild(bar);
            root.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            Template = new ControlTemplate(typeof(FloatingWindow)) { VisualTree = root };
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public event EventHandler<CancelEventArgs> Closing;

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            CancelEventArgs args = new CancelEventArgs();
            if (Closing != null)
                Closing(this, args);
            if (!args.Cancel)
                Visibility = Visibility.Collapsed;
        }
    }
}

namespace System.Windows.Interactivity
{
    // Stand-in for Blend's System.Windows.Interactivity.Behavior<T>
    public abstract class Behavior<T> where T : DependencyObject
    {
        public T AssociatedObject { get; private set; }

        /// <summary>
        /// Calling Attach again simply replaces AssociatedObject and runs OnAttached once more,
        /// whereas Blend's Behavior throws when it is attached to a second object; this stub also
        /// has no Detach or OnDetaching, so a behavior is never told it has been removed.
        /// </summary>
        public void Attach(T obj)
        {
            AssociatedObject = obj;
            OnAttached();
        }

        protected virtual void OnAttached() { }
    }
}
