using System;

namespace MapHelpers
{
    /// <summary>
    /// Contains the identify layer search item which can denote a single layer or a special search entity.
    /// The ToString function in the class returns the layer name or alias for the layer
    /// </summary>
	public class LayerSearchItem
	{
        public LayerSearchType SearchType;  //type of layer search, either an actual layer or a special search for the listed types in LayerSearchType
        public int LayerIndex = 0;          //the map layer index this represents
        public int SubLayerID = 0;          //the sublayer inside the map layer, if present
        public string SubLayerName = "";    //name of layer, for finding by name from map server

        /// <summary>
        /// SearchType Single shows SubLayerName, which may be empty. The special search types show
        /// a fixed bracketed label, so they can share a list with real layers. A SearchType value
        /// not handled here shows an empty string.
        /// </summary>
        public override string ToString()
        {
            string s = "";
            switch (SearchType)
            {
                case LayerSearchType.Topmost:
                    s = "<Top-most layer>";
                    break;

                case LayerSearchType.Visible:
                    s = "<Visible layers>";
                    break;

                case LayerSearchType.All:
                    s = "<All layers>";
                    break;

                case LayerSearchType.Single:
                    s = SubLayerName;
                    break;
            }

            return s;
        }
	}

    /// <summary>
    /// Contains a key/value pair for a feature attribute
    /// </summary>
    public struct Attribute
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
