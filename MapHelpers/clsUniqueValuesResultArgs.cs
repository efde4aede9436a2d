/*
 * Event arguments that carry a list of strings and an arbitrary state object, each exposed as a
 * plain get/set property over a private field.
 */
using System;
using System.Collections.Generic;

namespace MapHelpers
{
    public class UniqueValuesResultArgs : EventArgs
    {
        private List<string> _vals;
        private object _userToken;

        public UniqueValuesResultArgs()
            : base()
        {
            // Base constructor initialize the object.
        }

        public List<string> Values
        {
            get { return _vals; }
            set { _vals = value; }                  // No constraints
        }

        /// <summary>
        /// Backed by _userToken; whatever object is set, null included, is returned as stored.
        /// </summary>
        public object UserState
        {
            get { return _userToken; }
            set { _userToken = value; }
        }
    }
}
