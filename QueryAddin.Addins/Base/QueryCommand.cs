/*
 * Ties an ICommand to the shared QueryBehavior. The first CanExecute call either enables the
 * command at once or, if the behavior is not yet initialized, subscribes to its Initialized event
 * and returns false. When that event fires, the subclass hook runs and CanExecuteChanged is raised
 * so the UI asks again. After that, CanExecute defers to QueryEnabled.
 */
using System;
using System.Windows.Input;
using ESRI.ArcGIS.Client.Extensibility;

namespace QueryAddin
{
    public abstract class QueryCommand : ICommand
    {
        private bool _bInitialized;
        private bool _bQueryEnabled;

        protected abstract bool QueryEnabled();
        protected abstract void QueryInitialized();
        protected abstract void QueryExecute();

        public bool CanExecute(object parameter)
        {
            // QueryInitialized runs only from the event handler, so it is skipped when the
            // behavior was already initialized at the first check.
            if(!_bInitialized)
            {
                _bInitialized = true;
                QueryBehavior MyQB = QueryBehavior.Current;
                if(!MyQB.IsInitialized)
                {
                    MyQB.Initialized += qb_Initialized;
                    return false;
                }
                _bQueryEnabled = true;
            }
            if (!_bQueryEnabled)
                return false;
            return QueryEnabled();
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            QueryExecute();
        }

        protected virtual void OnCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
                CanExecuteChanged(this, new EventArgs());
        }

        private void qb_Initialized(object sender, EventArgs e)
        {
            _bQueryEnabled = true;
            QueryInitialized();
            if (CanExecuteChanged != null)
                CanExecuteChanged(this, new EventArgs());
        }
    }
}
