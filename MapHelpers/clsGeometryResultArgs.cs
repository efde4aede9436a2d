/*
 * Event argument types used to report results from asynchronous geometry work: a single geometry,
 * a list of graphics, or the exception when an operation fails. Each type also carries UserState,
 * a caller-supplied object that these classes never read. All properties are plain get and set
 * with no checks, so any of them may be null.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using ESRI.ArcGIS.Client;
using ESRI.ArcGIS.Client.Extensibility;
using ESRI.ArcGIS.Client.Geometry;
using ESRI.ArcGIS.Client.Symbols;

namespace MapHelpers
{
    public class GeometryResultArgs : EventArgs
    {
        private Geometry _geom;
        private object _userToken;

        public GeometryResultArgs()
        {
        }

        public Geometry Geometry
        {
            get { return _geom; }
            set { _geom = value; }
        }

        public object UserState
        {
            get { return _userToken; }
            set { _userToken = value; }
        }
    }

    /// <summary>
    /// Result holds a list of Graphic objects instead of one geometry.
    /// </summary>
    public class DifferenceResultArgs : EventArgs
    {
        private IList<Graphic> _grList;
        private object _userToken;

        public DifferenceResultArgs()
        {
        }

        public IList<Graphic> Result
        {
            get { return _grList; }
            set { _grList = value; }
        }

        public object UserState
        {
            get { return _userToken; }
            set { _userToken = value; }
        }
    }

    /// <summary>
    /// Error holds the exception for a failed operation.
    /// </summary>
    public class HelperFailedArgs : EventArgs
    {
        private Exception _e;
        private object _userToken;

        public HelperFailedArgs()
        {
        }

        public Exception Error
        {
            get { return _e; }
            set { _e = value; }
        }

        public object UserState
        {
            get { return _userToken; }
            set { _userToken = value; }
        }
    }
}
