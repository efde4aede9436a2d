using System;
using System.Windows.Input;
using ESRI.ArcGIS.Client.Extensibility;

namespace NavAddin
{
    /// <summary>
    /// A command that is set up on its first Execute and follows the map's extent from then on
    /// </summary>
    public abstract class NavCommand : ICommand
    {
        /// <summary>
        /// ExtentChanged is subscribed only while this flag is false, so the handler is never added
        /// twice.
        /// </summary>
        private bool _bInitialized;

        protected abstract bool NavEnabled();
        protected abstract void NavInitialized();
        protected abstract void NavExecute();
        protected abstract void NavExtentUpdated();

        public bool CanExecute(object parameter)
        {
            return NavEnabled();
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            if (!_bInitialized)
            {
                // the map and QueryBehavior are ready by the first click
                _bInitialized = true;
                // NavInitialized runs before the first NavExecute and before any NavExtentUpdated.
                NavInitialized();
                MapApplication.Current.Map.ExtentChanged += Map_ExtentChanged;
            }
            NavExecute();
        }

        private void Map_ExtentChanged(object sender, EventArgs e)
        {
            NavExtentUpdated();
            // raised after every extent change, so callers read NavEnabled again for the new
            // extent
            if (CanExecuteChanged != null)
                CanExecuteChanged(this, new EventArgs());
        }
    }
}
